/*
 * Keeps a fixed set of seven named string properties, each keyed by a Guid, stored as named
 * script-type text segments inside an IS2Loader. The static table lists each known Guid with its
 * segment name, and each instance copies that table on first access and uses the copy as its own
 * cache. Get reads a segment's text into the cache once, Set only changes the cache, and Delete
 * clears the cache row and removes the segment at once. Set values reach the loader only when
 * PrepareForSave runs, so it must be called before the loader's data is saved.
 */
namespace Selmetra.Thermography.IRAccess1
{
    internal class PrivatePropertiesContainer : Selmetra.Thermography.IRAccess.IPrivatePropertiesContainer
    {
        /// <summary>
        /// One row of the property table: the Guid callers pass, a flag checked against
        /// internalCaller, the text segment name, and the cached value, where null means not loaded
        /// or deleted and an empty string means no value to keep.
        /// </summary>
        private struct KnownPrivateProperty
        {
            public System.Guid _propertyGuid;

            public bool _exposedAsPublic;

            public string _propertyName;

            public string _propertyValue;
        }

        /// <summary>
        /// Template table built once by the static constructor with every value null; instances
        /// never write to it, only to the copies made by AllocatePrivateProperties.
        /// </summary>
        private static readonly PrivatePropertiesContainer.KnownPrivateProperty[] _knownProperties;

        protected static readonly System.Guid _cGuid;

        protected static readonly System.Guid ImageHeaderGuid;

        protected static readonly System.Guid _rGuid;

        protected static readonly System.Guid _aGuid;

        protected static readonly System.Guid _annOldGuid;

        protected static readonly System.Guid GraphConfigurationGuid;

        protected static readonly System.Guid _presentationSettingsGuid;

        /// <summary>
        /// Loader holding the text segments; every segment lookup, creation and deletion in this
        /// class goes through it.
        /// </summary>
        protected Selmetra.Thermography.IS2.IS2Loader _loader;

        /// <summary>
        /// Per-instance copy of _knownProperties, null until the first Get, Set or Delete; while it
        /// is null, PrepareForSave writes nothing.
        /// </summary>
        private PrivatePropertiesContainer.KnownPrivateProperty[] _privateProperties;

        /// <summary>
        /// Fills the seven rows in a fixed order; GetGuidPropertyIndex returns positions in this
        /// order, so one index addresses both the template and every instance copy.
        /// </summary>
        static PrivatePropertiesContainer()
        {
            _cGuid = new System.Guid("{A1A8F6E9-7F79-4463-85E7-E957A19662F8}");
            ImageHeaderGuid = new System.Guid("{4F0A615D-D113-460F-8F0F-15E86AD808B9}");
            _rGuid = new System.Guid("{C3847FA3-8A36-4E24-BF4F-AC4F70A0F1AC}");
            _aGuid = new System.Guid("{1B020FBC-437C-42C2-A1A7-33D0FBA9BFB2}");
            _annOldGuid = new System.Guid("{937D797C-95D5-4D03-AB41-0057B6E54C29}");
            GraphConfigurationGuid = new System.Guid("{0A7A7980-2B57-4d91-82D2-584EB2A8BD0F}");
            _presentationSettingsGuid = new System.Guid("{FA74C14D-1763-41d7-B0F8-F38B015CF398}");
            _knownProperties = new PrivatePropertiesContainer.KnownPrivateProperty[7];
            _knownProperties[0]._propertyGuid = PrivatePropertiesContainer._cGuid;
            _knownProperties[0]._exposedAsPublic = true;
            _knownProperties[0]._propertyName = "Comments";
            _knownProperties[0]._propertyValue = null;
            _knownProperties[1]._propertyGuid = PrivatePropertiesContainer.ImageHeaderGuid;
            _knownProperties[1]._exposedAsPublic = true;
            _knownProperties[1]._propertyName = "ImageHeader";
            _knownProperties[1]._propertyValue = null;
            _knownProperties[2]._propertyGuid = PrivatePropertiesContainer._rGuid;
            _knownProperties[2]._exposedAsPublic = false;
            _knownProperties[2]._propertyName = "ReferenceImages";
            _knownProperties[2]._propertyValue = null;
            _knownProperties[3]._propertyGuid = PrivatePropertiesContainer._aGuid;
            _knownProperties[3]._exposedAsPublic = true;
            _knownProperties[3]._propertyName = "UserAnnotations";
            _knownProperties[3]._propertyValue = null;
            _knownProperties[4]._propertyGuid = PrivatePropertiesContainer.GraphConfigurationGuid;
            _knownProperties[4]._exposedAsPublic = true;
            _knownProperties[4]._propertyName = "GraphConfiguration";
            _knownProperties[4]._propertyValue = null;
            _knownProperties[5]._propertyGuid = PrivatePropertiesContainer._presentationSettingsGuid;
            _knownProperties[5]._exposedAsPublic = true;
            _knownProperties[5]._propertyName = "PresentationSettings";
            _knownProperties[5]._propertyValue = null;
            _knownProperties[6]._propertyGuid = PrivatePropertiesContainer._annOldGuid;
            _knownProperties[6]._exposedAsPublic = true;
            _knownProperties[6]._propertyName = "UserAnnotations_Converted";
            _knownProperties[6]._propertyValue = null;
        }

        /// <summary>
        /// The public entry points pass internalCaller as true, so the _exposedAsPublic check in
        /// the internal methods does not throw for them.
        /// </summary>
        public virtual string GetPrivateProperty(System.Guid propertyGuid)
        {
            return this.GetPrivatePropertyInternal(propertyGuid, true);
        }

        public virtual void SetPrivateProperty(System.Guid propertyGuid, string propertyValue)
        {
            this.SetPrivatePropertyInternal(propertyGuid, propertyValue, true);
        }

        public virtual void DeletePrivateProperty(System.Guid propertyGuid)
        {
            this.DeletePrivatePropertyInternal(propertyGuid, true);
        }

        protected PrivatePropertiesContainer(Selmetra.Thermography.IS2.IS2Loader loader)
        {
            this._loader = loader;
            this._privateProperties = null;
        }

        /// <summary>
        /// Returns the text segment named segmentName, or null when it is missing and
        /// createIfNotExists is false. A new segment is created as ST_JSCRIPT and then named; if
        /// naming returns nonzero, the new segment is deleted before the exception, so no unnamed
        /// segment stays in the loader.
        /// </summary>
        protected static Selmetra.Thermography.IRData.IStringProperty CreateOrGetPropertySegment(Selmetra.Thermography.IS2.IS2Loader loader, string segmentName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool createIfNotExists)
        {
            int newSegmentIndex = 0;
            int segmentIndex = loader.FindNamedTextSegment(segmentName);
            if (segmentIndex < 0)
            {
                if (!createIfNotExists)
                {
                    return null;
                }
                Selmetra.Thermography.IS2.TextDataSegment textDataSegment = loader.CreateTextDataSegment(Selmetra.Thermography.IS2.SegmentType.ST_JSCRIPT, ref newSegmentIndex);
                if (textDataSegment == null)
                {
                    throw new IRAccessLibException();
                }
                if (textDataSegment.SetPropertyName(segmentName) != 0)
                {
                    loader.DeleteSegment(textDataSegment);
                    throw new IRAccessLibException();
                }
                return textDataSegment;
            }
            else
            {
                return loader.GetTextDataSegmentAt(segmentIndex);
            }
        }

        /// <summary>
        /// Returns false for a null or empty name or for a name that is not found. If the first
        /// DeleteSegment call returns nonzero, the segment at the same index is deleted once more,
        /// and the result is false only when both calls return nonzero.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        protected static bool DeleteNamedTextSegment(Selmetra.Thermography.IS2.IS2Loader loader, string segmentName)
        {
            if (string.IsNullOrEmpty(segmentName))
            {
                return false;
            }
            int segmentIndex = loader.FindNamedTextSegment(segmentName);
            if (segmentIndex < 0)
            {
                return false;
            }
            if (loader.DeleteSegment(loader.GetTextDataSegmentAt(segmentIndex)) != 0 && loader.DeleteSegment(loader.GetTextDataSegmentAt(segmentIndex)) != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unknown Guids throw ArgumentException before the cache is allocated.
        /// </summary>
        protected string GetPrivatePropertyInternal(System.Guid propertyGuid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool internalCaller)
        {
            int guidPropertyIndex = PrivatePropertiesContainer.GetGuidPropertyIndex(PrivatePropertiesContainer._knownProperties, propertyGuid);
            if (guidPropertyIndex < 0)
            {
                throw new System.ArgumentException();
            }
            this.AllocatePrivateProperties();
            if (!internalCaller && this._privateProperties[guidPropertyIndex]._exposedAsPublic)
            {
                throw new System.InvalidOperationException();
            }
            string propertyValue;
            // On a cache miss, the segment is looked up without being created; when it is absent
            // or yields null, string.Empty is cached, so later calls skip the loader. For example,
            // reading UserAnnotations from data with no such segment returns "" and stores "" in
            // row 3.
            if ((propertyValue = this._privateProperties[guidPropertyIndex]._propertyValue) == null)
            {
                Selmetra.Thermography.IRData.IStringProperty property = PrivatePropertiesContainer.CreateOrGetPropertySegment(this._loader, this._privateProperties[guidPropertyIndex]._propertyName, false);
                if (property != null)
                {
                    this._privateProperties[guidPropertyIndex]._propertyValue = property.GetPropertyValue();
                }
                if ((propertyValue = this._privateProperties[guidPropertyIndex]._propertyValue) == null)
                {
                    propertyValue = (this._privateProperties[guidPropertyIndex]._propertyValue = string.Empty);
                }
            }
            return propertyValue;
        }

        /// <summary>
        /// Only the cache changes here; the loader sees the value when PrepareForSave runs.
        /// </summary>
        protected void SetPrivatePropertyInternal(System.Guid propertyGuid, string propertyValue, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool internalCaller)
        {
            int guidPropertyIndex = PrivatePropertiesContainer.GetGuidPropertyIndex(PrivatePropertiesContainer._knownProperties, propertyGuid);
            if (guidPropertyIndex < 0)
            {
                throw new System.ArgumentException();
            }
            // Values longer than 65535 characters are rejected; null and empty values pass this
            // check.
            if (!string.IsNullOrEmpty(propertyValue) && propertyValue.Length > 65535)
            {
                throw new System.ArgumentException();
            }
            this.AllocatePrivateProperties();
            if (!internalCaller && this._privateProperties[guidPropertyIndex]._exposedAsPublic)
            {
                throw new System.InvalidOperationException();
            }
            string propertyValue2;
            // Null and empty are both stored as string.Empty, which PrepareForSave turns into
            // deleting the segment rather than writing an empty one.
            if (string.IsNullOrEmpty(propertyValue))
            {
                propertyValue2 = string.Empty;
            }
            else
            {
                propertyValue2 = propertyValue;
            }
            this._privateProperties[guidPropertyIndex]._propertyValue = propertyValue2;
        }

        protected void DeletePrivatePropertyInternal(System.Guid propertyGuid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool internalCaller)
        {
            int guidPropertyIndex = PrivatePropertiesContainer.GetGuidPropertyIndex(PrivatePropertiesContainer._knownProperties, propertyGuid);
            if (guidPropertyIndex < 0)
            {
                throw new System.ArgumentException();
            }
            this.AllocatePrivateProperties();
            if (!internalCaller && this._privateProperties[guidPropertyIndex]._exposedAsPublic)
            {
                throw new System.InvalidOperationException();
            }
            // Setting the row to null and deleting the segment at once means PrepareForSave skips
            // this row, and a later Get finds no segment and returns "". The delete result is
            // ignored, so a missing segment is not an error.
            this._privateProperties[guidPropertyIndex]._propertyValue = null;
            PrivatePropertiesContainer.DeleteNamedTextSegment(this._loader, this._privateProperties[guidPropertyIndex]._propertyName);
        }

        /// <summary>
        /// Writes each cached row back to the loader. Rows still null (never touched, or deleted)
        /// are skipped, empty rows delete their segment, and other rows create the segment if
        /// needed and set its text, throwing IRAccessLibException when SetPropertyValue returns
        /// nonzero. A row that was only read is written back with the text it was read with.
        /// </summary>
        internal virtual void PrepareForSave([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool persistingToDisk)
        {
            PrivatePropertiesContainer.KnownPrivateProperty[] privateProperties;
            if ((privateProperties = this._privateProperties) == null)
            {
                return;
            }
            int index = 0;
            if (0 >= privateProperties.Length)
            {
                return;
            }
            do
            {
                string propertyValue;
                if ((propertyValue = privateProperties[index]._propertyValue) != null)
                {
                    if (string.IsNullOrEmpty(propertyValue))
                    {
                        PrivatePropertiesContainer.DeleteNamedTextSegment(this._loader, this._privateProperties[index]._propertyName);
                    }
                    else if (PrivatePropertiesContainer.CreateOrGetPropertySegment(this._loader, this._privateProperties[index]._propertyName, true).SetPropertyValue(propertyValue) != 0)
                    {
                        throw new IRAccessLibException();
                    }
                }
                index++;
            }
            while (index < privateProperties.Length);
        }

        /// <summary>
        /// Does nothing in this class; as it is virtual, a derived class may override it.
        /// </summary>
        internal virtual void DoAfterSaveProcessing()
        {
        }

        /// <summary>
        /// Linear search by Guid that returns the row index, or -1 for an empty array or no match.
        /// For ImageHeaderGuid the loop stops at index 1.
        /// </summary>
        private static int GetGuidPropertyIndex(PrivatePropertiesContainer.KnownPrivateProperty[] propContainer, System.Guid propertyGuid)
        {
            int index = 0;
            if (0 >= propContainer.Length)
            {
                return -1;
            }
            while (propContainer[index]._propertyGuid != propertyGuid)
            {
                index++;
                if (index >= propContainer.Length)
                {
                    return -1;
                }
            }
            return index;
        }

        /// <summary>
        /// Array.Copy of a struct array copies each row by value, so changes to an instance's cache
        /// never reach _knownProperties or any other instance.
        /// </summary>
        private void AllocatePrivateProperties()
        {
            if (this._privateProperties == null)
            {
                PrivatePropertiesContainer.KnownPrivateProperty[] privateProperties = new PrivatePropertiesContainer.KnownPrivateProperty[PrivatePropertiesContainer._knownProperties.Length];
                System.Array.Copy(PrivatePropertiesContainer._knownProperties, privateProperties, PrivatePropertiesContainer._knownProperties.Length);
                this._privateProperties = privateProperties;
            }
        }
    }
}
