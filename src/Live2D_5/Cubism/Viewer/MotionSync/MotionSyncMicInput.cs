using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.MotionSync
{
    /// <summary>
    /// The microphone input of the motion sync panel (_MotionSyncController:46,187-188,210-211):
    /// Init lists Microphone.devices and records the chosen one into AudioSource.
    /// </summary>
    public class MotionSyncMicInput : MonoBehaviour
    {
        /// <summary>Where the recording plays; null for a model without motion sync (_MotionSyncController:187,210).</summary>
        public AudioSource AudioSource;

        /// <summary>
        /// The recording devices, after "-" for none; the lip sync panel records the one chosen there
        /// while AudioSource is null.
        /// </summary>
        public Dropdown Devices;

        private string _device = "-";

        private void Awake()
        {
            Devices.onValueChanged.AddListener(Record);
        }

        /// <summary>Lists the devices and, with one chosen, records it into AudioSource (_MotionSyncController:188,211).</summary>
        public void Init()
        {
            Devices.options.Clear();
            Devices.AddOptions(new List<string> { "-" }.Concat(Microphone.devices).ToList());
        }

        private void Record(int index)
        {
            if (AudioSource == null)
            {
                return;
            }
            AudioSource.Stop();
            if (_device != "-")
            {
                Microphone.End(_device);
            }
            _device = Devices.options[index].text;
            if (_device == "-")
            {
                return;
            }
            // A device that takes any rate reports 0.
            Microphone.GetDeviceCaps(_device, out var minFrequency, out var maxFrequency);
            AudioSource.clip = Microphone.Start(_device, true, 10, maxFrequency > 0 ? maxFrequency : 44100);
            AudioSource.loop = true;
            AudioSource.Play();
        }
    }
}
