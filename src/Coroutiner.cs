/*
 * Starts a coroutine from code that has no MonoBehaviour, on a new throwaway CoroutinerInstance
 * GameObject.
 */
using UnityEngine;
using System.Collections;

public class Coroutiner
{
	public static Coroutine StartCoroutine(IEnumerator iterationResult)
	{
		GameObject g = new GameObject ("Coroutiner");
		CoroutinerInstance mb = g.AddComponent(typeof(CoroutinerInstance)) as CoroutinerInstance;
		return mb.ProcessWork (iterationResult);
	}
}
