// Stand-in of the Unity engine (UnityEngine): AudioClip holding real interleaved float samples,
// AudioType, and the decoder of WAV (NAudio), MP3 (NLayer) and OGG (NVorbis) bytes into clips.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public partial class AudioClip
    {
        // Interleaved samples: samples * channels values.
        internal float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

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

        // Frames are found by NAudio and decoded one by one by NLayer: NLayer 1.14's own reader
        // miscounts the frame length of MPEG-2/2.5 Layer III (22.05/24 kHz) files.
        static AudioClip DecodeMp3(byte[] data, string name)
        {
            var stream = new MemoryStream(data);
            if (data.Length >= 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
                stream.Position = 10 + ((data[6] & 0x7F) << 21 | (data[7] & 0x7F) << 14 | (data[8] & 0x7F) << 7 | (data[9] & 0x7F)) + ((data[5] & 0x10) != 0 ? 10 : 0);
            var decoder = new NLayer.MpegFrameDecoder();
            var all = new List<float>();
            var buffer = new float[1152 * 2];
            int channels = 0, rate = 0;
            while (true)
            {
                Mp3Frame frame;
                try { frame = Mp3Frame.LoadFromStream(stream); }
                catch (EndOfStreamException) { break; }
                if (frame == null) break;
                int ch = frame.ChannelMode == ChannelMode.Mono ? 1 : 2;
                if (rate == 0)
                {
                    rate = frame.SampleRate;
                    channels = ch;
                    if (XingHeader.LoadXingHeader(frame) != null) continue;
                }
                if (frame.SampleRate != rate || ch != channels) continue;
                int n = decoder.DecodeFrame(new FrameBits(frame), buffer, 0);
                for (int i = 0; i < n; i++) all.Add(buffer[i]);
            }
            return FromList(name, all, channels, rate);
        }

        // One NAudio frame as NLayer reads it: header fields and the bits after the header.
        sealed class FrameBits : NLayer.IMpegFrame
        {
            readonly Mp3Frame f;
            int offset, bit;
            public FrameBits(Mp3Frame frame) { f = frame; Reset(); }
            public int SampleRate => f.SampleRate;
            public int SampleRateIndex => (f.RawData[2] >> 2) & 3;
            public int FrameLength => f.FrameLength;
            public int BitRate => f.BitRate;
            public NLayer.MpegVersion Version => f.MpegVersion == MpegVersion.Version1 ? NLayer.MpegVersion.Version1
                : f.MpegVersion == MpegVersion.Version2 ? NLayer.MpegVersion.Version2
                : f.MpegVersion == MpegVersion.Version25 ? NLayer.MpegVersion.Version25 : NLayer.MpegVersion.Unknown;
            public NLayer.MpegLayer Layer => f.MpegLayer == MpegLayer.Layer1 ? NLayer.MpegLayer.LayerI
                : f.MpegLayer == MpegLayer.Layer2 ? NLayer.MpegLayer.LayerII
                : f.MpegLayer == MpegLayer.Layer3 ? NLayer.MpegLayer.LayerIII : NLayer.MpegLayer.Unknown;
            public NLayer.MpegChannelMode ChannelMode => (NLayer.MpegChannelMode)(int)f.ChannelMode;
            public int ChannelModeExtension => f.ChannelExtension;
            public int SampleCount => f.SampleCount;
            public int BitRateIndex => f.BitRateIndex;
            public bool IsCopyrighted => f.Copyright;
            public bool HasCrc => f.CrcPresent;
            public bool IsCorrupted => false;
            public void Reset() { offset = HasCrc ? 6 : 4; bit = 0; }
            public int ReadBits(int count)
            {
                int value = 0;
                for (int i = 0; i < count; i++)
                {
                    int b = offset < f.RawData.Length ? (f.RawData[offset] >> (7 - bit)) & 1 : 0;
                    value = (value << 1) | b;
                    if (++bit == 8) { bit = 0; offset++; }
                }
                return value;
            }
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
