/*
 * Drives the Cinemachine camera's Perlin noise from the audio amplitude each physics step, scaling
 * frequency by magnitudShake and amplitude by magnitudAmplitude, so louder audio shakes harder.
 */
using Cinemachine;
using UnityEngine;

public class CameraShackeControl : MonoBehaviour
{
	public CinemachineVirtualCamera cam;

	public float magnitudShake = 5f;

	public float magnitudAmplitude = 1.5f;

	private CinemachineBasicMultiChannelPerlin noise;

	private void Awake()
	{
		this.noise = this.cam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
	}

	private void FixedUpdate()
	{
		this.noise.m_FrequencyGain = AudioSpectrum.amplitudeBuffer * this.magnitudShake;
		this.noise.m_AmplitudeGain = AudioSpectrum.amplitudeBuffer * this.magnitudAmplitude;
	}
}
