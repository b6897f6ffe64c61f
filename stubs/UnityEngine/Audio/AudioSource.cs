// Stand-in of the Unity engine (UnityEngine): AudioSource, which plays by the game clock (Time.time)
// without sound output; its output and spectrum data are computed from the clips' samples.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public class AudioSource : Behaviour
    {
        // A playing clip: its position (seconds) was pos0 at game time t0.
        sealed class Voice
        {
            public AudioClip clip;
            public float scale;
            public bool oneShot;
            public double pos0, t0;
        }

        Voice main;
        readonly List<Voice> shots = new List<Voice>();
        bool paused;
        float seek;
        AudioClip clipValue;
        float volumeValue = 1f, pitchValue = 1f;

        public AudioClip clip
        {
            get => clipValue;
            set
            {
                if (ReferenceEquals(value, clipValue)) return;
                clipValue = value;
                main = null;
                seek = 0;
            }
        }
        public bool loop { get; set; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch
        {
            get => pitchValue;
            set
            {
                Rebase();
                pitchValue = Mathf.Clamp(value, -3f, 3f);
            }
        }

        public bool isPlaying
        {
            get
            {
                Prune();
                return !paused && (main != null || shots.Count > 0);
            }
        }

        // Seconds into the clip; setting it seeks (or sets where the next Play starts).
        public float time
        {
            get
            {
                Prune();
                return main != null ? (float)Position(main) : seek;
            }
            set
            {
                float len = clipValue != null ? clipValue.length : 0f;
                float t = Mathf.Clamp(value, 0f, len);
                if (main != null) { main.pos0 = t; main.t0 = Time.time; }
                else seek = t;
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (paused && main != null) { UnPause(); return; }
            if (clipValue == null) return;
            main = new Voice { clip = clipValue, scale = 1f, pos0 = seek, t0 = Time.time };
            seek = 0;
            if (paused) UnPause();
        }

        public void Stop()
        {
            main = null;
            shots.Clear();
            paused = false;
            seek = 0;
        }

        public void Pause()
        {
            if (paused) return;
            Rebase();
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            foreach (var v in Voices()) v.t0 = Time.time;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            shots.Add(new Voice { clip = clip, scale = volumeScale, oneShot = true, t0 = Time.time });
        }

        // The latest samples.Length output samples of one channel, ending at the play position.
        public void GetOutputData(float[] samples, int channel)
        {
            if (samples == null) throw new ArgumentNullException(nameof(samples));
            if (!ValidLength(samples.Length, "GetOutputData")) return;
            Mix(samples, channel);
        }

        // Magnitudes of the lower half of an FFT over the latest 2 * samples.Length output samples.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            if (samples == null) throw new ArgumentNullException(nameof(samples));
            if (!ValidLength(samples.Length, "GetSpectrumData")) return;
            int n = samples.Length, size = n * 2;
            var block = new float[size];
            Mix(block, channel);
            var re = new double[size];
            var im = new double[size];
            for (int i = 0; i < size; i++) re[i] = block[i] * Window(window, i, size);
            Fft(re, im);
            for (int k = 0; k < n; k++) samples[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / n);
        }

        void OnDisable() => Stop();

        static bool ValidLength(int n, string what)
        {
            if (n >= 64 && n <= 8192 && (n & (n - 1)) == 0) return true;
            Debug.LogError($"{what} failed. Length of the samples array must be a power of two between 64 and 8192 (got {n}).");
            return false;
        }

        IEnumerable<Voice> Voices()
        {
            if (main != null) yield return main;
            foreach (var v in shots) yield return v;
        }

        // Seconds into the voice's clip now (wrapped for a looping main clip).
        double Position(Voice v)
        {
            // The position is worked out from elapsed Time.time times pitch, whereas a Unity
            // source advances by its audio output clock.
            double pos = paused ? v.pos0 : v.pos0 + (Time.time - v.t0) * pitchValue;
            double len = v.clip.length;
            if (!v.oneShot && loop && len > 0) pos %= len;
            if (pos < 0 && !v.oneShot && loop) pos += len;
            return pos;
        }

        bool Ended(Voice v)
        {
            if (v.clip == null) return true;
            if (!v.oneShot && loop) return false;
            double pos = Position(v);
            return pos >= v.clip.length || (pos < 0 && pitchValue < 0);
        }

        void Prune()
        {
            if (main != null && Ended(main)) main = null;
            shots.RemoveAll(Ended);
        }

        // Freezes each voice's position at the current time (before a pitch change or a pause).
        void Rebase()
        {
            if (paused) return;
            foreach (var v in Voices()) { v.pos0 = Position(v); v.t0 = Time.time; }
        }

        void Mix(float[] dest, int channel)
        {
            Array.Clear(dest, 0, dest.Length);
            if (!isPlaying) return;
            foreach (var v in Voices())
            {
                var c = v.clip;
                long end = (long)(Position(v) * c.frequency);
                bool wrap = !v.oneShot && loop && c.samples > 0;
                float gain = volumeValue * v.scale;
                for (int i = 0; i < dest.Length; i++)
                {
                    long frame = end - dest.Length + i;
                    if (wrap) frame = ((frame % c.samples) + c.samples) % c.samples;
                    dest[i] += c.Sample(frame, channel) * gain;
                }
            }
        }

        static double Window(FFTWindow w, int i, int m)
        {
            double x = 2 * Math.PI * i / (m - 1);
            switch (w)
            {
                case FFTWindow.Triangle: return 1 - Math.Abs(2.0 * i / (m - 1) - 1);
                case FFTWindow.Hamming: return 0.54 - 0.46 * Math.Cos(x);
                case FFTWindow.Hanning: return 0.5 - 0.5 * Math.Cos(x);
                case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x);
                case FFTWindow.BlackmanHarris: return 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
                default: return 1;
            }
        }

        // In-place iterative radix-2 FFT (length a power of two).
        static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j) { (re[i], re[j]) = (re[j], re[i]); (im[i], im[j]) = (im[j], im[i]); }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = -2 * Math.PI / len;
                for (int i = 0; i < n; i += len)
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = Math.Cos(ang * k), wi = Math.Sin(ang * k);
                        int a = i + k, b = i + k + len / 2;
                        double xr = re[b] * wr - im[b] * wi, xi = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - xr; im[b] = im[a] - xi;
                        re[a] += xr; im[a] += xi;
                    }
            }
        }
    }
}
