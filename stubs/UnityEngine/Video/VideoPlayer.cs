// Stand-in for UnityEngine.Video (Unity engine): a video player that shows no frames; a playing clip ends after its length and raises loopPointReached.
using System;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public uint width { get; set; } = 16;
        public uint height { get; set; } = 16;
        public double length { get; set; }
        public ulong frameCount { get; set; }
        public double frameRate { get; set; } = 30;
        public string originalPath { get; set; } = "";
    }

    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event ErrorEventHandler errorReceived;

        private double m_StartTime;
        private bool m_Ticking;

        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }
        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool waitForFirstFrame { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        /// <summary>
        /// Reads true as soon as a clip or URL is set, whereas Unity reports true only after
        /// preparation finishes.
        /// </summary>
        public bool isPrepared => clip != null || !string.IsNullOrEmpty(url);
        public double time => isPlaying ? Time.timeAsDouble - m_StartTime : 0;
        public double length => clip != null ? clip.length : 0;

        public void Prepare()
        {
            // Raises prepareCompleted at once, unlike Unity, which prepares asynchronously.
            if (isPrepared) prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (!isPrepared) return;
            isPlaying = true;
            isPaused = false;
            // Resetting the start time means Play after Pause restarts from zero, whereas Unity
            // resumes.
            m_StartTime = Time.timeAsDouble;
            // Only blackens the target texture; no video frames are ever drawn, unlike Unity.
            targetTexture?.Fill(Color.black);
            started?.Invoke(this);
            if (!m_Ticking)
            {
                m_Ticking = true;
                PlayerLoop.EngineUpdate += Tick;
            }
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
            StopTicking();
        }

        private void StopTicking()
        {
            if (!m_Ticking) return;
            m_Ticking = false;
            PlayerLoop.EngineUpdate -= Tick;
        }

        private void Tick()
        {
            if (m_Destroyed) { StopTicking(); return; }
            if (!isPlaying || Time.timeAsDouble - m_StartTime < length) return;
            if (isLooping) m_StartTime = Time.timeAsDouble;
            else
            {
                isPlaying = false;
                StopTicking();
            }
            loopPointReached?.Invoke(this);
        }
    }
}
