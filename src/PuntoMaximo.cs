/*
 * Sets the particle speed to 2, logging once per frame, while the amplitude and bands 6 and 0 all
 * exceed their thresholds, and back to 1 otherwise.
 */
using UnityEngine;

public class PuntoMaximo : MonoBehaviour
{
	public ControlParticulas cParticulas;

	public float limite1 = 0.7f;

	public float limite2 = 5.25f;

	public float limite3 = 4.75f;

	private void Update()
	{
		if (AudioSpectrum.amplitudeBuffer > this.limite1 && AudioSpectrum.bandBuffer[6] > this.limite2 && AudioSpectrum.bandBuffer[0] > this.limite3)
		{
			Debug.Log("Desvergue");
			this.cParticulas.speed = 2f;
			return;
		}
		this.cParticulas.speed = 1f;
	}
}
