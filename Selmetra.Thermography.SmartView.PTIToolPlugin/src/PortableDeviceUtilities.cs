/*
 * Walks the folder tree of a PortableDevices device along '/'-separated paths and collects files
 * from it, in parallel with the MediaDevices helpers. A folder's contents come as one mixed Files
 * collection, so each method first picks out PortableDeviceFolder or PortableDeviceFile items by
 * type test. FindFolderRecursive and GetDeviceFileList start from the first entry of the device
 * contents. The other searches start from a folder the caller passes in. GetDeviceFileList is the
 * only instance method and the only one that opens and closes its own connection.
 */
using PortableDevices;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Selmetra.Thermography.SmartView.PTIToolPlugin
{
    public class PortableDeviceUtilities
    {
        /// <summary>
        /// Unlike the media variant, this returns at most one folder. Only the first item of the
        /// device contents is tried as the top folder, and that item's name must match parts[0].
        /// </summary>
        public static PortableDeviceFolder FindFolderRecursive(PortableDevice device, string folderPath)
        {
            PortableDeviceFolder ret = null;

            var rootDir = device.GetContents();
            var parts = folderPath.Split('/');
            if (parts.Length != 0 && String.IsNullOrEmpty(parts[0]))
            {
                parts = folderPath.Substring(1).Split('/');
            }

            // If the first content item is a file rather than a folder, the as-cast yields null.
            PortableDeviceFolder finalDir = rootDir.Files[0] as PortableDeviceFolder;
            finalDir = FindFolder(finalDir, parts);
            if (finalDir != null)
            {
                ret = finalDir;
            }
            return ret;
        }

        /// <summary>
        /// Returns the subfolder under srcFolder with a matching subFolderName
        /// </summary>
        /// <param name="srcFolder"></param>
        /// <param name="subFolderName">Subfolder to find</param>
        /// <returns></returns>
        public static PortableDeviceFolder FindFolder(PortableDeviceFolder srcFolder, string subFolderName)
        {
            PortableDeviceFolder ret = null;

            List<PortableDeviceFolder> folders = new List<PortableDeviceFolder>();

            // Files holds both files and folders, so folders are picked out by type before the
            // exact, culture-aware, case-sensitive name comparison. The first folder with that
            // name is returned, or null if there is none.
            foreach (var item in srcFolder.Files)
            {
                if (item is PortableDeviceFolder)
                {
                    folders.Add(item as PortableDeviceFolder);
                }
            }

            foreach (var folder in folders)
            {
                if (folder.Name.CompareTo(subFolderName) == 0)
                {
                    ret = folder;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Unlike the media variant, srcFolder must not be null, and it is returned when it matches
        /// parts[0] and no deeper parts remain. Deeper folder names are
        /// upper-cased before matching.
        /// </summary>
        public static PortableDeviceFolder FindFolder(PortableDeviceFolder srcFolder, string[] subFolderName)
        {
            PortableDeviceFolder ret = null;

            if (Thermography.IRAccess.Utilities.StringUtilities.StringMatchesRegularExpression(srcFolder.Name.ToUpperInvariant(),subFolderName[0]))
            {
                // srcFolder is the result when only one pattern is given.
                ret = srcFolder;
                List<PortableDeviceFolder> folders = new List<PortableDeviceFolder>();

                foreach (var item in srcFolder.Files)
                {
                    if (item is PortableDeviceFolder)
                    {
                        folders.Add(item as PortableDeviceFolder);
                    }
                }

                if (subFolderName.Length > 1)
                {
                    // With deeper patterns, srcFolder itself is no longer a result. Only a child
                    // whose whole remaining chain resolves replaces null, and a child that matches
                    // but fails is skipped in favour of later siblings.
                    ret = null;
                    foreach (var folder in folders)
                    {
                        if (Thermography.IRAccess.Utilities.StringUtilities.StringMatchesRegularExpression(folder.Name.ToUpperInvariant(), subFolderName[1]))
                        {
                            ret = folder;
                            var remainingParts = Thermography.IRAccess.Utilities.StringUtilities.Slice(subFolderName, 1);
                            var found = FindFolder(folder, remainingParts);
                            if (found == null)
                            {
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

            return ret;
        }

        /// <summary>
        /// Returns a file in srcFolder with the matching name
        /// </summary>
        /// <param name="srcFolder"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static PortableDeviceFile FindFile(PortableDeviceFolder srcFolder, string fileName)
        {
            PortableDeviceFile ret = null;

            List<PortableDeviceFile> files = new List<PortableDeviceFile>();

            foreach (var item in srcFolder.Files)
            {
                if (item is PortableDeviceFile)
                {
                    files.Add(item as PortableDeviceFile);
                }
            }

            // Only PortableDeviceFile items are considered, and the pattern is searched for
            // anywhere in the name. '.jpg' therefore also matches 'a_jpg.txt', because '.' matches
            // any character.
            var regex = new Regex(fileName);

            foreach (var file in files)
            {
                var match = regex.Match(file.Name);
                if (match.Success)
                {
                    ret = file;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses the same path rules as the media variant. The first part must equal
        /// startingFolder.Name exactly, the middle parts are exact folder names found through
        /// FindFolder(string), and the last part is a file pattern. If FindFile throws, for example
        /// on an invalid pattern, the result stays null.
        /// </summary>
        public static PortableDeviceFile FindFileRecursive(PortableDeviceFolder startingFolder, string filename)
        {
            PortableDeviceFile file = null;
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
                // For 'Phone/DCIM/img.*', which has three parts, the loop runs once with i = 1 and
                // moves into DCIM. Part i = 2 is the last part and goes to FindFile.
                for ( ; folder != null && (parts.Length - 1) > i; ++i)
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
        /// Connects a new PortableDevice for deviceID and disconnects it before returning. The
        /// first root entry must first equal parts[0] exactly. FindFolder then receives the whole
        /// parts array, so that entry is tested again against parts[0] as a pattern before the walk
        /// goes deeper.
        /// </summary>
        public List<string> GetDeviceFileList(string deviceID, string matchingPath)
        {
            var ret = new List<string>();

            //create a new device instance using the captured device id
            PortableDevice device = new PortableDevice(deviceID);
            //establish a connection
            device.Connect();

            var rootDir = device.GetContents();
            var parts = matchingPath.Split('/');
            int iParts = 0;
            if (parts.Length != 0 && String.IsNullOrEmpty(parts[0]))
            {
                parts = matchingPath.Substring(1).Split('/');
            }

            PortableDeviceFolder finalDir = rootDir.Files[0] as PortableDeviceFolder;
            if (finalDir.Name.CompareTo(parts[iParts]) == 0)
            {
                ++iParts;
                finalDir = FindFolder(finalDir, parts);
                if (finalDir != null)
                {
                    try
                    {
                        foreach (var o in finalDir.Files)
                        {
                            if (o is PortableDeviceFolder)
                            {
                                continue;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            //disconnect
            device.Disconnect();

            return ret;
        }

        /// <summary>
        /// Find all files under the specified path
        /// </summary>
        /// <param name="srcFolder"></param>
        /// <param name="fileNameRegExp">A full file path expression</param>
        /// <returns></returns>
        public static List<PortableDeviceFile> FindAllFiles(PortableDeviceFolder srcFolder, string fileNameRegExp = null)
        {
            List<PortableDeviceFile> files = new List<PortableDeviceFile>();
            List<PortableDeviceFile> filestemp = new List<PortableDeviceFile>();
            List<PortableDeviceFolder> innerfolders = new List<PortableDeviceFolder>();

            Regex regex = null;
            if (!string.IsNullOrEmpty(fileNameRegExp))
            {                
                regex = new Regex(fileNameRegExp);
            }

            // Files and folders are separated in one pass, so all of a folder's matching files are
            // added before any of its subfolders is searched.
            foreach (var item in srcFolder.Files)
            {
                if (item is PortableDeviceFile)
                {
                    filestemp.Add(item as PortableDeviceFile);
                }
                if (item is PortableDeviceFolder)
                {
                    innerfolders.Add(item as PortableDeviceFolder);
                }
            }

            foreach (var item in filestemp)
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

            // Each subfolder adds its whole recursive list in order, so the result is depth-first
            // with each folder's files ahead of its subfolders' files.
            foreach (var item in innerfolders)
            {
                var subfolderFiles = FindAllFiles(item, fileNameRegExp);
                files.AddRange(subfolderFiles);
            }

            return files;
        }

        /// <summary>
        /// Builds path strings instead of returning library objects. Each entry is
        /// startingFolderName, '/', and the file name, and the prefix grows by one subfolder name
        /// per level. Starting from 'DCIM', a file a.jpg in subfolder 100 yields 'DCIM/100/a.jpg'.
        /// Folders are not listed themselves, and the pattern is tested against the file name only.
        /// </summary>
        public static List<string> FindAllFileNames(string startingFolderName, PortableDeviceFolder srcFolder, string fileNameRegExp= null)
        {
            List<string> files = new List<string>();
            List<PortableDeviceFile> filestemp = new List<PortableDeviceFile>();
            List<PortableDeviceFolder> innerfolders = new List<PortableDeviceFolder>();

            Regex regex = null;
            if (!string.IsNullOrEmpty(fileNameRegExp))
            {
                regex = new Regex(fileNameRegExp);
            }

            foreach (var item in srcFolder.Files)
            { 
                if (item is PortableDeviceFile)
                {
                    filestemp.Add(item as PortableDeviceFile);
                }
                if (item is PortableDeviceFolder)
                {
                    innerfolders.Add(item as PortableDeviceFolder);
                }
            }

            foreach (var item in filestemp)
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
                    var new_Folder_name = startingFolderName + "/" + item.Name;
                    files.Add(new_Folder_name);
                }
            }

            foreach (var item in innerfolders)
            {
                var new_Folder_name = startingFolderName + "/" + item.Name; 
                var innerList = FindAllFileNames(new_Folder_name, item, fileNameRegExp);
                files.AddRange(innerList);
            }

            return files;
        }
    }
}
