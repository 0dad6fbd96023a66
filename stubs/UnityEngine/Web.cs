// Stand-in for the Unity engine: WWW over HTTP (and file:// URLs), and PlayerPrefs kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly Task<byte[]> download;

        private string failure;

        public WWW(string url) : this(url, null)
        {
        }

        /// <summary>With post data the request is a POST of a form body, else a GET.</summary>
        public WWW(string url, byte[] postData)
        {
            this.url = url;
            download = Fetch(Player.ResolveUrl(url), postData);
        }

        public string url { get; }

        public bool isDone { get { return download.IsCompleted; } }

        /// <summary>Null on success; the status line or the failure text otherwise.</summary>
        public string error
        {
            get { return isDone ? failure : null; }
        }

        public byte[] bytes
        {
            get { return isDone && failure == null ? download.Result : new byte[0]; }
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(bytes); }
        }

        private async Task<byte[]> Fetch(string address, byte[] postData)
        {
            try
            {
                if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    return await File.ReadAllBytesAsync(new Uri(address).LocalPath).ConfigureAwait(false);
                }
                HttpResponseMessage response;
                if (postData == null)
                {
                    response = await client.GetAsync(address).ConfigureAwait(false);
                }
                else
                {
                    ByteArrayContent content = new ByteArrayContent(postData);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    response = await client.PostAsync(address, content).ConfigureAwait(false);
                }
                byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                return body;
            }
            catch (Exception exception)
            {
                failure = exception.Message;
                return new byte[0];
            }
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s);
        }

        public static string UnEscapeURL(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }

    /// <summary>Small saved values, kept as key=value lines in PlayerPrefs.txt under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        internal static void Reload()
        {
            values = null;
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? File.ReadAllLines(FilePath).Where(l => l.Contains('=')).ToDictionary(l => Uri.UnescapeDataString(l.Substring(0, l.IndexOf('='))), l => Uri.UnescapeDataString(l.Substring(l.IndexOf('=') + 1)))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Each SetString writes the whole file at once, unlike Unity, which writes PlayerPrefs
            // to disk only on Save or when the application quits.
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        }
    }
}
