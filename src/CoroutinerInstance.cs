/*
 * Runs a coroutine on its own GameObject, which persists across scene loads and destroys itself
 * once the coroutine finishes.
 */
using UnityEngine;
using System.Collections;

public class CoroutinerInstance : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad (this);
	}
	
	public Coroutine ProcessWork(IEnumerator iterationResult)
	{
		return StartCoroutine (DestroyWhenComplete (iterationResult));
	}

	public IEnumerator DestroyWhenComplete (IEnumerator iterationResult) 
	{
		yield return StartCoroutine(iterationResult);
		Destroy (this.gameObject);
	}
}
