/*
 * Holds three float values named L, A and B, with no logic.
 */
using UnityEngine;

public class Lab
{
	public float L { get; set; }

	public float A { get; set; }

	public float B { get; set; }
}
