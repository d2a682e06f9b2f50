// Stand-in for UnityEngine's AudioClip and AudioSource: the engine is not served here and there is
// no speaker, so a source only keeps its clip, time and state.

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Component
    {
        private AudioClip _clip;
        private float _time;

        public bool loop;
        public float volume = 1f;
        public bool isPlaying { get; private set; }

        public AudioClip clip
        {
            get { return _clip; }
            set { _clip = value; time = _time; }
        }

        /// <summary>
        /// Seconds into the clip, kept within it.
        /// </summary>
        public float time
        {
            get { return _time; }
            set { _time = Mathf.Max(0f, Mathf.Min(value, clip == null ? 0f : clip.length)); }
        }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            _time = 0f;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
        }

        /// <summary>
        /// Called by the frame driver: at the clip's end a looping source starts over and any
        /// other stops.
        /// </summary>
        internal void Advance(float deltaTime)
        {
            if (!isPlaying || clip == null) return;
            float next = _time + deltaTime;
            if (next < clip.length) _time = next;
            else if (loop) _time = next % clip.length;
            else Stop();
        }
    }
}
