// Stand-in for Unity's audio: a clip is a name and a length read from its placeholder WAV header; a source
// "plays" it by printing its name (the stand-in's speaker) and counting its time.
using System.IO;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int frequency { get; private set; } = 8000;
        public int samples => (int)(length * frequency);
        public int channels => 1;

        public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };

        /// <summary>Reads byte rate and data size from a PCM WAV header to give the clip's length.</summary>
        internal static AudioClip FromWav(string file)
        {
            var b = File.ReadAllBytes(file);
            int rate = System.BitConverter.ToInt32(b, 24), byteRate = System.BitConverter.ToInt32(b, 28);
            int pos = 12, dataSize = 0;
            while (pos + 8 <= b.Length)
            {
                var id = System.Text.Encoding.ASCII.GetString(b, pos, 4); var size = System.BitConverter.ToInt32(b, pos + 4);
                if (id == "data") { dataSize = size; break; }
                pos += 8 + size;
            }
            return new AudioClip { name = Path.GetFileNameWithoutExtension(file), frequency = rate, length = byteRate == 0 ? 0 : (float)dataSize / byteRate };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake;
        float _startedAt = float.NegativeInfinity;
        float _pausedTime = -1;

        bool _scheduled;
        public bool isPlaying => _scheduled || clip != null && _pausedTime < 0 && (loop ? _startedAt > float.NegativeInfinity : Time.unscaledTime < _startedAt + clip.length);
        public float time
        {
            // Time here follows unscaled time and ignores pitch, whereas in Unity a higher or
            // lower pitch makes a clip play faster or slower.
            get => clip == null || _startedAt == float.NegativeInfinity ? 0 : (loop ? (Time.unscaledTime - _startedAt) % System.Math.Max(clip.length, 0.001f) : Mathf.Min(Time.unscaledTime - _startedAt, clip.length));
            set => _startedAt = Time.unscaledTime - value;
        }

        public void Play()
        {
            if (clip == null) return;
            _startedAt = Time.unscaledTime; _pausedTime = -1; _scheduled = false;
            Engine.Print($"{gameObject.name}: {clip.name}" + (loop ? " (loop)" : "") + (volume < 1f ? $" (volume {volume:0.##})" : ""));
        }
        public void PlayDelayed(float delay)
        {
            if (delay <= 0) { Play(); return; }
            var c = clip;
            _startedAt = float.NegativeInfinity;
            _scheduled = true;
            Engine.Later(Time.time + delay, () => { if (this && _scheduled && clip == c) Play(); });
        }
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { if (c != null) Engine.Print($"sound: {c.name}"); }
        public void Stop() { _startedAt = float.NegativeInfinity; _pausedTime = -1; _scheduled = false; }
        public void Pause() { if (isPlaying) _pausedTime = time; }
        public void UnPause() { if (_pausedTime >= 0) { _startedAt = Time.unscaledTime - _pausedTime; _pausedTime = -1; } }

        /// <summary>The output samples: the placeholders are silent, so all zero.</summary>
        public void GetOutputData(float[] samples, int channel) { System.Array.Clear(samples, 0, samples.Length); }
    }

    public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }
}
