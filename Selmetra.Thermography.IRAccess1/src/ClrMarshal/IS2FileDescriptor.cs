/*
 * Holds IS2 configuration items, file and segment descriptors, and small holder classes that
 * manage who owns each object. Each holder in ClrMarshal keeps one reference: reset swaps in a new
 * object, release hands it out and forgets it, and Dispose acts on whatever is still held. All
 * holders except the string and string-pair ones dispose the object they give up.
 * DataSegmentWithConfiguration creates a ConfigData only when needed and forwards configuration
 * calls to it. IS2FileDescriptor and IS2SegmentDescriptor own their BufferedIO and DataSegment
 * objects through these holders, and the methods report failures as integer codes, with 0 for
 * success.
 */
namespace ClrMarshal
{
    /// <summary>
    /// Holder for the string-pair array behind ConfigData. Arrays need no cleanup, so resetting,
    /// destroying or disposing only drops the reference and never touches the elements.
    /// </summary>
    internal class StringPairsHandle : System.IDisposable
    {
        private Selmetra.Thermography.IS2.StringPair[] m_handle;
        public StringPairsHandle()
        {
            m_handle = null;
        }

        public StringPairsHandle(Selmetra.Thermography.IS2.StringPair[] _ptr)
        {
            m_handle = _ptr;
        }

        /// <summary>
        /// Replaces the held array with no disposal. Passing the array already held changes
        /// nothing, and passing null empties the holder.
        /// </summary>
        public void reset(Selmetra.Thermography.IS2.StringPair[] _new_ptr)
        {
            if (m_handle != _new_ptr)
            {
                m_handle = _new_ptr;
            }
        }

        private void DestroyHandle()
        {
            m_handle = null;
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                DestroyHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public Selmetra.Thermography.IS2.StringPair[] @get()
        {
            return m_handle;
        }

        /// <summary>
        /// Returns the array and clears the holder, so a later Dispose on this holder no longer
        /// refers to it.
        /// </summary>
        public Selmetra.Thermography.IS2.StringPair[] release()
        {
            Selmetra.Thermography.IS2.StringPair[] handle = m_handle;
            m_handle = null;
            return handle;
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    internal partial class ConfigData : Selmetra.Thermography.IRData.IConfigDataContainerIRData, System.IDisposable
    {
        /// <summary>
        /// Number of usable slots. Every index check compares against this count, not the array
        /// length, so slots past it are never read even when the array is longer.
        /// </summary>
        protected ushort m_NumConfigItems;

        /// <summary>
        /// Readonly field, so the holder object is never replaced; only its contents change through
        /// reset.
        /// </summary>
        protected readonly ClrMarshal.StringPairsHandle m_ConfigItems;

        /// <summary>
        /// Adds a fixed 2 bytes to the byte size of the items themselves. For example, items
        /// needing 40 bytes give 42.
        /// </summary>
        public int GetRequiredStorageSizeBytes()
        {
            return GetConfigItemsStorageSizeBytes() + 2;
        }

        /// <summary>
        /// Drops the array and sets the count to 0, so afterwards every index is invalid and
        /// lookups by key find nothing.
        /// </summary>
        public virtual void ClearConfig()
        {
            m_ConfigItems.reset(null);
            m_NumConfigItems = 0;
        }

        public virtual int GetConfigItemsCount()
        {
            return m_NumConfigItems;
        }

        /// <summary>
        /// Sets err to 0 first, so callers can test err for any call. An out-of-range index sets
        /// err to 87 and returns null. For example, with 3 items, index 3 gives 87.
        /// </summary>
        public virtual string GetConfigItemKey(int configItemIndex, ref int err)
        {
            err = 0;
            if (!IsValidConfigItemIndex(configItemIndex))
            {
                err = 87;
                return null;
            }
            return m_ConfigItems.@get()[configItemIndex].GetKey();
        }

        /// <summary>
        /// Scans every item and does not stop at the first match, so with duplicate keys the data
        /// of the last match is returned. When nothing matches, the result is the empty string and
        /// err is left as the caller passed it.
        /// </summary>
        public virtual string GetConfigItemData(string configItemKey, ref int err)
        {
            string data = "";
            for (int index = 0; index < m_NumConfigItems; index++)
            {
                // string.CompareTo is culture-sensitive, not ordinal. A null configItemKey
                // compares as greater than any stored key, so it never matches.
                if (m_ConfigItems.@get()[index].GetKey().CompareTo(configItemKey) == 0)
                {
                    data = GetConfigItemData(index, ref err);
                }
            }
            return data;
        }

        public virtual string GetConfigItemData(int configItemIndex, ref int err)
        {
            err = 0;
            if (!IsValidConfigItemIndex(configItemIndex))
            {
                err = 87;
                return null;
            }
            return m_ConfigItems.@get()[configItemIndex].GetData();
        }

        /// <summary>
        /// Returns 87 for a bad index; otherwise returns whatever SetKey reports.
        /// </summary>
        public virtual int ChangeConfigItemKey(int configItemIndex, string configItemKey)
        {
            if (!IsValidConfigItemIndex(configItemIndex))
            {
                return 87;
            }
            return m_ConfigItems.@get()[configItemIndex].SetKey(configItemKey);
        }

        /// <summary>
        /// Same index check as ChangeConfigItemKey, but passes the new text to SetData.
        /// </summary>
        public virtual int ChangeConfigItemData(int configItemIndex, string configItemData)
        {
            if (!IsValidConfigItemIndex(configItemIndex))
            {
                return 87;
            }
            return m_ConfigItems.@get()[configItemIndex].SetData(configItemData);
        }

        /// <summary>
        /// Sets the key, then the data, stopping at the first nonzero result. Either failure stores
        /// the element read before the changes back into its slot and returns that failure code.
        /// </summary>
        public virtual int ChangeConfigItem(int configItemIndex, string configItemKey, string configItemData)
        {
            if (!IsValidConfigItemIndex(configItemIndex))
            {
                return 87;
            }
            // Takes the live array from the holder, so writes through items change the stored
            // configuration directly.
            StringPair[] items = m_ConfigItems.@get();
            StringPair original = items[configItemIndex];
            int result = items[configItemIndex].SetKey(configItemKey);
            if (result != 0)
            {
                items[configItemIndex] = original;
                return result;
            }
            result = items[configItemIndex].SetData(configItemData);
            if (result != 0)
            {
                items[configItemIndex] = original;
                return result;
            }
            return 0;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        protected bool IsValidConfigItemIndex(int idx)
        {
            // Valid indexes run from 0 to count minus 1. With a count of 0, no index passes.
            return idx >= 0 && idx < m_NumConfigItems;
        }

        /// <summary>
        /// Disposing only empties the string-pair holder, which drops the array reference.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                m_ConfigItems.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}

namespace ClrMarshal
{
    /// <summary>
    /// Owning holder for a ConfigData: replacing or disposing the held object disposes it, unless
    /// it has been taken out with release.
    /// </summary>
    internal class ConfigDataHandle : System.IDisposable
    {
        private Selmetra.Thermography.IS2.ConfigData m_handle;
        public ConfigDataHandle()
        {
            m_handle = null;
        }

        public ConfigDataHandle(Selmetra.Thermography.IS2.ConfigData _ptr)
        {
            m_handle = _ptr;
        }

        /// <summary>
        /// Moves ownership from _right into this holder. _right is emptied before reset, so only
        /// this holder ends up referencing the object, and this holder's previous ConfigData is
        /// disposed.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ConfigDataHandle op_Assign(ConfigDataHandle _right)
        {
            Selmetra.Thermography.IS2.ConfigData handle = _right.m_handle;
            _right.m_handle = null;
            reset(handle);
            return this;
        }

        public Selmetra.Thermography.IS2.ConfigData @get()
        {
            return m_handle;
        }

        /// <summary>
        /// Disposes the old object only when the new one is a different reference. Resetting to the
        /// object already held must not dispose it while it stays in use.
        /// </summary>
        public void reset(Selmetra.Thermography.IS2.ConfigData _new_ptr)
        {
            Selmetra.Thermography.IS2.ConfigData oldHandle = m_handle;
            // The object casts force a reference comparison whatever equality operators the type
            // may define.
            if ((object)oldHandle != (object)_new_ptr)
            {
                if (oldHandle != null)
                {
                    oldHandle.Dispose();
                }
                m_handle = _new_ptr;
            }
        }

        /// <summary>
        /// Hands the object to the caller without disposing it; from then on the caller is
        /// responsible for it.
        /// </summary>
        public Selmetra.Thermography.IS2.ConfigData release()
        {
            Selmetra.Thermography.IS2.ConfigData handle = m_handle;
            m_handle = null;
            return handle;
        }

        /// <summary>
        /// Disposes the held ConfigData but leaves the reference in m_handle.
        /// </summary>
        private void DestroyHandle()
        {
            if (m_handle != null)
            {
                m_handle.Dispose();
            }
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                DestroyHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the same raw reference as get without giving up ownership.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Selmetra.Thermography.IS2.ConfigData op_MemberSelection()
        {
            return m_handle;
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Data segment that may carry a configuration block. The ConfigData is created only by
    /// AddConfigItem, so until then every read answers as if the configuration were empty or
    /// missing.
    /// </summary>
    internal abstract class DataSegmentWithConfiguration : DataSegment, Selmetra.Thermography.IRData.IConfigDataContainerIRData
    {
        public DataSegmentWithConfiguration(DemandLoad_Interface loader) : base(loader)
        {
            m_ConfigData = new ClrMarshal.ConfigDataHandle();
        }

        /// <summary>
        /// Starts empty. CreateConfigData fills it, and Dispose disposes whatever it holds.
        /// </summary>
        protected readonly ClrMarshal.ConfigDataHandle m_ConfigData;

        /// <summary>
        /// Returns null when no configuration has been created yet.
        /// </summary>
        public virtual Selmetra.Thermography.IRData.IConfigDataContainerIRData GetConfigData()
        {
            return m_ConfigData.@get();
        }

        /// <summary>
        /// Empties the items but keeps the ConfigData object. With no object present, nothing
        /// happens.
        /// </summary>
        public virtual void ClearConfig()
        {
            ConfigData configData = m_ConfigData.@get();
            if (configData != null)
            {
                configData.ClearConfig();
            }
        }

        /// <summary>
        /// Reports 0 both when no ConfigData exists and when it exists with no items.
        /// </summary>
        public virtual int GetConfigItemsCount()
        {
            ConfigData configData = m_ConfigData.@get();
            return configData != null ? configData.GetConfigItemsCount() : 0;
        }

        /// <summary>
        /// Creates the ConfigData on first use. If that fails, the method sets err to 8 and returns
        /// -1 without calling AddConfigItem.
        /// </summary>
        public virtual int AddConfigItem(string configItemKey, string configItemData, ref int err)
        {
            if (!CreateConfigData())
            {
                err = 8;
                return -1;
            }
            return m_ConfigData.@get().AddConfigItem(configItemKey, configItemData, ref err);
        }

        /// <summary>
        /// With no ConfigData, returns 87, the same code ConfigData uses for a bad index.
        /// </summary>
        public virtual int DeleteConfigItem(int configItemIndex)
        {
            ConfigData configData = m_ConfigData.@get();
            if (configData == null)
            {
                return 87;
            }
            return configData.DeleteConfigItem(configItemIndex);
        }

        public virtual int ChangeConfigItem(int configItemIndex, string configItemKey, string configItemData)
        {
            ConfigData configData = m_ConfigData.@get();
            if (configData == null)
            {
                return 87;
            }
            return configData.ChangeConfigItem(configItemIndex, configItemKey, configItemData);
        }

        /// <summary>
        /// This getter and the two GetConfigItemData overloads below all set err to 87 and return
        /// null when no ConfigData exists. Otherwise ConfigData decides err and the result.
        /// </summary>
        public virtual string GetConfigItemKey(int configItemIndex, ref int err)
        {
            ConfigData configData = m_ConfigData.@get();
            if (configData == null)
            {
                err = 87;
                return null;
            }
            return configData.GetConfigItemKey(configItemIndex, ref err);
        }

        public virtual string GetConfigItemData(string configItemKey, ref int err)
        {
            ConfigData configData = m_ConfigData.@get();
            if (configData == null)
            {
                err = 87;
                return null;
            }
            return configData.GetConfigItemData(configItemKey, ref err);
        }

        public virtual string GetConfigItemData(int configItemIndex, ref int err)
        {
            ConfigData configData = m_ConfigData.@get();
            if (configData == null)
            {
                err = 87;
                return null;
            }
            return configData.GetConfigItemData(configItemIndex, ref err);
        }

        /// <summary>
        /// Returns true at once if a ConfigData already exists, so repeated calls never replace or
        /// lose existing items.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        protected bool CreateConfigData()
        {
            if (m_ConfigData.@get() != null)
            {
                return true;
            }
            // Builds the new object inside a local holder, so an object that is not handed on is
            // disposed when the using block ends.
            using (ClrMarshal.ConfigDataHandle handle = new ClrMarshal.ConfigDataHandle())
            {
                try
                {
                    handle.reset(new ConfigData());
                }
                catch (System.OutOfMemoryException)
                {
                    // An allocation failure leaves the local holder empty, which the null check
                    // below turns into a false result instead of an exception.
                    handle.reset(null);
                }
                if (handle.@get() == null)
                {
                    return false;
                }
                // Release empties the local holder before the using block disposes it, so the new
                // ConfigData survives and m_ConfigData becomes its only owner.
                m_ConfigData.reset(handle.release());
                return true;
            }
        }

        /// <summary>
        /// Returns 0 when no ConfigData exists or it has no items, so an empty configuration takes
        /// no bytes, not even the 2 that GetRequiredStorageSizeBytes adds.
        /// </summary>
        protected virtual int GetConfigDataSize()
        {
            int size = 0;
            ConfigData configData = m_ConfigData.@get();
            if (configData != null && configData.GetConfigItemsCount() > 0)
            {
                size = configData.GetRequiredStorageSizeBytes();
            }
            return size;
        }

        /// <summary>
        /// The finally block disposes the configuration even if the base Dispose throws. When
        /// disposing is false, only the base class is called.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    m_ConfigData.Dispose();
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}

namespace ClrMarshal
{
    /// <summary>
    /// Holder for a string. Strings need no cleanup, so reset, release and op_Assign only move the
    /// reference, and Dispose does nothing.
    /// </summary>
    internal class StringHandle : System.IDisposable
    {
        private string m_handle;
        public StringHandle()
        {
            m_handle = null;
        }

        public StringHandle(string _ptr)
        {
            m_handle = _ptr;
        }

        public string @get()
        {
            return m_handle;
        }

        public void reset(string _new_ptr)
        {
            if ((object)m_handle != (object)_new_ptr)
            {
                m_handle = _new_ptr;
            }
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public void reset()
        {
            reset(null);
        }

        /// <summary>
        /// Moves the string out of _right, leaving _right empty, and returns this holder.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public StringHandle op_Assign(StringHandle _right)
        {
            string handle = _right.m_handle;
            _right.m_handle = null;
            reset(handle);
            return this;
        }

        public string release()
        {
            string handle = m_handle;
            m_handle = null;
            return handle;
        }
    }

    /// <summary>
    /// Owning holder for a BufferedIO. The object is disposed only when it implements IDisposable.
    /// </summary>
    internal class BufferedIOHandle : System.IDisposable
    {
        private Selmetra.Thermography.LibSupport1.BufferedIO m_handle;
        public BufferedIOHandle()
        {
            m_handle = null;
        }

        public Selmetra.Thermography.LibSupport1.BufferedIO @get()
        {
            return m_handle;
        }

        private void DestroyHandle()
        {
            // The as cast gives null both for an empty holder and for an object that is not
            // disposable, and in both cases nothing is called.
            System.IDisposable disposable = (object)m_handle as System.IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                DestroyHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the previous object when a different reference, including null, replaces it.
        /// </summary>
        public void reset(Selmetra.Thermography.LibSupport1.BufferedIO _new_ptr)
        {
            Selmetra.Thermography.LibSupport1.BufferedIO oldHandle = m_handle;
            if ((object)oldHandle != (object)_new_ptr)
            {
                System.IDisposable disposable = (object)oldHandle as System.IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                m_handle = _new_ptr;
            }
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    internal partial class IS2FileDescriptor : IS2Descriptor, System.IDisposable
    {
        /// <summary>
        /// Reset sets this to true, and OpenExistingIS2File sets it to false on the descriptors it
        /// returns.
        /// </summary>
        private bool m_private;

        private int m_fileSize;

        private uint m_fileAttributes;

        private long m_fileModificationTime;

        private long m_fileCreationTime;

        /// <summary>
        /// Compared against 5, 4 and 2 by the IsOn checks. Reset stores -1 and OpenExistingIS2File
        /// stores 0, and neither value matches any of those checks.
        /// </summary>
        private int m_fileDriveType;

        private readonly ClrMarshal.StringHandle m_fileFullPath;

        private readonly ClrMarshal.AudioFileHandle m_fileHandle;

        /// <summary>
        /// Owns the BufferedIO. Reset and Dispose pass it to BufferedIOHandle, which disposes it
        /// when it is disposable.
        /// </summary>
        private readonly ClrMarshal.BufferedIOHandle m_ioObject;

        /// <summary>
        /// Runs Reset, which also disposes the owned BufferedIO and clears the path and file
        /// handle.
        /// </summary>
        private void ReleaseResources()
        {
            Reset();
        }

        public virtual int GetFileSize()
        {
            return m_fileSize;
        }

        public virtual long GetFileModificationTime()
        {
            return m_fileModificationTime;
        }

        public virtual long GetFileCreationTime()
        {
            return m_fileCreationTime;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool IsOnCDROM()
        {
            return m_fileDriveType == 5;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool IsOnNetwork()
        {
            return m_fileDriveType == 4;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool IsOnRemovableMedia()
        {
            return m_fileDriveType == 2;
        }

        /// <summary>
        /// A null handle and a handle equal to -1 both count as not opened. Only other values count
        /// as opened.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool IsOpened()
        {
            void* handle = GetFileHandle();
            return handle != null && new System.IntPtr(handle) != new System.IntPtr(-1);
        }

        /// <summary>
        /// Depends only on a stored path being present. Descriptors from OpenExistingIS2File have
        /// no path, so they report false.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool IsValid()
        {
            return m_fileFullPath.@get() != null;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool IsPrivate()
        {
            return m_private;
        }

        /// <summary>
        /// Returns null whenever IsValid is false, which is the same value the path holder would
        /// give.
        /// </summary>
        public virtual string GetFullFilePath()
        {
            if (!IsValid())
            {
                return null;
            }
            return m_fileFullPath.@get();
        }

        /// <summary>
        /// Reads into locals and changes the stored fields only when the read succeeds with a
        /// positive size. Any other outcome leaves the previous values in place. For example, a
        /// read giving 0 and size 0 returns 13, and a nonzero read result is returned as is. Drive
        /// type and path are never refreshed here.
        /// </summary>
        public virtual int RefreshFileAttributes()
        {
            int size = 0;
            uint attributes = 0;
            long creationTime = 0;
            long modificationTime = 0;
            int result = ReadFileAttributes(ref size, ref modificationTime, ref creationTime, ref attributes);
            if (result != 0)
            {
                return result;
            }
            if (size <= 0)
            {
                return 13;
            }
            m_fileSize = size;
            m_fileAttributes = attributes;
            m_fileModificationTime = modificationTime;
            m_fileCreationTime = creationTime;
            return 0;
        }

        /// <summary>
        /// Empties m_fileHandle by resetting it to null.
        /// </summary>
        public virtual void CloseFileHandle()
        {
            m_fileHandle.reset(null);
        }

        public virtual unsafe void* GetFileHandle()
        {
            return Module1.GetHandlePointer(m_fileHandle);
        }

        public virtual Selmetra.Thermography.LibSupport1.BufferedIO GetIO()
        {
            return m_ioObject.@get();
        }

        /// <summary>
        /// Opens a descriptor over an existing stream instead of a named file. The file fields are
        /// cleared, leaving it not private, without path, handle, size or times, with drive type 0.
        /// If creation fails, the result is null and err keeps the code set by the internal method.
        /// </summary>
        public static IS2Descriptor OpenExistingIS2File(Selmetra.Thermography.LibSupport1.BufferedIO ioObject, ref int err)
        {
            using (ClrMarshal.IS2DescriptorHolder holder = new ClrMarshal.IS2DescriptorHolder())
            {
                holder.reset(OpenExistingIS2File_Internal(ioObject, ref err));
                IS2FileDescriptor descriptor = holder.@get() as IS2FileDescriptor;
                if (descriptor != null)
                {
                    descriptor.m_private = false;
                    descriptor.m_fileAttributes = 0u;
                    descriptor.m_fileDriveType = 0;
                    descriptor.m_fileSize = 0;
                    descriptor.m_fileCreationTime = 0L;
                    descriptor.m_fileModificationTime = 0L;
                    descriptor.m_fileFullPath.reset(null);
                    descriptor.m_fileHandle.reset(null);
                }
                return holder.release();
            }
        }

        /// <summary>
        /// Creates the descriptor with the same holder and release steps as CreateConfigData. An
        /// out-of-memory failure sets err to 8 and returns null; success sets err to 0.
        /// </summary>
        private static IS2FileDescriptor OpenExistingIS2File_Internal(Selmetra.Thermography.LibSupport1.BufferedIO ioObject, ref int err)
        {
            using (ClrMarshal.IS2FileDescriptorHandle handle = new ClrMarshal.IS2FileDescriptorHandle())
            {
                try
                {
                    handle.reset(new IS2FileDescriptor());
                }
                catch (System.OutOfMemoryException)
                {
                    handle.reset(null);
                }
                if (handle.@get() == null)
                {
                    err = 8;
                    return null;
                }
                IS2FileDescriptor descriptor = handle.@get();
                if (descriptor != null)
                {
                    // The descriptor takes over ioObject. Its Dispose, through Reset, disposes the
                    // stream if it is disposable, so callers must not keep using it after that.
                    descriptor.m_ioObject.reset(ioObject);
                }
                err = 0;
                return handle.release();
            }
        }

        /// <summary>
        /// Restores the default state: private, drive type -1, zero size and times. Clearing the
        /// holders also disposes the owned BufferedIO.
        /// </summary>
        private void Reset()
        {
            m_private = true;
            m_fileSize = 0;
            m_fileAttributes = 0u;
            m_fileModificationTime = 0L;
            m_fileCreationTime = 0L;
            m_fileDriveType = -1;
            m_fileFullPath.reset(null);
            m_fileHandle.reset(null);
            m_ioObject.reset(null);
        }

        /// <summary>
        /// Each holder is disposed in its own finally block, so a throw in one step still lets the
        /// later ones run. After ReleaseResources the BufferedIO holder is already empty.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    try
                    {
                        m_ioObject.Dispose();
                    }
                    finally
                    {
                        try
                        {
                            m_fileHandle.Dispose();
                        }
                        finally
                        {
                            m_fileFullPath.Dispose();
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}

namespace ClrMarshal
{
    /// <summary>
    /// Owning holder for a DataSegment. Replacing or disposing the held segment disposes it through
    /// IDisposable.
    /// </summary>
    internal class DataSegmentHandle : System.IDisposable
    {
        private Selmetra.Thermography.IS2.DataSegment m_handle;
        public DataSegmentHandle()
        {
            m_handle = null;
        }

        public Selmetra.Thermography.IS2.DataSegment @get()
        {
            return m_handle;
        }

        public void reset(Selmetra.Thermography.IS2.DataSegment _new_ptr)
        {
            Selmetra.Thermography.IS2.DataSegment oldHandle = m_handle;
            if ((object)oldHandle != (object)_new_ptr)
            {
                if (oldHandle != null)
                {
                    ((System.IDisposable)oldHandle).Dispose();
                }
                m_handle = _new_ptr;
            }
        }

        private void DestroyHandle()
        {
            if (m_handle != null)
            {
                ((System.IDisposable)m_handle).Dispose();
            }
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                DestroyHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public Selmetra.Thermography.IS2.DataSegment release()
        {
            Selmetra.Thermography.IS2.DataSegment handle = m_handle;
            m_handle = null;
            return handle;
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    internal partial class IS2SegmentDescriptor : System.IDisposable
    {
        /// <summary>
        /// Segment type. Descriptors whose type is ST_NONE or ST_INVALID are treated as invalid
        /// everywhere below.
        /// </summary>
        private SegmentType m_type;

        private int m_fileSize;

        private int m_fileOffset;

        /// <summary>
        /// Position and size planned for the next save. They become the current values only through
        /// MakeSavedFilePosAsCurrent.
        /// </summary>
        private int m_saveFileSize;

        private int m_saveFileOffset;

        private readonly ClrMarshal.DataSegmentHandle m_segmentObj;

        private bool m_inMemoryOnly;

        public SegmentType GetSegmentType()
        {
            return m_type;
        }

        /// <summary>
        /// Changes the type without checking the attached segment object, so afterwards that
        /// object's type may differ from this value.
        /// </summary>
        public SegmentType OverrideSegmentType(SegmentType st)
        {
            m_type = st;
            return st;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsValid()
        {
            return m_type != SegmentType.ST_NONE && m_type != SegmentType.ST_INVALID;
        }

        /// <summary>
        /// Both values must be positive, so an offset of 0 counts as having no file position.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool HasFileInfo()
        {
            return m_fileSize > 0 && m_fileOffset > 0;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool HasSegmentObj()
        {
            return m_segmentObj.@get() != null;
        }

        /// <summary>
        /// True for a valid type with a file position but no segment object attached.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsUnrecognized()
        {
            return IsValid() && HasFileInfo() && m_segmentObj.@get() == null;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool InMemoryOnly()
        {
            return m_inMemoryOnly;
        }

        public void MarkInMemoryOnly([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool value)
        {
            m_inMemoryOnly = value;
        }

        public int GetFileOffset()
        {
            return m_fileOffset;
        }

        public int GetFileSize()
        {
            return m_fileSize;
        }

        public void SetSaveFilePos(int offset, int size)
        {
            m_saveFileOffset = offset;
            m_saveFileSize = size;
        }

        /// <summary>
        /// Copies the save position only when a segment object is attached and both saved values
        /// are non-negative. For example, SetSaveFilePos(1024, 200) followed by this call makes
        /// GetFileOffset return 1024 and GetFileSize return 200. A saved value of -1 blocks the
        /// copy.
        /// </summary>
        public void MakeSavedFilePosAsCurrent()
        {
            if (GetSegmentObj() != null && m_saveFileOffset >= 0 && m_saveFileSize >= 0)
            {
                m_fileOffset = m_saveFileOffset;
                m_fileSize = m_saveFileSize;
            }
        }

        public Selmetra.Thermography.IS2.DataSegment GetSegmentObj()
        {
            return m_segmentObj.@get();
        }

        /// <summary>
        /// Null detaches and disposes the current object, returning 0. Otherwise an invalid
        /// descriptor gives 5023 and a type mismatch gives 87, and in both cases the current object
        /// is kept. On success the previous object is disposed and the descriptor owns the new one.
        /// </summary>
        public int AssociateSegmentObject(Selmetra.Thermography.IS2.DataSegment segmentObj)
        {
            if (segmentObj == null)
            {
                m_segmentObj.reset(null);
                return 0;
            }
            if (!IsValid())
            {
                return 5023;
            }
            if (segmentObj.GetSegmentType() != m_type)
            {
                return 87;
            }
            m_segmentObj.reset(segmentObj);
            return 0;
        }

        /// <summary>
        /// Returns null if allocation runs out of memory, so callers must check the result.
        /// </summary>
        public static IS2SegmentDescriptor New(SegmentType t, int fileOffset, int fileSize)
        {
            using (ClrMarshal.SegmentDescriptorHandle handle = new ClrMarshal.SegmentDescriptorHandle())
            {
                try
                {
                    handle.reset(new IS2SegmentDescriptor(t, fileOffset, fileSize));
                }
                catch (System.OutOfMemoryException)
                {
                    handle.reset(null);
                }
                return handle.release();
            }
        }

        public void Reserved()
        {

        }

        /// <summary>
        /// Disposes the owned segment object, if any, through its holder.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                m_segmentObj.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}

namespace ClrMarshal
{
    /// <summary>
    /// Owning holder for a SegmentDescriptorList, following the same reset, release and Dispose
    /// rules as DataSegmentHandle.
    /// </summary>
    internal class LibSupportHandle : System.IDisposable
    {
        private Selmetra.Thermography.LibSupport1.SegmentDescriptorList m_handle;
        public LibSupportHandle()
        {
            m_handle = null;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Selmetra.Thermography.LibSupport1.SegmentDescriptorList op_MemberSelection()
        {
            return m_handle;
        }

        public void reset()
        {
            reset(null);
        }

        /// <summary>
        /// Disposes the previous list when a different reference, including null, replaces it. The
        /// parameterless reset calls this with null.
        /// </summary>
        public void reset(Selmetra.Thermography.LibSupport1.SegmentDescriptorList _new_ptr)
        {
            Selmetra.Thermography.LibSupport1.SegmentDescriptorList oldHandle = m_handle;
            if ((object)oldHandle != (object)_new_ptr)
            {
                if (oldHandle != null)
                {
                    ((System.IDisposable)oldHandle).Dispose();
                }
                m_handle = _new_ptr;
            }
        }

        private void DestroyHandle()
        {
            if (m_handle != null)
            {
                ((System.IDisposable)m_handle).Dispose();
            }
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                DestroyHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public Selmetra.Thermography.LibSupport1.SegmentDescriptorList @get()
        {
            return m_handle;
        }

        public Selmetra.Thermography.LibSupport1.SegmentDescriptorList release()
        {
            Selmetra.Thermography.LibSupport1.SegmentDescriptorList handle = m_handle;
            m_handle = null;
            return handle;
        }
    }
}
