// Stand-in of the Unity engine (UnityEngine.Networking): web requests that read local files only
// (file:// URIs or plain paths) and finish at once; audio is decoded through AudioClipDecoder.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        bool sent;

        internal UnityWebRequest(string url) { this.url = url; }

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>
        /// The file is read, and result, error and isDone are all set before this returns, so the
        /// operation is already complete; Unity instead runs the request over later frames. Any URI
        /// that is not a local file fails here with ConnectionError, where Unity would fetch it
        /// over the network.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its SendWebRequest method can be called only once");
            sent = true;
            var op = new UnityWebRequestAsyncOperation { isDone = false };
            string path = LocalPath(url);
            if (path == null || !File.Exists(path))
                Finish(Result.ConnectionError, "Cannot connect to destination host");
            else
            {
                string failure = null;
                try { failure = downloadHandler?.Receive(File.ReadAllBytes(path)); }
                catch (IOException e) { Finish(Result.ConnectionError, "Cannot connect to destination host: " + e.Message); }
                catch (UnauthorizedAccessException e) { Finish(Result.ConnectionError, "Cannot connect to destination host: " + e.Message); }
                if (!isDone)
                {
                    if (failure != null) Finish(Result.DataProcessingError, failure);
                    else Finish(Result.Success, null);
                }
            }
            op.Complete();
            return op;
        }

        void Finish(Result r, string message)
        {
            result = r;
            error = message;
            isDone = true;
        }

        // The local file a URI names: file:///abs, file://abs (also file:///C:/x, file://C:/x) with
        // percent-escapes, or a plain path; null for any other scheme.
        static string LocalPath(string uri)
        {
            if (string.IsNullOrEmpty(uri)) return null;
            if (uri.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string rest = uri.Substring(5);
                if (rest.StartsWith("//")) rest = rest.Substring(2);
                string unescaped = Uri.UnescapeDataString(rest);
                if (unescaped.Length >= 3 && unescaped[0] == '/' && char.IsLetter(unescaped[1]) && unescaped[2] == ':')
                    unescaped = unescaped.Substring(1);
                return File.Exists(unescaped) || !File.Exists(rest) ? unescaped : rest;
            }
            int scheme = uri.IndexOf("://", StringComparison.Ordinal);
            if (scheme > 1) return null;
            return uri;
        }

        /// <summary>
        /// This releases nothing, unlike Unity, where Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        // Takes the downloaded bytes; returns an error text when they cannot be processed.
        internal virtual string Receive(byte[] bytes)
        {
            data = bytes;
            return null;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType type;

        public DownloadHandlerAudioClip(string url, AudioType audioType) { type = audioType; }

        public AudioClip audioClip { get; private set; }

        internal override string Receive(byte[] bytes)
        {
            base.Receive(bytes);
            audioClip = AudioClipDecoder.Decode(bytes, "", type);
            if (audioClip != null) return null;
            const string message = "Cannot decode the audio data: unsupported file or audio format";
            Debug.LogError(message);
            return message;
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (www == null) throw new ArgumentNullException(nameof(www));
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (!(www.downloadHandler is DownloadHandlerAudioClip handler)) throw new InvalidOperationException("Cannot get content from an unsupported DownloadHandler object");
            return handler.audioClip;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }
}
