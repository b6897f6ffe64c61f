// Stand-in of the Unity engine (UnityEngine, UnityEngine.Audio): Microphone, which finds no
// recording device on these machines, and AudioMixer.
using System;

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
        /// (LipSyncController:182).
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) => throw new NotImplementedException();

        /// <summary>Stops recording the device (LipSyncController:160).</summary>
        public static void End(string deviceName) => throw new NotImplementedException();

        /// <summary>
        /// The device's lowest and highest rate; 0 and 0 when it takes any (LipSyncController:179).
        /// </summary>
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) => throw new NotImplementedException();
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer with exposed parameters (LipSyncController:30,135).</summary>
    public class AudioMixer : Object
    {
        /// <summary>
        /// Sets an exposed parameter, e.g. "Volume" in dB (LipSyncController:135); false if the mixer
        /// exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) => throw new NotImplementedException();
    }
}
