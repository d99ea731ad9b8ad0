/*
 * Holds the file name and open flags of an image source and derives display names and read-only
 * state from that path.
 */
using System;
using System.IO;             // for File Api


namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ImageSourceDescriptor
    {
        private String _filename = String.Empty;
        int _openFlags = 0;
        public ImageSourceDescriptor(String filename, int openFlags) { _filename = filename; _openFlags = openFlags; }

        public String Name
        {
            get
            {
                String rc = String.Empty;
                // Path errors are caught, so a malformed file name gives an empty name instead of
                // an exception.
                try { rc = Path.GetFileName(_filename); }
                catch { rc = String.Empty; }
                return rc;
            }
        }

        public String NameWithoutExtension
        {
            get
            {
                String rc = String.Empty;
                try { rc = Path.GetFileNameWithoutExtension(_filename); }
                catch { rc = String.Empty; }
                return rc;
            }
        }

        public String FullPath
        {
            get
            {
                return _filename;
            }
        }

        public Boolean IsReadOnly
        {
            get
            {
                // The attributes are read from the file system on every call, so the result
                // follows the current state on disk rather than the state when the object was
                // created.
                DirectoryInfo dir = new DirectoryInfo(_filename);
                return dir.Attributes.HasFlag(FileAttributes.ReadOnly);
            }
        }

        public Boolean IsOnReadOnlyMedia
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(_filename);
                return dir.Attributes.HasFlag(FileAttributes.ReadOnly);
            }
        }

        /// <summary>
        /// The flags are stored exactly as passed to the constructor; this class does not interpret
        /// them.
        /// </summary>
        public int OpenFlags { get { return _openFlags; } }
    }
}
