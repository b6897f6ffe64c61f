/*
 * Sets the volume profile's chromatic aberration intensity every frame from audio band 3: the band
 * value is divided by 11, then clamped to 0.2–1, so 5.5 gives 0.5.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class PostEffectsControl : MonoBehaviour
{
	public VolumeProfile postV;

	private ChromaticAberration chromatic;

	private float valor;

	private float mejorValor;

	private void Awake()
	{
		this.postV.TryGet<ChromaticAberration>(out this.chromatic);
	}

	private void Update()
	{
		this.valor = AudioSpectrum.bandBuffer[3] / 11f;
		this.mejorValor = Mathf.Clamp(this.valor, 0.2f, 1f);
		this.chromatic.intensity.value = this.mejorValor;
	}
}
