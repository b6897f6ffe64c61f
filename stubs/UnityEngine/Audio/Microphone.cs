// Stand-in of the Unity engine (UnityEngine, UnityEngine.Audio): Microphone, which finds no
// recording device on these machines, and AudioMixer.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Recording devices (LipSyncController:152-182; MotionSyncMicInput lists and records them).
    /// </summary>
    public static class Microphone
    {
        /// <summary>The device names; no device is present here.</summary>
        public static string[] devices => new string[0];

        /// <summary>
        /// Records the device into a clip of lengthSec seconds at frequency, looping or not
        /// (LipSyncController:182); null, as no device is here to record.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            Debug.LogError($"Microphone {deviceName}: no recording device");
            return null;
        }

        /// <summary>Stops recording the device (LipSyncController:160); none records here.</summary>
        public static void End(string deviceName) { }

        /// <summary>
        /// The device's lowest and highest rate; 0 and 0 when it takes any (LipSyncController:179),
        /// and for a device that is not here.
        /// </summary>
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }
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
