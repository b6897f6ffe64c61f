// Stand-in of the Unity engine (UnityEngine): AudioClip holding real interleaved float samples,
// AudioType, and the decoder of WAV (NAudio), MP3 (NLayer) and OGG (NVorbis) bytes into clips.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;

namespace UnityEngine
{
    /// <summary>
    /// Only a few of Unity's AudioType members exist here, with the same numbers as Unity's.
    /// </summary>
    public enum AudioType { UNKNOWN = 0, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public partial class AudioClip
    {
        // Interleaved samples: samples * channels values.
        internal float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// The stream argument is ignored: every clip here keeps all of its samples in one array,
        /// whereas Unity can create a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0.");
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0.");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0.");
            return FromSamples(name, new float[lengthSamples * channels], channels, frequency);
        }

        internal static AudioClip FromSamples(string name, float[] interleaved, int channels, int frequency)
        {
            return new AudioClip { name = name, data = interleaved, samples = interleaved.Length / channels, channels = channels, frequency = frequency };
        }

        // Both wrap around the end of the clip, as Unity documents for GetData.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (this.data.Length == 0) return false;
            int start = Mod(offsetSamples * channels, this.data.Length);
            for (int i = 0; i < data.Length; i++) data[i] = this.data[(start + i) % this.data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (this.data.Length == 0) return false;
            int start = Mod(offsetSamples * channels, this.data.Length);
            for (int i = 0; i < data.Length; i++) this.data[(start + i) % this.data.Length] = data[i];
            return true;
        }

        static int Mod(int a, int n) => ((a % n) + n) % n;

        // One channel's sample at a frame index (0 outside the clip).
        internal float Sample(long frame, int channel)
        {
            if (frame < 0 || frame >= samples || channel < 0 || channel >= channels) return 0f;
            return data[frame * channels + channel];
        }
    }

    // Stand-in helper: decodes WAV, MP3 or OGG bytes into a clip; null when the data cannot be decoded.
    public static class AudioClipDecoder
    {
        public static AudioClip Decode(byte[] data, string name, AudioType type = AudioType.UNKNOWN)
        {
            if (data == null || data.Length < 4) return null;
            if (type == AudioType.UNKNOWN) type = Sniff(data);
            try
            {
                switch (type)
                {
                    case AudioType.WAV: return DecodeWav(data, name);
                    case AudioType.MPEG: return DecodeMp3(data, name);
                    case AudioType.OGGVORBIS: return DecodeOgg(data, name);
                    default: return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        static AudioType Sniff(byte[] d)
        {
            if (d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F') return AudioType.WAV;
            if (d[0] == 'O' && d[1] == 'g' && d[2] == 'g' && d[3] == 'S') return AudioType.OGGVORBIS;
            if (d[0] == 'I' && d[1] == 'D' && d[2] == '3') return AudioType.MPEG;
            if (d[0] == 0xFF && (d[1] & 0xE0) == 0xE0) return AudioType.MPEG;
            return AudioType.UNKNOWN;
        }

        static AudioClip DecodeWav(byte[] data, string name)
        {
            using (var reader = new WaveFileReader(new MemoryStream(data)))
            {
                var format = reader.WaveFormat;
                WaveStream source = reader;
                // WAVE_FORMAT_EXTENSIBLE: the sub-format's tag (PCM or float) sits at byte 6 of the extra data.
                if (format.Encoding == WaveFormatEncoding.Extensible && format is WaveFormatExtraData extra && extra.ExtraData.Length >= 8)
                {
                    int tag = BitConverter.ToUInt16(extra.ExtraData, 6);
                    var plain = tag == (int)WaveFormatEncoding.IeeeFloat ? WaveFormat.CreateIeeeFloatWaveFormat(format.SampleRate, format.Channels)
                        : tag == (int)WaveFormatEncoding.Pcm ? new WaveFormat(format.SampleRate, format.BitsPerSample, format.Channels) : null;
                    if (plain == null || plain.BitsPerSample != format.BitsPerSample) return null;
                    source = new RawSourceWaveStream(reader, plain);
                }
                var provider = source.ToSampleProvider();
                return Build(name, provider.Read, format.Channels, format.SampleRate);
            }
        }

        static AudioClip DecodeMp3(byte[] data, string name)
        {
            using (var mp3 = new NLayer.MpegFile(new MemoryStream(data)))
                return Build(name, mp3.ReadSamples, mp3.Channels, mp3.SampleRate);
        }

        static AudioClip DecodeOgg(byte[] data, string name)
        {
            using (var vorbis = new NVorbis.VorbisReader(new MemoryStream(data), true))
                return Build(name, vorbis.ReadSamples, vorbis.Channels, vorbis.SampleRate);
        }

        static AudioClip Build(string name, Func<float[], int, int, int> read, int channels, int rate)
        {
            if (channels <= 0 || rate <= 0) return null;
            var all = new List<float>();
            var buffer = new float[4096 * channels];
            int n;
            while ((n = read(buffer, 0, buffer.Length)) > 0)
                for (int i = 0; i < n; i++) all.Add(buffer[i]);
            return FromList(name, all, channels, rate);
        }

        static AudioClip FromList(string name, List<float> all, int channels, int rate)
        {
            if (channels <= 0 || rate <= 0) return null;
            int frames = all.Count / channels;
            if (frames == 0) return null;
            if (all.Count != frames * channels) all.RemoveRange(frames * channels, all.Count - frames * channels);
            return AudioClip.FromSamples(name, all.ToArray(), channels, rate);
        }
    }
}
