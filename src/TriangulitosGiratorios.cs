/*
 * Spins and scales the object with the audio amplitude. Each physics step it rotates by amplitude
 * times rotMultiplier degrees on all three axes. Each frame it sets a uniform scale of startScale
 * plus amplitude times scaleMultiplier.
 */
using UnityEngine;

public class TriangulitosGiratorios : MonoBehaviour
{
	public float rotMultiplier;

	[Space]
	public float scaleMultiplier;

	public float startScale;

	private void FixedUpdate()
	{
		base.transform.Rotate(AudioSpectrum.amplitudeBuffer * this.rotMultiplier, AudioSpectrum.amplitudeBuffer * this.rotMultiplier, AudioSpectrum.amplitudeBuffer * this.rotMultiplier);
	}

	private void Update()
	{
		base.transform.localScale = new Vector3(AudioSpectrum.amplitudeBuffer * this.scaleMultiplier + this.startScale, AudioSpectrum.amplitudeBuffer * this.scaleMultiplier + this.startScale, AudioSpectrum.amplitudeBuffer * this.scaleMultiplier + this.startScale);
	}
}
