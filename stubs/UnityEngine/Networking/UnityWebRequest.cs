// Stand-in for the game engine (UnityEngine.Networking): requests for local files only, done at once.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Only local files: the url is a plain path or a file:// URI. SendWebRequest does the whole
    /// work synchronously and returns an operation that is already done (a coroutine yielding it
    /// resumes on the next frame). A missing file sets isNetworkError; a file that cannot be
    /// decoded leaves the content null.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public string url { get; }
        public DownloadHandler downloadHandler { get; }
        public bool isNetworkError { get; private set; }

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
            if (path == null || !File.Exists(path))
            {
                isNetworkError = true;
            }
            else
            {
                try
                {
                    downloadHandler?.Receive(path);
                }
                catch (Exception)
                {
                    // A file that cannot be decoded leaves the content null.
                }
            }
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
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
