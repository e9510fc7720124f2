// Stand-in for UnityEngine.Video (the VideoPlayer module). Nothing is decoded or shown: a player
// keeps its source, prepares on the next frame, and while it plays its time runs on with the
// frames; when the time passes the length, loopPointReached is raised and the player stops (or
// starts over when looping). A url's length is 0 unless the host made it known in KnownLengths.
using System;
using System.Collections.Generic;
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

        /// <summary>Host side: the length in seconds of the file behind a url.</summary>
        public static readonly Dictionary<string, double> KnownLengths = new Dictionary<string, double>();
        static readonly List<VideoPlayer> _busy = new List<VideoPlayer>();

        static VideoPlayer()
        {
            Engine.OnFrame += Tick;
            Engine.ResetHooks += () => { _busy.Clear(); KnownLengths.Clear(); };
        }

        [SerializeField] VideoSource m_Source;
        [SerializeField] VideoClip m_Clip;
        [SerializeField] string m_Url;
        [SerializeField] bool m_Looping;
        [SerializeField] Camera m_TargetCamera;
        bool _preparing, _prepared, _playing;
        int _prepareFrame;
        double _time;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public VideoSource source { get => m_Source; set { if (m_Source != value) { m_Source = value; Stop(); } } }
        public VideoClip clip { get => m_Clip; set { if (!ReferenceEquals(m_Clip, value)) { m_Clip = value; if (m_Source == VideoSource.VideoClip) Stop(); } } }
        public string url { get => m_Url; set { if (m_Url != value) { m_Url = value; if (m_Source == VideoSource.Url) Stop(); } } }
        public bool isLooping { get => m_Looping; set => m_Looping = value; }
        public Camera targetCamera { get => m_TargetCamera; set => m_TargetCamera = value; }

        public bool isPlaying => _playing;
        public bool isPrepared => _prepared;
        public double time { get => _time; set => _time = Math.Max(0, value); }
        public float frameRate => _prepared ? 30f : 0f;
        public ulong frameCount => (ulong)Math.Round(length * frameRate);

        public double length
        {
            get
            {
                if (m_Source == VideoSource.VideoClip) return m_Clip ? m_Clip.length : 0;
                return m_Url != null && KnownLengths.TryGetValue(m_Url, out var seconds) ? seconds : 0;
            }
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
                    if (player.m_Looping) player._time = 0;
                    else player.Stop();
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
