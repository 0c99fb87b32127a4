/*
 * Converts Unix time and orders the song list. SortJMusics sorts songs by a numeric key built from
 * unlock level, category and id. It then splits them into free and paid lists and interleaves the
 * two.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class Utils
{
	private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static DateTime FromUnixTime(long unixTime)
	{
		return s_epoch.AddSeconds(unixTime);
	}

	public static long ToUnixTime(DateTime date)
	{
		// Fractional seconds are rounded to the nearest whole second.
		return Convert.ToInt64((date - s_epoch).TotalSeconds);
	}

	public static JArray SortJMusics(JArray jMusics)
	{
		JArray sorted = new JArray();
		if (jMusics.Count == 0)
			return sorted;

		//	build a sort key from unlock level, category and id
		long[] sortKeys = new long[jMusics.Count];
		for (int i = 0; i < jMusics.Count; i++)
		{
			JObject jMusic = jMusics[i] as JObject;

			int levelUnlock = JsonHelper.GetInt(jMusic, "LevelUnlock", 0);
			// An unlock level of -1 becomes 999, so those songs sort after the others.
			if (levelUnlock == -1)
				levelUnlock = 999;

			int category = JsonHelper.GetInt(jMusic, "Category", 0);
			int id = JsonHelper.GetInt(jMusic, "Id", 0);

			// Example: level 2, category 3 and id 45 give key 2003045, which assumes category and
			// id stay below 1000.
			sortKeys[i] = ((long)levelUnlock * 1000L + category) * 1000L + id;
		}

		//	ordered indexes by key, keeping the original order on ties
		List<int> order = new List<int>();
		for (int i = 0; i < sortKeys.Length; i++)
		{
			bool inserted = false;
			for (int j = 0; j < order.Count; j++)
			{
				// The strict comparison places a new entry after equal keys, so ties keep the
				// input order.
				if (sortKeys[i] < sortKeys[order[j]])
				{
					order.Insert(j, i);
					inserted = true;
					break;
				}
			}

			if (!inserted)
				order.Add(i);
		}

		//	split into free and paid songs
		List<JObject> freeMusics = new List<JObject>();
		List<JObject> paidMusics = new List<JObject>();
		foreach (int index in order)
		{
			JObject jMusic = jMusics[index] as JObject;
			// A missing or non-positive PriceRuby counts as free.
			if (JsonHelper.GetInt(jMusic, "PriceRuby", -1) <= 0)
				freeMusics.Add(jMusic);
			else
				paidMusics.Add(jMusic);
		}

		//	interleave three free songs with three paid songs
		int step = 0;
		int nextFree = 1;
		int nextPaid = 0;
		// The first free song leads, then blocks of three free and three paid alternate, so the
		// list opens with four free songs. Turns for an exhausted list add nothing, and the other
		// list fills the rest.
		sorted.Add(freeMusics[0]);
		while (sorted.Count < order.Count)
		{
			if (step / 3 % 2 == 0)
			{
				if (nextFree < freeMusics.Count)
					sorted.Add(freeMusics[nextFree++]);
			}
			else if (nextPaid < paidMusics.Count)
			{
				sorted.Add(paidMusics[nextPaid++]);
			}

			step++;
		}

		return sorted;
	}
}
