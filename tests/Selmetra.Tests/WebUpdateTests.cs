using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.WebUpdate;
using Xunit;

namespace Selmetra.Tests
{
    /// <summary>
    /// Starts the update server stand-in on 127.0.0.1, serving a folder of its own, and writes the
    /// SmartView.net and version.cfg that the code reads beside the program (Application.StartupPath,
    /// which is the test runner's folder here), putting back afterwards whatever stood there.
    /// </summary>
    public sealed class UpdateServerFixture : IDisposable
    {
        public const string InstalledVersion = "2.3.4.5";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "WebUpdateTests-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        private readonly Process server;
        private readonly Dictionary<string, byte[]> saved = new Dictionary<string, byte[]>();

        public UpdateServerFixture()
        {
            Directory.CreateDirectory(Folder);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";

            string exe = Path.Combine(Path.GetDirectoryName(typeof(UpdateServerFixture).Assembly.Location), "UpdateServer.exe");
            server = Process.Start(new ProcessStartInfo(exe, port + " \"" + Folder + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            ManualResetEvent listening = new ManualResetEvent(false);
            new Thread(() => { while (server.StandardOutput.ReadLine() != null) listening.Set(); }) { IsBackground = true }.Start();
            Assert.True(listening.WaitOne(20000), "the update server stand-in did not start");

            Put("SmartView.net", "[Internet]\nURL_WebUpdate=" + Url + "\nURL_PostErrorReport=" + Url + "errorreport\nURL_ConnectionCheck=" + Url + "\n");
            Put("version.cfg", "Version=" + InstalledVersion + "\n");
            WebUtils.ReadURLs();
            LanguageLookup.CurrentUICulture = LanguageLookup.EN;
        }

        private void Put(string name, string text)
        {
            string path = Path.Combine(Application.StartupPath, name);
            saved[path] = File.Exists(path) ? File.ReadAllBytes(path) : null;
            File.WriteAllText(path, text);
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            foreach (KeyValuePair<string, byte[]> file in saved)
            {
                if (file.Value == null)
                    File.Delete(file.Key);
                else
                    File.WriteAllBytes(file.Key, file.Value);
            }
            Directory.Delete(Folder, true);
            // What WebUpdateForm downloaded.
            if (Directory.Exists(Path.Combine(Path.GetTempPath(), "SmartView Updates")))
                Directory.Delete(Path.Combine(Path.GetTempPath(), "SmartView Updates"), true);
        }
    }

    public class WebUpdateTests : IClassFixture<UpdateServerFixture>
    {
        private readonly UpdateServerFixture server;

        public WebUpdateTests(UpdateServerFixture server)
        {
            this.server = server;
        }

        private void WriteReleaseList(string version, string updateFile)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement release = (XmlElement)doc.AppendChild(doc.CreateElement("SmartViewReleases")).AppendChild(doc.CreateElement("Release"));
            release.SetAttribute("Version", version);
            release.AppendChild(doc.CreateElement("UpdateFile")).InnerText = updateFile;
            doc.Save(Path.Combine(server.Folder, "updates.xml"));
        }

        private static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        private static void PumpUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < 30000, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Help > Check for updates: the form shows its status and ends with OK shown.</summary>
        private static WebUpdateForm Check(out bool updateAvailable)
        {
            WebUpdateForm form = new WebUpdateForm(true);
            bool found = false;
            form.UpdateAvailable += (s, e) => found = true;
            form.Show();
            PumpUntil(() => Find(form, "btnOK").Visible);
            updateAvailable = found;
            return form;
        }

        [Fact]
        public void NewerReleaseIsOfferedAndItsInstallerDownloaded()
        {
            WriteReleaseList("2.3.5.0", "SmartViewSetup.exe");
            byte[] installer = { 0x4d, 0x5a, 1, 2, 3 };
            File.WriteAllBytes(Path.Combine(server.Folder, "SmartViewSetup.exe"), installer);

            bool updateAvailable;
            using (WebUpdateForm form = Check(out updateAvailable))
            {
                Assert.True(updateAvailable);
                Assert.Equal(LanguageLookup.GetString("NEW_UPDATES_AVAILABLE_STR").Replace("%1", Environment.NewLine), Find(form, "lbStatus").Text);

                bool completed = false;
                form.UpdateDownloadCompleted += (s, e) => completed = true;
                ((Button)Find(form, "btnOK")).PerformClick();
                PumpUntil(() => completed);

                Assert.True(form.UpdatesDownloaded);
                Assert.Equal("SmartViewSetup.exe", Path.GetFileName(form.UpdateFilepath));
                Assert.Equal(installer, File.ReadAllBytes(form.UpdateFilepath));
            }
        }

        [Fact]
        public void SameVersionIsUpToDate()
        {
            WriteReleaseList(UpdateServerFixture.InstalledVersion, "SmartViewSetup.exe");

            bool updateAvailable;
            using (WebUpdateForm form = Check(out updateAvailable))
            {
                Assert.False(updateAvailable);
                Assert.Equal(LanguageLookup.GetString("PROGRAM_IS_UP_TO_DATE_STR").Replace("%1", Environment.NewLine), Find(form, "lbStatus").Text);
                Assert.False(form.UpdatesDownloaded);
            }
        }

        [Fact]
        public void MalformedReleaseListIsTakenAsUpToDate()
        {
            // The parse error is swallowed: no release is found, so the program counts as up to date.
            File.WriteAllText(Path.Combine(server.Folder, "updates.xml"), "<SmartViewReleases><Release Version=\"9.0.0.0\">");

            bool updateAvailable;
            using (WebUpdateForm form = Check(out updateAvailable))
            {
                Assert.False(updateAvailable);
                Assert.Equal(LanguageLookup.GetString("PROGRAM_IS_UP_TO_DATE_STR").Replace("%1", Environment.NewLine), Find(form, "lbStatus").Text);
            }
        }

        [Fact]
        public void NoConnectionIsReportedAsAConnectionError()
        {
            WriteReleaseList(UpdateServerFixture.InstalledVersion, "SmartViewSetup.exe");
            string checkUrl = WebUtils.ConnectionCheckURL;
            WebUtils.ConnectionCheckURL = "http://127.0.0.1:1/";
            try
            {
                bool updateAvailable;
                using (WebUpdateForm form = Check(out updateAvailable))
                {
                    Assert.Equal(LanguageLookup.GetString("CONNECTION_ERROR_STR").Replace("%1", Environment.NewLine), Find(form, "lbStatus").Text);
                }
            }
            finally
            {
                WebUtils.ConnectionCheckURL = checkUrl;
            }
        }

        [Fact]
        public void FormClosesAfterTheReleaseListFailedToDownload()
        {
            File.Delete(Path.Combine(server.Folder, "updates.xml"));

            bool updateAvailable;
            using (WebUpdateForm form = Check(out updateAvailable))
            {
                Assert.Equal(LanguageLookup.GetString("CONNECTION_ERROR_STR").Replace("%1", Environment.NewLine), Find(form, "lbStatus").Text);
                form.Close();
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void ErrorReportFieldsReachTheServer()
        {
            // The names and values frmErrorReport posts; the text holds what the form encoding must escape.
            string[] names = { "name", "subject", "message" };
            string[] values = { "SmartView", "Error Report: a & b = 100%", "at Main()\r\nERROR:1234\r\nAction:\r\nopened a file" };
            string response = "";

            Assert.Equal(HttpStatusCode.OK, Http.Post(WebUtils.ErrorURL, names, values, ref response));

            string[] record = File.ReadAllText(Path.Combine(server.Folder, "posts.txt")).Split('\n');
            Assert.Equal("POST /errorreport", record[0]);
            for (int i = 0; i < names.Length; i++)
                Assert.Equal(names[i] + "=" + values[i].Replace("\r", "\\r").Replace("\n", "\\n"), record[i + 1]);
            Assert.Equal("Message sent successfully", response);
        }
    }
}
