/*
 * Exposes photo-note reference images stored in a source-data dictionary.
 * ReferenceImages_Implementation finds the notes collection under a PhotoNotes key, or failing
 * that an IRPhotoNotes key. On the first index lookup it wraps each entry in a
 * ReferenceImage_Implementation and caches the array until a deletion clears it. For type 0, index
 * 0 is reserved for the user-captured real-time image, so stored notes start at index 1.
 * ReferenceImage_Implementation turns its stored entry, either encoded bytes or a Bitmap, into a
 * new Image on each GetImage call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ReferenceImages_Implementation : ReferenceImages, INotifyPropertyChanged, IPropertyChangeWatcher
    {
        /// <summary>
        /// Holds the caller's dictionary by reference, not a copy, so deletions change the caller's
        /// data directly.
        /// </summary>
        private Dictionary<string, object> _sourceData = null;

        public static ReferenceImages_Implementation New(Dictionary<string, object> sourceData)
        {
            ReferenceImages_Implementation instance = new ReferenceImages_Implementation() { _sourceData = sourceData};
            return instance;
        }

        public int GetReferenceImageCount(int type)
        {
            // For type 0 the count includes the real-time slot, so three stored notes give 4. The
            // photo-note count is added for any type.
            int count = 0;    //including the user-captured one (real-time image captured while image is being adjusted)
            if (type == 0)
            {
                count = 1;
            }

            Dictionary<string, object>  photoNotes = GetPhotoNotes();
            if (photoNotes != null)
            {
                count += photoNotes.Count; //don't need the main reference image entry
            }

            return count;
        }
        private Dictionary<string, object> GetPhotoNotes()
        {
            Dictionary<string, object> photoNotes = null;
            object photoNotesEntry = null;
            string key = ZipFileLoader.GetKeyFor("PhotoNotes");
            // If an entry is present under the first key but is not a dictionary, the as cast
            // gives null and the IRPhotoNotes key is not tried.
            _sourceData.TryGetValue(key, out photoNotesEntry);
            if (photoNotesEntry != null)
            {
                photoNotes = (photoNotesEntry as Dictionary<string, object>);
            }
            else
            {
                key = ZipFileLoader.GetKeyFor("IRPhotoNotes");
                _sourceData.TryGetValue(key, out photoNotesEntry);
                if (photoNotesEntry != null)
                {
                    photoNotes = (photoNotesEntry as Dictionary<string, object>);
                }
            }
            return photoNotes;
        }

        private void LoadInternalPhotoNotes()
        {
            // When no notes exist, the method returns early without setting the cache, so the
            // lookup is tried again on the next call.
            if (_internalPhotoNotes == null)
            {
                Dictionary<string, object> photoNotes = GetPhotoNotes();
                if (photoNotes == null)
                {
                    return;
                }
                // Keys are sorted with the default string comparison, so numeric keys order as
                // text; for example, "10" comes before "2".
                string[] orderedKeys = photoNotes.Keys.OrderBy(s => s).ToArray();
                int count = orderedKeys.Length;
                _internalPhotoNotes = new ReferenceImage_Implementation[count];
                for (int i = 0; i < count; i++)
                {
                    // Dictionary entries are wrapped directly. Byte arrays are wrapped in a
                    // one-entry dictionary under the same key. Entries of any other type leave a
                    // null slot.
                    if (photoNotes[orderedKeys[i]] is Dictionary<string, object>)
                    {
                        _internalPhotoNotes[i] = ReferenceImage_Implementation.New(photoNotes[orderedKeys[i]] as Dictionary<string, object>);
                    }
                    else if (photoNotes[orderedKeys[i]] is byte[])
                    {
                        Dictionary<string, object> tempDict = new Dictionary<string, object>();
                        tempDict[orderedKeys[i]] = photoNotes[orderedKeys[i]];
                        _internalPhotoNotes[i] = ReferenceImage_Implementation.New(tempDict);
                    }
                }
            }
        }

        ReferenceImage_Implementation[] _internalPhotoNotes = null;
        public ReferenceImage GetReferenceImageByIndex(int type, int index)
        {
            ReferenceImage instance = null;

            if (type == 0)
            {
                if (_internalPhotoNotes == null)
                {
                    LoadInternalPhotoNotes();
                }

                // Index 0 is the real-time image slot and is not served here, so index 1 maps to
                // the first sorted note. Out-of-range indices and other types return null.
                int offset = index - 1;
                if ((offset >= 0) && (_internalPhotoNotes != null) && (offset < _internalPhotoNotes.Length))
                {
                    instance = _internalPhotoNotes[offset];
                }
            }

            return instance;
        }
        public ReferenceImage GetReferenceImageByIndex(Size requestedSize, int type, int index)
        {
            // Looks up the image through the two-argument overload and returns that same instance
            // unchanged.
            ReferenceImage instance = GetReferenceImageByIndex(type, index);
            if (instance != null)
            {
                Image img = instance.GetImage();
                img.Size.Equals(requestedSize);
            }
            return instance;
        }
        public void DeleteReferenceImageByIndex(int type, int index)
        {
            bool isSadacca = false;
            if (type == 0)
            {
                Dictionary<string, object> refImages = GetPhotoNotes();
                // Treats the notes as keyed "0" to count-1. The key at offset is removed and each
                // later key moves down by one. For example, with keys 0, 1, 2 and index 2, offset
                // is 1: "1" is removed and "2" is renamed to "1", leaving 0 and 1.
                int offset = index - 1;
                int count = refImages.Count;
                for (int i = 0; i < count; i++)
                {
                    if (i == offset)
                    {
                        refImages.Remove(i.ToString());
                    }
                    else if (i > offset)
                    {
                        string originalKey = i.ToString();
                        string newKey = (i - 1).ToString();
                        object refImage = null;
                        if (refImages.TryGetValue(i.ToString(), out refImage))
                        {
                            refImages.Remove(originalKey);
                            refImages[newKey] = refImage;
                        }
                    }
                }
                // Clears the cache so the next index lookup rebuilds the wrappers from the changed
                // dictionary.
                _internalPhotoNotes = null;
            }

            if (isSadacca)
            {
                HandlePropertyChange(this, new PropertyChangedEventArgs("IRPhotoNotes"));
            }
        }

        #region IPropertyChangeWatcher

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given sender and arguments, and does nothing when no
        /// handler is attached.
        /// </summary>
        public void HandlePropertyChange(object sender, PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, args);
        }

        #endregion
    }

    public class ReferenceImage_Implementation : ReferenceImage
    {
        /// <summary>
        /// Maps keys to either encoded image bytes or Bitmap objects; GetImage shows only the entry
        /// with the highest sorted key.
        /// </summary>
        private Dictionary<string, object> _refImageBitmaps = null;

        public static ReferenceImage_Implementation New(Dictionary<string, object> refImageBitmaps)
        {
            ReferenceImage_Implementation instance = new ReferenceImage_Implementation(){_refImageBitmaps = refImageBitmaps };
            return instance;
        }

        private ReferenceImage_Implementation()
        {
        }

        public System.Drawing.Image GetImage()
        {
            System.Drawing.Image image = null;
            if (_refImageBitmaps != null)
            {
                string[] orderedKeys = _refImageBitmaps.Keys.OrderBy(s => s).ToArray();
                int count = orderedKeys.Length;
                // Picks the last key in text order; for example, keys "a" and "b" give the "b"
                // entry.
                object storedImage = _refImageBitmaps[orderedKeys[count - 1]];

                byte[] buffer = storedImage as byte[];

                if (buffer != null)
                {
                    // A Bitmap loaded from a stream needs that stream for its lifetime, so the
                    // pixels are copied into a new Bitmap before the stream and the temporary
                    // Bitmap are disposed.
                    using (MemoryStream stream = new MemoryStream(buffer))
                    {
                        using (Bitmap streamBitmap = new Bitmap(stream))
                        {
                            image = new Bitmap(streamBitmap);
                        }
                    }
                }
                else
                {
                    image = storedImage as Bitmap;
                    // Cloned so the caller owns its copy and can dispose it without affecting the
                    // stored Bitmap.
                    image = image.Clone() as Image;
                }
            }

            return image;
        }
    }
}
