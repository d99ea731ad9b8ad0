// Stand-in for the serial combo tool ("Selmetra 279FC") that the combo tool plug-in (015) talks to. It answers
// the plug-in's commands on one end of a socat pseudo-terminal pair, the plug-in opening the other end:
//   socat pty,raw,echo=0,link=<tool port> pty,raw,echo=0,link=<responder port>
//   ComboToolResponder.exe <responder port> <folder>
// The folder is the tool: id.txt (first line: the ID answer, "<maker> <model>,<software version>,<serial>"),
// images/ (the stored images), manifest.json (the installed software modules, in the layout of the firmware
// server's swupdate-manifest.json) and files/ (where PUTFILE stores). Every command line ends with CR; the tool
// answers with an ACK line (a decimal error code, 0 = ok) and, where the command has data, the data:
//   ID                    -> the ID line
//   QM                    -> the installed manifest (one line), then a blank line
//   QIMAGELIST            -> the image names, comma-separated, ten a line, then a blank line
//   GETIMAGE "<name>"     -> the image's bytes (7 = no such image)
//   DELETE_ALL_IMAGES     -> deletes the images
//   QMANIFEST '<json>',<0|1> -> one line: the modules of <json> whose version differs from the installed one
//                            (1 = keep <json> as the manifest to install); 1 = the JSON does not parse
//   REBOOT, STARTUPDATE   -> a blank line; STARTUPDATE installs the kept manifest
//   0x0C <n> <count> then "PUTFILE '<name>',T|A,#<n><size>" <size bytes> CR (count = all bytes after the
//                            header) -> stores (T) or appends (A) to files/<name>
// Anything else is answered 2 (unknown command). Each command is written to standard error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs.ComboToolResponder
{
    [DataContract]
    public class Manifest
    {
        [DataMember(Name = "swmodules")] public List<Module> Modules = new List<Module>();
    }

    [DataContract]
    public class Module
    {
        [DataMember(Name = "id")] public string Id;
        [DataMember(Name = "version")] public string Version;
        [DataMember(Name = "installtime")] public int InstallTime;
        [DataMember(Name = "files")] public List<ModuleFile> Files = new List<ModuleFile>();
    }

    [DataContract]
    public class ModuleFile
    {
        [DataMember(Name = "name")] public string Name;
        [DataMember(Name = "md5sum")] public string Md5Sum;
        [DataMember(Name = "targetfilename")] public string TargetFileName;
    }

    static class Program
    {
        static Stream port, output;
        static string folder;
        static string pendingManifest;

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ComboToolResponder.exe <port> <folder>");
                return 2;
            }
            folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(Path.Combine(folder, "images"));
            Directory.CreateDirectory(Path.Combine(folder, "files"));
            // Read and written through two streams: one stream would write back what it had read ahead.
            using (port = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            using (output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                StringBuilder line = new StringBuilder();
                int b;
                while ((b = port.ReadByte()) != -1)
                {
                    if (b == 0x0C)
                    {
                        int digits = ReadByte() - '0';
                        int count = int.Parse(Encoding.ASCII.GetString(ReadBytes(digits)));
                        PutFile(ReadBytes(count));
                    }
                    else if (b == '\r')
                    {
                        Answer(line.ToString().TrimStart('\n', '\0'));
                        line.Length = 0;
                    }
                    else
                    {
                        line.Append((char)b);
                    }
                }
            }
            return 0;
        }

        static int ReadByte()
        {
            int b = port.ReadByte();
            if (b == -1) throw new EndOfStreamException();
            return b;
        }

        static byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = port.Read(data, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
            }
            return data;
        }

        static void Send(string text, byte[] data = null)
        {
            // One write: the plug-in looks for the data as soon as it has read the ACK line.
            byte[] bytes = Encoding.ASCII.GetBytes(text).Concat(data ?? new byte[0]).ToArray();
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }

        static string ImagesFolder { get { return Path.Combine(folder, "images"); } }

        static string ManifestFile { get { return Path.Combine(folder, "manifest.json"); } }

        static void Answer(string command)
        {
            Console.Error.WriteLine(command);
            string name = command.Split(' ')[0];
            string argument = command.Length > name.Length ? command.Substring(name.Length + 1) : string.Empty;
            switch (name)
            {
                case "ID":
                    Send("0\r" + File.ReadAllLines(Path.Combine(folder, "id.txt"))[0] + "\r");
                    break;
                case "QM":
                    Send("0\r" + (File.Exists(ManifestFile) ? File.ReadAllText(ManifestFile).Replace("\r", "").Replace("\n", "") + "\r" : "") + "\r");
                    break;
                case "QIMAGELIST":
                    StringBuilder list = new StringBuilder("0\r");
                    string[] images = Directory.GetFiles(ImagesFolder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
                    for (int i = 0; i < images.Length; i += 10)
                        list.Append(string.Join(",", images.Skip(i).Take(10)) + "\r");
                    Send(list + "\r");
                    break;
                case "GETIMAGE":
                    string image = Path.Combine(ImagesFolder, Path.GetFileName(argument.Trim('"')));
                    if (File.Exists(image)) Send("0\r", File.ReadAllBytes(image));
                    else Send("7\r");
                    break;
                case "DELETE_ALL_IMAGES":
                    foreach (string file in Directory.GetFiles(ImagesFolder)) File.Delete(file);
                    Send("0\r");
                    break;
                case "QMANIFEST":
                    Match m = Regex.Match(argument, "^'(.*)',([01])$");
                    Manifest offered;
                    try { offered = Read(m.Groups[1].Value); }
                    catch (Exception) { Send("1\r"); break; }
                    Manifest installed = File.Exists(ManifestFile) ? Read(File.ReadAllText(ManifestFile)) : new Manifest();
                    Manifest needed = new Manifest();
                    needed.Modules.AddRange(offered.Modules.Where(o => !installed.Modules.Any(i => i.Id == o.Id && i.Version == o.Version)));
                    if (m.Groups[2].Value == "1") pendingManifest = m.Groups[1].Value;
                    Send("0\r" + Write(needed) + "\r");
                    break;
                case "REBOOT":
                    Send("0\r\r");
                    break;
                case "STARTUPDATE":
                    if (pendingManifest != null) File.WriteAllText(ManifestFile, pendingManifest);
                    pendingManifest = null;
                    Send("0\r\r");
                    break;
                default:
                    Send("2\r");
                    break;
            }
        }

        // The framed PUTFILE: the command text, the data and the closing CR.
        static void PutFile(byte[] block)
        {
            Console.Error.WriteLine("(framed, " + block.Length + " bytes)");
            int hash = Array.IndexOf(block, (byte)'#');
            Match m = Regex.Match(Encoding.ASCII.GetString(block, 0, Math.Max(hash, 0)), "^PUTFILE '([^']+)',([TA]),$");
            if (hash < 0 || !m.Success || hash + 2 > block.Length)
            {
                Send("1\r");
                return;
            }
            int digits = block[hash + 1] - '0';
            int size = int.Parse(Encoding.ASCII.GetString(block, hash + 2, digits));
            int start = hash + 2 + digits;
            if (start + size + 1 != block.Length || block[block.Length - 1] != '\r')
            {
                Send("21\r");
                return;
            }
            string target = Path.Combine(folder, "files", m.Groups[1].Value.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (FileStream file = new FileStream(target, m.Groups[2].Value == "T" ? FileMode.Create : FileMode.Append))
            {
                file.Write(block, start, size);
            }
            Send("0\r");
        }

        static Manifest Read(string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (Manifest)new DataContractJsonSerializer(typeof(Manifest)).ReadObject(stream);
            }
        }

        static string Write(Manifest manifest)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(Manifest)).WriteObject(stream, manifest);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
