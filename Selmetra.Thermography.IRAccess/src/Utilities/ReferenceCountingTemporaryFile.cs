/*
 * Reserves a unique path in the temp folder with a chosen extension and deletes the file there
 * when the last holder releases it; AddRef and Release change a locked count that starts at one.
 */
using System;
using System.IO;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class ReferenceCountingTemporaryFile : IDisposable
    {
        private string _filepath = string.Empty;
        private int _refCount;

        private ReferenceCountingTemporaryFile(string preferredFileExtension)
        {
            _filepath = Path.GetTempFileName();
            string dir = Path.GetDirectoryName(_filepath);
            var name = Path.GetFileNameWithoutExtension(_filepath) + "." + preferredFileExtension;
            // GetTempFileName creates an empty file, which is removed so that only its base name
            // is reused; the new path, e.g. tmpAB12.mkv for extension "mkv", does not exist yet.
            File.Delete(_filepath);
            _filepath = Path.Combine(dir, name);
            _refCount = 1;
        }

        public static ReferenceCountingTemporaryFile New(string preferredFileExtension)
        {
            return new ReferenceCountingTemporaryFile(preferredFileExtension);
        }

        public string Filepath
        {
            get { return _filepath; }
        }

        public bool AddRef()
        {
            lock (this)
                _refCount++;
            return true;
        }

        public bool Release()
        {
            lock (this)
            {
                _refCount--;
                // After New and two AddRef calls, three Release calls are needed before the file
                // is deleted.
                if (_refCount < 1)
                    Dispose();
            }
            return true;
        }

        public void Dispose()
        {
            var path = _filepath;
            _filepath = string.Empty;
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch { }
        }
    }
}
