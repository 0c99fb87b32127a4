/*
 * Unit tests for standalone helpers: the catalogue ordering of songs, lenient JSON readers that
 * accept numbers or numeric strings and fall back to a default, and a CRC-32 routine checked
 * against its standard check value.
 */
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

public class CatalogueTests
{
	/// <summary>
	/// Category is stored as a string, and PriceRuby keeps its given type, so one catalogue can mix
	/// numeric prices with string ones such as "0" and "20".
	/// </summary>
	static JObject Song(string name, int level, int category, int id, object price)
	{
		return new JObject { ["Name"] = name, ["LevelUnlock"] = level, ["Category"] = category.ToString(), ["Id"] = id, ["PriceRuby"] = JToken.FromObject(price) };
	}

	[Fact]
	public void SortPutsAFreeSongFirstThenThreeFreeAndThreePaidByLevelCategoryAndId()
	{
		JArray songs = new JArray(
			Song("A", -1, 1, 1, 0), Song("B", 2, 1, 2, "0"), Song("C", 1, 2, 3, 0), Song("D", 1, 1, 9, 0),
			Song("E", 1, 1, 4, 10), Song("F", 1, 1, 5, 10), Song("G", 1, 1, 6, "20"), Song("H", 1, 2, 7, 5),
			Song("I", 1, 1, 8, 0));
		JArray sorted = Utils.SortJMusics(songs);
		// The free songs at level 1 or above, ordered by level, then category, then id, give I, D,
		// C, B, where B's "0" counts as free. The paid ones in the same order give E, F, G, where
		// G's "20" counts as paid. A (level -1) and H follow last.
		Assert.Equal("IDCBEFGAH", string.Concat(sorted.Select(s => (string)s["Name"])));
	}

	[Fact]
	public void JsonHelperReadsNumbersAndBooleansFromStringsAndNumbers()
	{
		JObject j = JObject.Parse("{\"a\":\"12\",\"b\":12,\"c\":\"-3\",\"d\":\"0.25\",\"e\":3161776105,\"f\":\"3161776105\",\"g\":1,\"h\":0,\"i\":true,\"k\":\"abc\"}");
		Assert.Equal(12, JsonHelper.GetInt(j, "a"));
		Assert.Equal(12, JsonHelper.GetInt(j, "b"));
		Assert.Equal(-3, JsonHelper.GetInt(j, "c"));
		Assert.Equal(7, JsonHelper.GetInt(j, "k", 7));
		Assert.Equal(7, JsonHelper.GetInt(j, "missing", 7));
		Assert.Equal(0.25f, JsonHelper.GetFloat(j, "d"));
		Assert.Equal(12f, JsonHelper.GetFloat(j, "b"));
		// 3161776105 is beyond int's range, so it must be read as a long, whether it arrives as a
		// number or as a string.
		Assert.Equal(3161776105L, JsonHelper.GetLong(j, "e"));
		Assert.Equal(3161776105L, JsonHelper.GetLong(j, "f"));
		Assert.True(JsonHelper.GetBool(j, "g"));
		Assert.False(JsonHelper.GetBool(j, "h"));
		Assert.True(JsonHelper.GetBool(j, "i"));
		Assert.True(JsonHelper.GetBool(j, "missing", true));
	}

	[Fact]
	public void JsonHelperReadsNegativeFloatsWhateverTheLocaleAndKeepsTheDefaultOnUnreadableText()
	{
		JObject j = JObject.Parse("{\"a\":\"-0.5\",\"b\":-1.5,\"c\":\"0.25\",\"d\":0.25,\"e\":\"1.2.3\",\"f\":\"-\"}");
		CultureInfo culture = CultureInfo.CurrentCulture;
		// In de-DE the decimal separator is a comma, so a culture-bound parse would misread
		// "-0.5". The finally block restores the culture so that later tests run unaffected.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Assert.Equal(new[] { -0.5f, -1.5f, 0.25f, 0.25f }, new[] { "a", "b", "c", "d" }.Select(k => JsonHelper.GetFloat(j, k)));
		}
		finally { CultureInfo.CurrentCulture = culture; }
		Assert.Equal(7f, JsonHelper.GetFloat(j, "e", 7f));
		Assert.Equal(7, JsonHelper.GetInt(j, "f", 7));
		Assert.Equal(7L, JsonHelper.GetLong(j, "e", 7L));
	}

	[Fact]
	public void CrcOfTheCheckStringIsStandardCrc32()
	{
		// 0xCBF43926 is the published CRC-32 check value for the ASCII text "123456789".
		Assert.Equal(0xCBF43926L, CRCChecksum.getCRC(System.Text.Encoding.ASCII.GetBytes("123456789")));
	}
}
