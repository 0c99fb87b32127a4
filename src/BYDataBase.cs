/*
 * Base ScriptableObject whose CreateBinaryFile does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class BYDataBase : ScriptableObject
{
	public virtual void CreateBinaryFile(TextAsset csvFile_)
	{
	}
}
