// Stand-in for Unity's AudioSource and AudioClip: silent playback that records what plays and for how long.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float _length;
        public float length { get { return _length; } }

        /// <summary>A silent placeholder clip of the given length in seconds, for scene builders.</summary>
        public static AudioClip Create(string name, float length) { return new AudioClip { name = name, _length = length }; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>What started playing, in order: "play CLIP on OBJECT".</summary>
        public static readonly List<string> played = new List<string>();

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;

        bool _playing, _started;
        float _startTime, _oneShotEnd = float.MinValue;

        float Length { get { return clip != null ? clip.length : 0f; } }

        public bool isPlaying
        {
            get
            {
                bool main = _playing && (loop || Time.time < _startTime + Length);
                return main || Time.time < _oneShotEnd;
            }
        }

        public void Play() { PlayDelayed(0f); }
        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            _playing = true;
            _started = false;
            _startTime = Time.time + Mathf.Max(0f, delay);
            CheckStart();
        }

        public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }
        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot == null) return;
            _oneShotEnd = Mathf.Max(_oneShotEnd, Time.time + oneShot.length);
            played.Add("play " + oneShot.name + " on " + gameObject.name);
        }

        public void Stop()
        {
            _playing = false;
            _oneShotEnd = float.MinValue;
        }

        void CheckStart()
        {
            if (!_playing || _started || Time.time + 1e-5f < _startTime) return;
            _started = true;
            played.Add("play " + clip.name + " on " + gameObject.name);
        }

        // Sources that were enabled on an active object at the last render step.
        static readonly HashSet<AudioSource> live = new HashSet<AudioSource>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Runtime.RenderStep += Step;
            Runtime.OnReset += () => { played.Clear(); live.Clear(); };
        }

        // Plays playOnAwake sources as they come alive, stops those that went away, starts delayed plays.
        static void Step()
        {
            var now = new HashSet<AudioSource>(Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().Where(s => s.enabled));
            foreach (AudioSource s in live.Where(s => !now.Contains(s)).ToList()) s.Stop();
            foreach (AudioSource s in now.OrderBy(s => s.id))
            {
                if (!live.Contains(s) && s.playOnAwake && !s.isPlaying) s.Play();
                s.CheckStart();
            }
            live.Clear();
            live.UnionWith(now);
        }
    }
}
