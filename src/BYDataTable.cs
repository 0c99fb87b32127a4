/*
 * Generic data asset that keeps a serialized list of records of type T.
 */
using UnityEngine;
using System.Collections.Generic;

public class BYDataTable<T>: BYDataBase
{

	[SerializeField]
	public List<T> records = new List<T>();
}
