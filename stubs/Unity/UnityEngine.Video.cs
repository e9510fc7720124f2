// Stand-in for UnityEngine.Video (the VideoPlayer module). Nothing is decoded or shown: a player
// keeps its source, prepares on the next frame, and while it plays its time runs on with the
// frames; when the time passes the length, loopPointReached is raised and the player stops. A
// url's length is read from the file's header, as a player reads it (0 when there is none).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityStandIn;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        [SerializeField] double m_Length;
        /// <summary>Seconds; 0 for a placeholder. Settable so that the host can make a clip of some length.</summary>
        public double length { get => m_Length; set => m_Length = value; }
    }

    public enum VideoSource { VideoClip, Url }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        static readonly List<VideoPlayer> _busy = new List<VideoPlayer>();

        static VideoPlayer()
        {
            Engine.OnFrame += Tick;
            Engine.ResetHooks += () => _busy.Clear();
        }

        [SerializeField] VideoSource m_Source;
        [SerializeField] VideoClip m_Clip;
        [SerializeField] string m_Url;
        [SerializeField] Camera m_TargetCamera;
        bool _preparing, _prepared, _playing;
        int _prepareFrame;
        double _time, _urlLength;
        string _lengthUrl;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public VideoSource source { get => m_Source; set { if (m_Source != value) { m_Source = value; Stop(); } } }
        public VideoClip clip { get => m_Clip; set { if (!ReferenceEquals(m_Clip, value)) { m_Clip = value; if (m_Source == VideoSource.VideoClip) Stop(); } } }
        public string url { get => m_Url; set { if (m_Url != value) { m_Url = value; if (m_Source == VideoSource.Url) Stop(); } } }
        public Camera targetCamera { get => m_TargetCamera; set => m_TargetCamera = value; }

        public bool isPlaying => _playing;
        public bool isPrepared => _prepared;
        public double time { get => _time; set => _time = Math.Max(0, value); }
        /// <summary>
        /// frameRate is fixed at 30 once the player is prepared and 0 before that, so frameCount is
        /// the length times 30. Unity gives the frame rate of the clip or url itself.
        /// </summary>
        public float frameRate => _prepared ? 30f : 0f;
        public ulong frameCount => (ulong)Math.Round(length * frameRate);

        public double length
        {
            get
            {
                if (m_Source == VideoSource.VideoClip) return m_Clip ? m_Clip.length : 0;
                if (m_Url != _lengthUrl) { _lengthUrl = m_Url; _urlLength = ReadLength(m_Url); }
                return _urlLength;
            }
        }

        /// <summary>The length in an MP4 file's header: duration / timescale of the mvhd box in the
        /// moov box. 0 when there is no such file or box.</summary>
        static double ReadLength(string url)
        {
            var path = url != null && url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            if (!File.Exists(path)) return 0;
            using var file = new BinaryReader(File.OpenRead(path));
            ulong Read(int bytes) { ulong value = 0; while (bytes-- > 0) value = value << 8 | file.ReadByte(); return value; }
            long end = file.BaseStream.Length;
            var inMoov = false;
            try
            {
                while (end - file.BaseStream.Position >= 8)
                {
                    var start = file.BaseStream.Position;
                    var size = (long)Read(4);
                    var type = new string(file.ReadBytes(4).Select(b => (char)b).ToArray());
                    if (size == 1) size = (long)Read(8);
                    else if (size == 0) size = end - start;
                    if (size < 8 || start + size > end) return 0;
                    if (type == "moov" && !inMoov) { inMoov = true; end = start + size; continue; }
                    if (type == "mvhd" && inMoov)
                    {
                        var version = file.ReadByte();
                        Read(version == 1 ? 3 + 16 : 3 + 8);
                        var timescale = Read(4);
                        var duration = Read(version == 1 ? 8 : 4);
                        return timescale == 0 ? 0 : (double)duration / timescale;
                    }
                    file.BaseStream.Position = start + size;
                }
            }
            catch (EndOfStreamException) { }
            return 0;
        }

        bool HasContent => m_Source == VideoSource.VideoClip ? (bool)m_Clip : !string.IsNullOrEmpty(m_Url);

        public void Prepare()
        {
            if (_prepared || _preparing) return;
            if (!HasContent) { Debug.LogWarning("VideoPlayer: no clip or url to prepare."); return; }
            _preparing = true;
            _prepareFrame = Time.frameCount;
            if (!_busy.Contains(this)) _busy.Add(this);
        }

        public void Play()
        {
            if (!HasContent) { Debug.LogWarning("VideoPlayer: no clip or url to play."); return; }
            _playing = true;
            if (!_prepared) Prepare();
            if (!_busy.Contains(this)) _busy.Add(this);
        }

        public void Pause() => _playing = false;

        public void Stop()
        {
            _playing = _prepared = _preparing = false;
            _time = 0;
            _busy.Remove(this);
        }

        static void Tick()
        {
            foreach (var player in _busy.ToList())
            {
                if (!player) { _busy.Remove(player); continue; }
                if (!player.isActiveAndEnabled) continue;
                if (player._preparing)
                {
                    if (player._prepareFrame >= Time.frameCount) continue;
                    player._preparing = false;
                    player._prepared = true;
                    player.Raise(player.prepareCompleted);
                }
                else if (player._playing && player._prepared)
                {
                    player._time += Time.deltaTime;
                    if (player._time < player.length) continue;
                    player.Stop();
                    player.Raise(player.loopPointReached);
                }
            }
        }

        void Raise(EventHandler handlers)
        {
            if (handlers == null) return;
            foreach (EventHandler handler in handlers.GetInvocationList())
            {
                try { handler(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
