// The stand-in for the game's HTTP server: the listener, the request decoding and the answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// Serves the paths under PROJECT_URL (SERVER_URL + "/" + project name) one request at a time.
    /// The first path segment is the project name and is ignored.
    /// </summary>
    public partial class Server
    {
        // The key and IV of HttpRequest, used as UTF-8 bytes (32 each).
        const string Key = "YOUR_AES_KEY_HERE_32_BYTES_LONG!";
        const string Iv = "YOUR_AES_IV_HERE_32_BYTES_LONG!!";

        public const int FAIL = 0;
        public const int SUCCESS = 1;
        public const int NOT_EXISTS = 2;
        public const int ALREADY_EXISTS = 3;
        public const int INVALID_USER = 4;

        readonly string dataFile;
        readonly string dataDir;
        readonly object gate = new object();
        JObject data;
        HttpListener listener;
        Thread thread;

        public Server(string dataFile)
        {
            this.dataFile = Path.GetFullPath(dataFile);
            dataDir = Path.GetDirectoryName(this.dataFile);
            Load();
        }

        /// <summary>
        /// Binds http://127.0.0.1:PORT/ (a free port when 0) and returns the base URL without a
        /// trailing slash.
        /// </summary>
        public string Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
            thread.Start(listener);
            return "http://127.0.0.1:" + port;
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Close();
                thread.Join(2000);
                listener = null;
            }
        }

        void Loop(object own)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = ((HttpListener)own).GetContext();
                }
                catch (Exception)
                {
                    return;  // Stopped.
                }
                try
                {
                    lock (gate)
                    {
                        Handle(context);
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        Reply(context, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(e.Message));
                    }
                    catch (Exception)
                    {
                        // The client is gone.
                    }
                }
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string raw = request.RawUrl;
            int mark = raw.IndexOf('?');
            string path = Uri.UnescapeDataString(mark < 0 ? raw : raw.Substring(0, mark)).Trim('/');
            string query = mark < 0 ? "" : raw.Substring(mark + 1);

            // Drops the project name, the first segment.
            int slash = path.IndexOf('/');
            path = slash < 0 ? "" : path.Substring(slash + 1);

            // Uploaded pictures are served back from the data folder.
            if (request.HttpMethod == "GET" && path.StartsWith("upload/"))
            {
                string file = Path.GetFullPath(Path.Combine(dataDir, path));
                if (file.StartsWith(Path.Combine(dataDir, "upload") + Path.DirectorySeparatorChar) && File.Exists(file))
                {
                    Reply(context, 200, "image/png", File.ReadAllBytes(file));
                }
                else
                {
                    NotFound(context);
                }
                return;
            }

            Dictionary<string, string> form = ParsePairs(query, true);
            byte[] upload = null;
            if (request.HttpMethod == "POST")
            {
                MemoryStream stream = new MemoryStream();
                request.InputStream.CopyTo(stream);
                byte[] body = stream.ToArray();
                string type = request.ContentType ?? "";
                if (type.StartsWith("multipart/form-data"))
                {
                    upload = ParseMultipart(body, type, form);
                }
                else
                {
                    foreach (KeyValuePair<string, string> pair in ParsePairs(Encoding.UTF8.GetString(body), true))
                    {
                        form[pair.Key] = pair.Value;
                    }
                }
            }

            Dictionary<string, string> p = form;
            string q;
            if (form.TryGetValue("q", out q) && q != "")
            {
                // The value may arrive escaped twice (EscapeURL, then the form encoding); Base64
                // has no '%', and a '+' read as a space is put back. A bad value answers 500.
                for (string before = null; q != before; )
                {
                    before = q;
                    q = Uri.UnescapeDataString(q);
                }
                p = ParsePairs(Decrypt(q.Replace(' ', '+')), false);
            }

            // One line a request, so a tester sees what arrived (the decrypted parameters).
            Console.WriteLine("[server] " + request.HttpMethod + " /" + path + " " + string.Join("&", p.Select(pair => pair.Key + "=" + pair.Value))
                + (upload != null ? " uploadFile=" + upload.Length + " bytes" : ""));
            JToken result;
            int code = Route(path, p, upload, out result);
            if (code < 0)
            {
                NotFound(context);
            }
            else
            {
                Answer(context, code, result);
            }
        }

        static void Answer(HttpListenerContext context, int code, JToken result)
        {
            JObject answer = new JObject();
            answer["result_code"] = code;
            answer["result_data"] = result ?? "";
            byte[] bytes = new UTF8Encoding(false).GetBytes(answer.ToString(Formatting.None));
            Reply(context, 200, "application/json; charset=utf-8", bytes);
        }

        static void NotFound(HttpListenerContext context)
        {
            Reply(context, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not Found"));
        }

        static void Reply(HttpListenerContext context, int status, string type, byte[] bytes)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>
        /// Splits "a=1&b=2"; empty pairs are skipped. The decrypted text is taken as it is, since
        /// the scripts do not escape their values.
        /// </summary>
        static Dictionary<string, string> ParsePairs(string text, bool unescape)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (string part in text.Split('&'))
            {
                if (part == "")
                {
                    continue;
                }
                int eq = part.IndexOf('=');
                string name = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? "" : part.Substring(eq + 1);
                pairs[unescape ? Uri.UnescapeDataString(name) : name] = unescape ? Uri.UnescapeDataString(value) : value;
            }
            return pairs;
        }

        /// <summary>
        /// Undoes MCrypt.EncryptAES256: Rijndael with 256-bit key and block, CBC, PKCS7, Base64.
        /// </summary>
        static string Decrypt(string base64)
        {
            RijndaelManaged rijndael = new RijndaelManaged { Padding = PaddingMode.PKCS7, Mode = CipherMode.CBC, KeySize = 256, BlockSize = 256 };
            ICryptoTransform decryptor = rijndael.CreateDecryptor(Encoding.UTF8.GetBytes(Key), Encoding.UTF8.GetBytes(Iv));
            byte[] cipher = Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
        }

        /// <summary>
        /// Reads the text fields into form and returns the bytes of the "uploadFile" part, if any.
        /// Latin-1 maps each byte to one char, so the body can be cut as text.
        /// </summary>
        static byte[] ParseMultipart(byte[] body, string type, Dictionary<string, string> form)
        {
            Match boundary = Regex.Match(type, "boundary=\"?([^\";]+)");
            Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
            byte[] upload = null;
            foreach (string part in latin1.GetString(body).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int headEnd = part.IndexOf("\r\n\r\n");
                Match name = Regex.Match(part, "\\bname=\"?([^\";\r\n]*)");
                if (!boundary.Success || headEnd < 0 || !name.Success || name.Index > headEnd)
                {
                    continue;
                }
                string content = part.Substring(headEnd + 4);
                byte[] bytes = latin1.GetBytes(content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content);
                if (name.Groups[1].Value == "uploadFile")
                {
                    upload = bytes;
                }
                else
                {
                    form[name.Groups[1].Value] = Encoding.UTF8.GetString(bytes);
                }
            }
            return upload;
        }
    }
}
