// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.CubismMotionSyncPlugin.Framework.Processor and
// .Processor.CRI): the sound analysis of motion sync. The CRI analysis is native and not here: the
// plain stand-in takes the loudness (RMS) of the AudioSource that CubismMotionSyncCriAudioInput reads
// as the analysis, SampleRate times a second, smoothed over about Smoothing analyses.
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

        private float _sinceAnalysis = float.PositiveInfinity;

        private float _level;

        /// <summary>
        /// The mouth level 0..1 after deltaTime more seconds: once 1/SampleRate seconds have passed
        /// since the last analysis, the loudness moves it by 1 / (Smoothing + 1) of the way (an
        /// exponential average over about Smoothing analyses; 0 = follow at once); between analyses
        /// it holds.
        /// </summary>
        internal float Analyse(CubismMotionSyncData.SerializablePostProcessing postProcessing, float deltaTime)
        {
            _sinceAnalysis += deltaTime;
            if (postProcessing.SampleRate > 0f && _sinceAnalysis < 1f / postProcessing.SampleRate)
            {
                return _level;
            }
            _sinceAnalysis = 0f;
            var loudness = MotionSyncAudioInput != null ? MotionSyncAudioInput.Loudness() : 0f;
            _level = Mathf.Lerp(_level, loudness, 1f / (Mathf.Max(postProcessing.Smoothing, 0) + 1f));
            return _level;
        }
    }

    /// <summary>
    /// The sound of the AudioSource on the same object, which adding this component adds
    /// (_MotionSyncController:198,205 relies on it).
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class CubismMotionSyncCriAudioInput : MonoBehaviour
    {
        /// <summary>RMS of a full-scale sine (0.71) and louder reach the level 1.</summary>
        private const float Scale = 1.4f;

        private readonly float[] _samples = new float[1024];

        /// <summary>The loudness 0..1 of the latest 1024 output samples of the source's channel 0: their RMS x 1.4, clamped.</summary>
        internal float Loudness()
        {
            var source = GetComponent<AudioSource>();
            if (source == null)
            {
                return 0f;
            }
            source.GetOutputData(_samples, 0);
            var sum = 0f;
            foreach (var sample in _samples)
            {
                sum += sample * sample;
            }
            return Mathf.Clamp01(Mathf.Sqrt(sum / _samples.Length) * Scale);
        }
    }
}
