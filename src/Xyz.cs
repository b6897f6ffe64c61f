/*
 * Holds three float values named X, Y and Z, with no logic.
 */
using UnityEngine;

public class Xyz
{
	public float X { get; set; }

	public float Y { get; set; }

	public float Z { get; set; }
}
