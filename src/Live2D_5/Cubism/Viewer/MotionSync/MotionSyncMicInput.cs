using UnityEngine;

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

        /// <summary>Lists the devices and, with one chosen, records it into AudioSource (_MotionSyncController:188,211).</summary>
        public void Init()
        {
            throw new System.NotImplementedException();
        }
    }
}
