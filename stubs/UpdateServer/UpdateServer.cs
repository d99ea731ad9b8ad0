// Stand-in for the product's update web server (WebUtils.WebUpdateURL, WebUtils.ErrorURL): serves the
// files of one folder (updates.xml and the installers it names) on 127.0.0.1 and records the form
// fields of every POST (error reports) in posts.txt in that folder.
// Usage: UpdateServer.exe <port> <folder>
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Stubs.UpdateServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <port> <folder>");
                return 2;
            }
            string folder = Path.GetFullPath(args[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/ serving " + folder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context, folder);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
        }

        static void Handle(HttpListenerContext context, string folder)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            int status = 200;
            byte[] body;
            if (context.Request.HttpMethod == "POST")
            {
                string form;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    form = reader.ReadToEnd();
                // One record per post: "POST <path>", one "name=value" line per field (line breaks in a
                // value written as \r and \n, a backslash as \\), then an empty line.
                StringBuilder record = new StringBuilder("POST " + path + "\n");
                foreach (string field in form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] pair = field.Split(new[] { '=' }, 2);
                    string value = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "";
                    record.Append(Uri.UnescapeDataString(pair[0].Replace('+', ' ')) + "=" +
                        value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n") + "\n");
                }
                File.AppendAllText(Path.Combine(folder, "posts.txt"), record.Append("\n").ToString());
                body = Encoding.ASCII.GetBytes("Message sent successfully");
            }
            else if (path == "/")
            {
                // The folder's file names, one a line: what the connectivity probe reads.
                StringBuilder list = new StringBuilder();
                foreach (string file in Directory.GetFiles(folder))
                    list.Append(Path.GetFileName(file) + "\n");
                body = Encoding.UTF8.GetBytes(list.ToString());
            }
            else
            {
                string file = Path.Combine(folder, Path.GetFileName(path));
                if (File.Exists(file))
                    body = File.ReadAllBytes(file);
                else
                {
                    status = 404;
                    body = Encoding.ASCII.GetBytes("Not found");
                }
            }
            Console.WriteLine(context.Request.HttpMethod + " " + path + " " + status);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
