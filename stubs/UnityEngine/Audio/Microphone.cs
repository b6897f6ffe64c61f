// Stand-in of the Unity engine (UnityEngine, UnityEngine.Audio): Microphone, whose recording devices
// are WAV files the host plugs in, and AudioMixer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Recording devices (LipSyncController:152-182; MotionSyncMicInput lists and records them).
    /// </summary>
    public static class Microphone
    {
        // Each plugged-in device's sound, by the device's name.
        static readonly Dictionary<string, AudioClip> plugged = new Dictionary<string, AudioClip>();

        /// <summary>The device names.</summary>
        public static string[] devices => plugged.Keys.ToArray();

        /// <summary>
        /// Not Unity: the host plugs in a recording device named after the WAV file, which records
        /// the file's sound.
        /// </summary>
        public static void Plug(string path)
        {
            var name = Path.GetFileNameWithoutExtension(path);
            plugged[name] = AudioClipDecoder.Decode(File.ReadAllBytes(path), name, AudioType.WAV) ?? throw new ArgumentException($"{path} is not a WAV file");
        }

        internal static void Reset() => plugged.Clear();

        /// <summary>
        /// Records the device into a clip of lengthSec seconds at the device's rate, the one
        /// GetDeviceCaps reports (LipSyncController:182): the clip holds the file's sound from its
        /// beginning, silence after it; null for a device that is not here.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!plugged.TryGetValue(deviceName, out var sound))
            {
                Debug.LogError($"Microphone {deviceName}: no recording device");
                return null;
            }
            var clip = AudioClip.Create(deviceName, lengthSec * sound.frequency, sound.channels, sound.frequency, false);
            Array.Copy(sound.data, clip.data, Math.Min(sound.data.Length, clip.data.Length));
            return clip;
        }

        /// <summary>
        /// Stops recording the device (LipSyncController:160); its clip keeps what was recorded,
        /// which here is all of it from Start.
        /// </summary>
        public static void End(string deviceName) { }

        /// <summary>
        /// The device's lowest and highest rate (LipSyncController:179): the file's rate; 0 and 0
        /// for a device that is not here.
        /// </summary>
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = maxFreq = plugged.TryGetValue(deviceName, out var sound) ? sound.frequency : 0;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer with exposed parameters (LipSyncController:30,135).</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// Sets an exposed parameter, e.g. "Volume" in dB (LipSyncController:135); the mixer holds
        /// the value (no sound is mixed here).
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
    }
}
