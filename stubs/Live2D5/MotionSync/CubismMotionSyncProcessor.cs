// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.CubismMotionSyncPlugin.Framework.Processor and
// .Processor.CRI): the sound analysis of motion sync. The native analysis is not here: the
// loudness of the playing clip stands for it.
using UnityEngine;

namespace Live2D_5.CubismMotionSyncPlugin.Framework.Processor
{
    /// <summary>Turns the sound of an audio input into mouth values (_MotionSyncController:66).</summary>
    public interface ICubismMotionSyncProcessor { }
}

namespace Live2D_5.CubismMotionSyncPlugin.Framework.Processor.CRI
{
    /// <summary>
    /// The processor on the model's root object (_MotionSyncController:197-201): the loudness of
    /// MotionSyncAudioInput's sound, for the CubismMotionSyncController.
    /// </summary>
    public class CubismMotionSyncCriProcessor : MonoBehaviour, ICubismMotionSyncProcessor
    {
        /// <summary>Where the sound comes from (_MotionSyncController:201).</summary>
        public CubismMotionSyncCriAudioInput MotionSyncAudioInput;
    }

    /// <summary>
    /// The sound of the AudioSource on the same object, which adding this component adds
    /// (_MotionSyncController:198,205 relies on it).
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class CubismMotionSyncCriAudioInput : MonoBehaviour { }
}
