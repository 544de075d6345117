// Stand-in for the game engine (UnityEngine.Networking): requests for local files only, done at once.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Only local files: the url is a plain path or a file:// URI. SendWebRequest does the whole
    /// work synchronously and returns an operation that is already done (a coroutine yielding it
    /// resumes on the next frame). A missing file sets isNetworkError; a file that cannot be
    /// decoded sets error only.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        /// <summary>
        /// The local path of a plain path or a file:// URI (backslashes read as separators where
        /// the system uses '/'); null for other schemes.
        /// </summary>
        internal static string LocalPath(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                url = new Uri(url).LocalPath;
            }
            else if (url.IndexOf("://", StringComparison.Ordinal) > 0)
            {
                return null;
            }
            return Path.DirectorySeparatorChar == '/' ? url.Replace('\\', '/') : url;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = url == null ? null : LocalPath(url);
            if (path == null)
            {
                isNetworkError = true;
                error = "Only local files can be requested here: " + url;
            }
            else if (!File.Exists(path))
            {
                isNetworkError = true;
                responseCode = 404;
                error = "Cannot connect to destination host (no file " + path + ")";
            }
            else
            {
                responseCode = 200;
                try
                {
                    downloadHandler?.Receive(path);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation(this);
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            isDone = true;
        }
    }

    public abstract class DownloadHandler
    {
        /// <summary>Reads the content from a local file.</summary>
        internal abstract void Receive(string path);
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType type;

        public AudioClip audioClip { get; private set; }

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            type = audioType;
        }

        internal override void Receive(string path)
        {
            audioClip = AudioFile.Read(path, type);
        }

        /// <summary>The clip of a finished request, or null.</summary>
        public static AudioClip GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
        }
    }
}
