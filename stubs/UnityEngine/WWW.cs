// Stand-in for Unity's WWW and WWWForm: real HTTP (GET, url-encoded or multipart POST) and file://
// reads, done at once, so isDone is true when the constructor returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            files.Add(Tuple.Create(fieldName, contents, fileName, mimeType));
        }
    }

    public class WWW : IDisposable
    {
        public bool isDone = true;
        public string error;
        public byte[] bytes = new byte[0];
        public string url;

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("file://"))
                {
                    bytes = File.ReadAllBytes(url.Substring(7));
                    return;
                }
                // Unity's WWW does not check Application.internetReachability; this stub fails at
                // once with a WebException when it reports NotReachable, which lets a run turn the
                // network off.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    throw new WebException("Cannot resolve destination host");
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 10000;
                if (form != null)
                {
                    request.Method = "POST";
                    byte[] body = Body(form, request);
                    using (Stream s = request.GetRequestStream())
                    {
                        s.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    bytes = ReadAll(response.GetResponseStream());
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    bytes = ReadAll(response.GetResponseStream());
                    error = (int)response.StatusCode + " " + response.StatusDescription;
                }
                else
                {
                    error = e.Message;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        static byte[] Body(WWWForm form, HttpWebRequest request)
        {
            if (form.files.Count == 0)
            {
                request.ContentType = "application/x-www-form-urlencoded";
                return Encoding.UTF8.GetBytes(string.Join("&", form.fields.Select(f => EscapeURL(f.Key) + "=" + EscapeURL(f.Value))));
            }
            string boundary = "----stand-in-" + Guid.NewGuid().ToString("N");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            MemoryStream ms = new MemoryStream();
            Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
            foreach (KeyValuePair<string, string> f in form.fields)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
            }
            foreach (Tuple<string, byte[], string, string> f in form.files)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: " + f.Item4 + "\r\n\r\n");
                ms.Write(f.Item2, 0, f.Item2.Length);
                write("\r\n");
            }
            write("--" + boundary + "--\r\n");
            return ms.ToArray();
        }

        static byte[] ReadAll(Stream s)
        {
            MemoryStream ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D tex = new Texture2D(8, 8);
                tex.LoadImage(bytes);
                return tex;
            }
        }

        /// <summary>A clip named after the file, as long as a WAV file's data lasts (1 s for anything else).</summary>
        public AudioClip GetAudioClip(bool threeD)
        {
            AudioClip clip = new AudioClip { name = url.Replace("file://", "") };
            if (bytes.Length > 44 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF" && BitConverter.ToInt32(bytes, 28) > 0)
            {
                clip.length = (bytes.Length - 44) / (float)BitConverter.ToInt32(bytes, 28);
            }
            return clip;
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }

        public void Dispose()
        {
        }
    }
}
