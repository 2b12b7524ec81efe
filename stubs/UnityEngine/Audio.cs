// Stand-in for UnityEngine's AudioClip and AudioSource: no sound, but playback state follows the clip's length in (unscaled) time.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        // Clips are blank placeholders of one second.
        AudioClip() { length = 1f; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        float startTime, pausedAt;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; }
        public bool mute { get; set; }
        public AudioSource() { volume = 1f; }

        public bool isPlaying
        {
            get { return playing && !paused && clip != null && (loop || Time.unscaledTime - startTime < clip.length); }
        }
        /// <summary>
        /// time has only a getter here, while Unity's AudioSource.time can also be set to seek
        /// within the clip.
        /// </summary>
        public float time { get { return clip == null || !playing ? 0f : Mathf.Max(0f, paused ? pausedAt - startTime : Time.unscaledTime - startTime) % clip.length; } }
        public void Play() { PlayDelayed(0f); }
        public void PlayDelayed(float delay) { playing = true; paused = false; startTime = Time.unscaledTime + delay; }
        public void Pause() { if (!paused) { paused = true; pausedAt = Time.unscaledTime; } }
        public void UnPause() { if (paused) { paused = false; startTime += Time.unscaledTime - pausedAt; } }
        public void Stop() { playing = false; paused = false; }
    }
}
