// Stand-in for Unity's UnityEngine.Networking, the engine's web requests: a plain replacement with only the
// members this project calls. It reads the local file behind a file:// uri and checks its first bytes; no decoding.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler { }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public bool compressed, streamAudio;
        public AudioClip audioClip { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError }

        internal string uri;
        internal AudioType type;
        public DownloadHandler downloadHandler { get; internal set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        /// <summary>Reads the file: unreadable is a failed result; not audio of the asked type succeeds with no clip, as Unity does when it can't decode.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // The request finishes before returning, unlike Unity, where it completes over later
            // frames.
            var head = new byte[12];
            try
            {
                using (var f = File.OpenRead(new Uri(uri).LocalPath)) f.ReadAtLeast(head, head.Length, false);
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
                return new UnityWebRequestAsyncOperation();
            }
            var text = Encoding.ASCII.GetString(head);
            bool audio = type == AudioType.OGGVORBIS ? text.StartsWith("OggS")
                : type == AudioType.WAV ? text.StartsWith("RIFF") && text.Substring(8) == "WAVE"
                : text.StartsWith("ID3") || (head[0] == 0xFF && (head[1] & 0xE0) == 0xE0);
            ((DownloadHandlerAudioClip)downloadHandler).audioClip = audio ? new AudioClip() : null;
            result = Result.Success;
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest { uri = uri, type = audioType, downloadHandler = new DownloadHandlerAudioClip() };
        }
    }
}
