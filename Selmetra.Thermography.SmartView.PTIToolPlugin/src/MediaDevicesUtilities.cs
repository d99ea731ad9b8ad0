/*
 * Static helpers that find a device, folders and files through the MediaDevices library.
 * FindMediaDevice picks a device by its ID under a shared lock. The folder helpers walk from a
 * directory along a '/'-separated path, either by exact names or by one pattern per level. The
 * file helpers either find one file by pattern at the end of such a path or collect every matching
 * file below a folder. Single-result searches return the first hit in enumeration order and null
 * when nothing matches.
 */
using MediaDevices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.PTIToolPlugin
{
    public class MediaDevicesUtilities
    {
        /// <summary>
        /// Object to lock when calling methods that are not thread safe (apparently all methods in this class)
        /// </summary>
        public static object LockObject { get { return _lockObject; } }
        /// <summary>
        /// LockObject exposes a Mutex, but lock uses it only as a monitor object, so callers
        /// exclude each other only if they all lock on this same property.
        /// </summary>
        private static Mutex _lockObject = new Mutex();

        /// <summary>
        /// Finds the media device object whose DeviceId matches mediaDeviceID
        /// </summary>
        /// <param name="mediaDeviceID"></param>
        /// <returns></returns>
        public static MediaDevice FindMediaDevice(string mediaDeviceID)
        {
            MediaDevice ret = null;

            // The whole enumeration runs under LockObject, so other callers locking it wait until
            // every device up to the match has been connected and disconnected.
            lock (LockObject)
            {
                try
                {
                    foreach (var mediaDevice in MediaDevice.GetDevices().ToList())
                    {
                        if (mediaDevice != null)
                        {
                            var match = false;
                            try
                            {
                                // A device must be connected before DeviceId is read here. It is
                                // disconnected right after the check, so the returned device is
                                // disconnected and the caller must Connect it before use.
                                mediaDevice.Connect();
                                // Case is ignored by upper-casing both IDs with the current
                                // culture. A null mediaDeviceID throws here and is caught below,
                                // so no device matches.
                                match = mediaDeviceID.ToUpper().CompareTo(mediaDevice.DeviceId.ToUpper()) == 0;
                                mediaDevice.Disconnect();
                            }
                            catch (System.Exception)
                            {
                            }

                            // Any exception while enumerating leaves ret null, the same result as
                            // no match; a device that fails to connect counts as no match.
                            if (match )
                            {
                                ret = mediaDevice;
                                break;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
            return ret;
        }

        /// <summary>
        /// Drops a leading '/' so that '/A/B' and 'A/B' both give the parts A and B. The pattern
        /// chain is then tried from every top-level directory of the device, so the list can hold
        /// several folders, or none.
        /// </summary>
        public static List<MediaDirectoryInfo> FindFolderRecursive(MediaDevice device, string folderPathRegExp)
        {
            List<MediaDirectoryInfo> ret = new List<MediaDirectoryInfo>();

            var parts = folderPathRegExp.Split('/');
            if (parts.Length != 0 && String.IsNullOrEmpty(parts[0]))
            {
                parts = folderPathRegExp.Substring(1).Split('/');
            }

            foreach (MediaDirectoryInfo dir in device.GetRootDirectory().EnumerateDirectories())
            {
                var finalDir = dir;

                // Each top-level directory is itself tested against parts[0]. FindFolder returns
                // null unless the whole chain matches from that directory.
                finalDir = FindFolder(finalDir, parts);
                if (finalDir != null)
                {
                    ret.Add(finalDir);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the subfolder under srcFolder with a matching subFolderName
        /// </summary>
        /// <param name="srcFolder"></param>
        /// <param name="subFolderName">Subfolder to find</param>
        /// <returns></returns>
        public static MediaDirectoryInfo FindFolder(MediaDirectoryInfo srcFolder, string subFolderName)
        {
            MediaDirectoryInfo ret = null;

            foreach (var folder in srcFolder.EnumerateDirectories())
            {
                // String.CompareTo is culture-aware and case-sensitive, so the name must match
                // exactly. Only the first direct child with that name is returned.
                if (folder.Name.CompareTo(subFolderName) == 0)
                {
                    ret = folder;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Tests srcFolder against the first pattern and, if more patterns remain, descends
        /// depth-first. The first child that matches the next pattern and whose subtree resolves
        /// the rest is returned. Names are upper-cased invariantly before matching. A null
        /// srcFolder, or a chain with no full match, gives null.
        /// </summary>
        public static MediaDirectoryInfo FindFolder(MediaDirectoryInfo srcFolder, string[] subFolderNameRegExpParts)
        {
            MediaDirectoryInfo ret = null;

            if (srcFolder != null)
            {
                if (Thermography.IRAccess.Utilities.StringUtilities.StringMatchesRegularExpression(srcFolder.Name.ToUpperInvariant(),
                        subFolderNameRegExpParts[0]))
                {

                    if (subFolderNameRegExpParts.Length == 1)
                    {
                        ret = srcFolder;
                    }

                    if (subFolderNameRegExpParts.Length > 1)
                    {
                        foreach (var folder in srcFolder.EnumerateDirectories())
                        {
                            if (Thermography.IRAccess.Utilities.StringUtilities.StringMatchesRegularExpression(folder.Name.ToUpperInvariant(),
                                    subFolderNameRegExpParts[1]))
                            {
                                ret = folder;
                                // The recursion receives the sliced parts and tests this child
                                // against their first element before going deeper.
                                var remainingParts = Thermography.IRAccess.Utilities.StringUtilities.Slice(subFolderNameRegExpParts, 1);
                                var found = FindFolder(folder, remainingParts);
                                if (found == null)
                                {
                                    // Resetting to null lets the loop try later siblings, and it
                                    // leaves the result null if none of them resolves.
                                    ret = null;
                                }
                                else
                                {
                                    ret = found;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns a file in srcFolder with the matching name
        /// </summary>
        /// <param name="srcFolder"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static MediaFileInfo FindFile(MediaDirectoryInfo srcFolder, string fileName)
        {
            MediaFileInfo ret = null;

            if (srcFolder != null)
            {
                // fileName is a regular expression, and Match finds it anywhere in the name, so
                // 'IR' matches both 'IR_01.jpg' and 'FLIR.jpg'. An invalid pattern makes the Regex
                // constructor throw ArgumentException.
                var regex = new Regex(fileName);
                foreach (var file in srcFolder.EnumerateFiles())
                {
                    var match = regex.Match(file.Name);
                    if (match.Success)
                    {
                        ret = file;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// The first part of the path must equal startingFolder's own name, the middle parts are
        /// exact child folder names, and the last part is a file-name pattern. For
        /// '/DCIM/100/IMG.*' the parts are DCIM, 100 and IMG.*: DCIM is checked against
        /// startingFolder, the loop steps once into 100, and FindFile searches that folder for
        /// IMG.*.
        /// </summary>
        public static MediaFileInfo FindFileRecursive(MediaDirectoryInfo startingFolder, string filename)
        {
            MediaFileInfo file = null;
            var parts = filename.Split('/');

            int i = 0;

            if (parts.Length != 0 && String.IsNullOrEmpty(parts[0]))
            {
                parts = filename.Substring(1).Split('/');
            }

            if (startingFolder.Name.CompareTo(parts[i]) == 0)
            {
                ++i;
                var folder = startingFolder;
                // The loop stops before the last part, which is kept as the file pattern. With a
                // one-part path the loop never runs, and that same part is used as the pattern
                // inside startingFolder.
                for (; folder != null && (parts.Length - 1) > i; ++i)
                {
                    folder = FindFolder(folder, parts[i]);
                }
                if (folder != null)
                {
                    try
                    {
                        file = FindFile(folder, parts[parts.Length - 1]);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            return file;
        }

        /// <summary>
        /// Find all files under the specified path
        /// </summary>
        /// <param name="srcFolder"></param>
        /// <param name="fileNameRegExp">A full file path expression</param>
        /// <returns></returns>
        public static List<MediaFileInfo> FindAllFiles(MediaDirectoryInfo srcFolder, string fileNameRegExp = null)
        {
            List<MediaFileInfo> files = new List<MediaFileInfo>();

            Regex regex = null;
            if (!string.IsNullOrEmpty(fileNameRegExp))
            {
                regex = new Regex(fileNameRegExp);
            }

            // A folder's own files are added before the results of its subfolders, which gives a
            // depth-first list. A null or empty pattern keeps every file, and the pattern is
            // tested against the file name only.
            foreach (var item in srcFolder.EnumerateFiles())
            {
                bool addItem = false;
                if (regex == null)
                {
                    addItem = true;
                }
                else if (regex.Match(item.Name).Success)
                {
                    addItem = true;
                }
                if (addItem)
                {
                    files.Add(item);
                }
            }

            foreach (var item in srcFolder.EnumerateDirectories())
            {
                var subfolderFiles = FindAllFiles(item, fileNameRegExp);
                files.AddRange(subfolderFiles);
            }

            return files;
        }

        /// <summary>
        /// Does the same walk as FindAllFiles, but returns each matching file's FullName string.
        /// startingFolderName is extended with '/' and the subfolder name at each level.
        /// </summary>
        public static List<string> FindAllFileNames(string startingFolderName, MediaDirectoryInfo srcFolder, string fileNameRegExp = null)
        {
            List<string> files = new List<string>();

            Regex regex = null;
            if (!string.IsNullOrEmpty(fileNameRegExp))
            {
                regex = new Regex(fileNameRegExp);
            }

            foreach (var item in srcFolder.EnumerateFiles())
            {
                bool addItem = false;
                if (regex == null)
                {
                    addItem = true;
                }
                else if (regex.Match(item.Name).Success)
                {
                    addItem = true;
                }
                if (addItem)
                {
                    files.Add(item.FullName);
                }
            }

            foreach (var item in srcFolder.EnumerateDirectories())
            {
                var new_Folder_name = startingFolderName + "/" + item.Name;
                var innerList = FindAllFileNames(new_Folder_name, item, fileNameRegExp);
                files.AddRange(innerList);
            }

            return files;
        }

    }
}
