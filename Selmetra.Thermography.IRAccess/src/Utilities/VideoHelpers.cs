using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class VideoHelpers
    {
        static string converterExeFilename_ffmpeg = "ffmpeg.exe";
        static string converterExeFilename_mkvmerge = "mkvmerge.exe";

        /* For some strange reason using extended string as input or output files does not work unless they are mangled */
        public static bool MatroskaToAVIOutOfProc(MatroskaParser.MatroskaFileTypes fileType, string inputFile, string outputFile, int timeout, ref Dictionary<string, object> sourceData, bool showProgressBar)
        {
            bool conversionSuccessful = false;

            string miniFileName = GetMangledFilename(inputFile);

            /* For progress bar */
            string converterExeArguments = string.Empty;
            string converterExeFullPath = string.Empty;
            var converterExeDir = AppDomain.CurrentDomain.BaseDirectory;
            Int32 totalRunTimeMS = 0;


            /* Build arguments for each version of Matroska */
            if (fileType == MatroskaParser.MatroskaFileTypes.Matroska_V1)
            {
                /* Uses ffmpeg to get duration */
                string durationStr = GetDuration(fileType, inputFile);
                if ((durationStr != "error") && (durationStr != "N/A"))
                {
                    totalRunTimeMS = convertToMS(durationStr);
                }
                /* Extract track list from MKV file internal source data */
                string trackList = buildFFMpegTrackMappingString(ref sourceData);

                /* ync maps streams in order from MKV input file to AVI output file options */
                converterExeArguments = "-i \"" + miniFileName + "\" " + trackList + "-acodec copy  -vcodec copy \"" + outputFile + "\"";

                converterExeFullPath = Path.Combine(converterExeDir, converterExeFilename_ffmpeg);
            }
            else if (fileType == MatroskaParser.MatroskaFileTypes.Matroska_V2)
            {
                string enableTracks = "-A -d 1";

                converterExeArguments = "-o \"" + outputFile + "\" " + enableTracks + " \"" + miniFileName + "\" ";
                converterExeFullPath = Path.Combine(converterExeDir, converterExeFilename_mkvmerge);
                totalRunTimeMS = 1;
            }


            // No converter beside the program: no AVI copy (the progress window would wait for it forever).
            if (!File.Exists(converterExeFullPath))
                return false;

            ProcessStartInfo procStart = new ProcessStartInfo(converterExeFullPath, converterExeArguments);
            procStart.CreateNoWindow = true;
            procStart.WorkingDirectory = Path.GetDirectoryName(inputFile);
            procStart.UseShellExecute = false;

            /* Known short run time or V2 is used, just wait for a reasonable time and validate output exists */
            if ((totalRunTimeMS > 0) && (totalRunTimeMS < 200000))
            {
                try
                {
                    /* Delete any existing output files, conversions will fail if already exist */
                    if (File.Exists(outputFile))
                    {
                        try
                        {
                            File.Delete(outputFile);
                        }
                        catch { }
                    }

                    Process converterProcess = Process.Start(procStart);

                    var t1 = DateTime.Now;
                    while (!converterProcess.HasExited)
                    {
                        if ((DateTime.Now - t1).TotalMilliseconds > timeout)
                            break;

                        System.Threading.Thread.Sleep(500);
                    }

                    conversionSuccessful = converterProcess.HasExited && converterProcess.ExitCode == 0;
                    converterProcess.Close();
                }
                catch { }
                return conversionSuccessful;
            }

            /* Launch standalone background worker with a progress bar parsing status from FFMPEG.exe */
            BackgroundWorker progressWatcher = new BackgroundWorker();
            progressWatcher.DoWork += RunFFMPEG;
            progressWatcher.WorkerReportsProgress = true;

            object[] args = { outputFile, timeout, procStart, totalRunTimeMS };

            if (showProgressBar == true)
            {
                progressWatcher.RunWorkerAsync(args);

                /* Blocks until complete or timeout */
                new PopUpFormProgressBar(progressWatcher) { StartPosition = System.Windows.Forms.FormStartPosition.CenterParent }.ShowDialog();
            }
            else
            {
                /* No progress bar: convert here, so the conversion has ended on return */
                RunFFMPEG(progressWatcher, new DoWorkEventArgs(args));
            }
            return File.Exists(outputFile);
        }


        /* Run background FFMPEG.exe using system diagnostics process start 
         * capture progress from stderr (counterintuitive). */
        /* https://stackoverflow.com/questions/8770992/how-to-fix-the-time-of-ffpmeg-conversion-correctly-in-progressbar */
        private static void RunFFMPEG(object sender, DoWorkEventArgs e)
        {
            object[] args = e.Argument as object[];
            if (args[0] == null || args[1] == null || args[2] == null)
                return;

            string outputAviFile = (string)args[0];
            int timeout = (int)args[1];
            ProcessStartInfo procStart = (ProcessStartInfo)args[2];
            int totalRunTimeMS = (int)args[3];

            int sourceRuntimeMS = 0;

            /* Use instead of System.Threading */
            Process converterProcess = new Process();
            converterProcess.StartInfo = procStart;
            converterProcess.EnableRaisingEvents = false;
            converterProcess.StartInfo.RedirectStandardOutput = true;
            converterProcess.StartInfo.RedirectStandardError = true;

            try
            {
                /* Delete any existing output files, assume verified duration of FFMPEG.exe */
                if (File.Exists(outputAviFile))
                {
                    try
                    {
                        File.Delete(outputAviFile);
                    }
                    catch { }
                }

                converterProcess.Start();

                /* Parse standard error from FFMPEG.exe for progress - documented error from application is a bit counterintuitive */

                var t1 = DateTime.Now;
                while (converterProcess.HasExited == false)
                {
                    int runPos = (totalRunTimeMS > 0) ? sourceRuntimeMS / totalRunTimeMS * 100 : 0;
                    ((BackgroundWorker)sender).ReportProgress(runPos);

                    var myStreamErr = converterProcess.StandardError;

                    do
                    {
                        var stdError = myStreamErr.ReadLine();

                        if (stdError != null && stdError.Contains("time=") && !stdError.Contains("time=N/A"))
                        {
                            var items = stdError.Split(new[] { ' ', ',', '=' });
                            for (int i = 0; i < items.Length; i++)
                            {
                                if (items[i] == "time")
                                {
                                    sourceRuntimeMS = convertToMS(items[i + 1]);
                                }
                            }

                            runPos = (totalRunTimeMS > 0) ? (int)(((float)sourceRuntimeMS / (float)totalRunTimeMS) * 100f) : 0;

                            ((BackgroundWorker)sender).ReportProgress(runPos);
                        }

                    }
                    while (!myStreamErr.EndOfStream);


                    /* Force out of the conversion loop if do not know run time and running too long (a bit different in conversion time among versions) */
                    if ((DateTime.Now - t1).TotalMilliseconds > timeout + 2000)
                        break;
                }

                converterProcess.Close();
            }
            catch { }
            ((BackgroundWorker)sender).ReportProgress(100);
        }



        private static int convertToMS(string time)
        {
            var runTime = TimeSpan.Parse(time);
            return (int)runTime.TotalMilliseconds;
        }



        /* Use ffmpeg to get duration of the video file */
        private static string GetDuration(MatroskaParser.MatroskaFileTypes fileType, string file)
        {
            Process proc = new Process();
            var executingDir = AppDomain.CurrentDomain.BaseDirectory;
            proc.StartInfo.FileName = Path.Combine(executingDir, "ffmpeg.exe");
            proc.StartInfo.Arguments = "-i \"" + file + "\"";
            proc.EnableRaisingEvents = false;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;

            try
            {
                proc.Start();
            }
            catch (Exception)
            {
                // No converter beside the program: the movie still opens, without an AVI copy.
                return "error";
            }

            var myStreamErr = proc.StandardError;
            do
            {
                var stdError = myStreamErr.ReadLine();

                if (stdError != null && stdError.Contains("Duration"))
                {
                    var items = stdError.Split(new[] { ' ', ',' });
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (items[i].Contains("Duration:"))
                        {
                            return items[i + 1];
                        }
                    }
                }
            }
            while (!myStreamErr.EndOfStream);

            return "error";
        }

        /// <summary>
        /// For a Matroska file created by the camera we will need all three 
        /// Tracks (V_UNCOMPRESSED, V_SELMETRA_VL0/JPEG, and A_PCM/INT/LIT). MKVToolNix 
        /// creates a default behavior to take the first track of Video and Audio as default.
        /// For Thermal Pro we want the 
        /// VLTrackNumber and not the Thermal track.
        /// 
        /// This routine will create a text map from the VL Track and the
        /// Audio Track for FFMPEG.
        /// </summary>
        /// <param name="sourceData"></param>
        /// <returns></returns>
        static string buildFFMpegTrackMappingString(ref Dictionary<string, object> sourceData)
        {
            StringBuilder sb = new StringBuilder();

            if (sourceData.ContainsKey("TrackNumbers"))
            {
                Int32[] vlTrackNumberP = new Int32[1];
                Int32[] audioTrackNumberP = new Int32[1];

                Dictionary<string, object> trackNumbers = (Dictionary<string, object>)sourceData["TrackNumbers"];

                if (trackNumbers.ContainsKey("VLTrackNumber"))
                {
                    vlTrackNumberP = (Int32[])trackNumbers["VLTrackNumber"];
                    if (vlTrackNumberP != null)
                    {
                        if (vlTrackNumberP[0] > -1)
                        {
                            sb.Append("-map 0:" + (vlTrackNumberP[0] - 1).ToString() + " ");
                        }
                    }
                }

                if (trackNumbers.ContainsKey("AudioTrackNumber"))
                {
                    audioTrackNumberP = (Int32[])trackNumbers["AudioTrackNumber"];
                    if (audioTrackNumberP != null)
                    {
                        if (audioTrackNumberP[0] > -1)
                        {
                            sb.Append("-map 0:" + (audioTrackNumberP[0] - 1).ToString() + " ");
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /* FFMpeg seems to have a lot of issues parsing input Matroska (and only Matroska) files 
         * if they contain ~(unicode characters outside of standard ASCII character set) ~, ª, russian or mandarin characters
         * FFMpeg also fails to load characters when the path is longer than MaxPath and R-wise filenames (to a pre-Microsoft paradigm) - which is appearently not fixed yet.
         * https://gitlab.freedesktop.org/gstreamer/gst-plugins-good/-/issues/12
         * https://trac.ffmpeg.org/wiki/GeneralCorruption ???
         * 
         * Create a  workaround from this Windows internal support for long file names (Windows 10). If the application can determine the Windows directory
         * Get it from Windows.
         */
        public static string GetMangledFilename(string inputFileName)
        {
            // Short (8.3) names exist on Windows only; elsewhere the converter is started in the
            // file's folder (see the callers) and gets the plain file name.
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                return Path.GetFileName(inputFileName);
            }
            string shortFileName = string.Empty;
            string shortFilenameTextFile = Path.GetTempFileName();
            string cmdShell = "/c dir /x \"" + inputFileName + "\" >\"" + shortFilenameTextFile + "\"";
            ProcessStartInfo procStart = new ProcessStartInfo("cmd.exe", cmdShell);
            procStart.WindowStyle = ProcessWindowStyle.Maximized;
            procStart.CreateNoWindow = true;
            procStart.WorkingDirectory = Path.GetDirectoryName(inputFileName);
            procStart.UseShellExecute = false;

            try
            {
                if (File.Exists(shortFilenameTextFile))
                {
                    try
                    {
                        File.Delete(shortFilenameTextFile);
                    }
                    catch { }
                }

                Process cmdProc = Process.Start(procStart);

                var t1 = DateTime.Now;
                while (!cmdProc.HasExited)
                {
                    if ((DateTime.Now - t1).TotalMilliseconds > 1000)
                        break;

                    System.Threading.Thread.Sleep(2000);
                }

                cmdProc.Close();
            }
            catch { }

            if (File.Exists(shortFilenameTextFile))
            {
                string fileNameSearch = Path.GetFileName(inputFileName);
                char[] charsToTrim = { ' ' };

                /* Text file snap shot of current status*/
                var lines = File.ReadAllLines(shortFilenameTextFile);
                foreach (string line in lines)
                {
                    if (line.Contains(fileNameSearch))
                    {
                        /* Does only file name fit on line - no node alias */
                        if ((line.IndexOf(fileNameSearch) + fileNameSearch.Length) == line.Length)
                        {
                            shortFileName = fileNameSearch;
                            break;
                        }
                        else
                        {
                            var cmdItems = line.Split(charsToTrim, StringSplitOptions.RemoveEmptyEntries);
                            if (cmdItems.Length > 5)
                            {
                                shortFileName = cmdItems[4];
                                break;
                            }
                        }
                    }
                }

                if (shortFileName == string.Empty)
                {
                    shortFileName = fileNameSearch;
                }
            }

            return shortFileName;
        }

    }
}
