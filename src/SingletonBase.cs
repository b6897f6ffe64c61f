/*
 * Abstract MonoBehaviour base whose subclasses must implement the parameterless Elect method.
 */
using UnityEngine;

public abstract class SingletonBase : MonoBehaviour
{
	public abstract void Elect();
}
