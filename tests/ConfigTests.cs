/*
 * Checks the shipped configuration as loaded: user levels are numbered 1, 2, 3 with no gap, and
 * the daily quests are grouped Monday to Sunday in that order, one to five quests each. Wednesday
 * has four, and none is keyed HEADPHONE.
 */
using System.Linq;
using Xunit;

[Collection("engine")]
public class ConfigTests
{
	[Fact]
	public void ShippedLevelsRunFromOneAndDailyQuestsAreAtMostFivePerWeekdayWithoutHeadphone()
	{
		var levels = GameConfigManager.Instance.userLevelConfigs;
		Assert.NotEmpty(levels);
		for (int i = 0; i < levels.Count; i++)
			Assert.Equal(i + 1, levels[i].Level);

		var quests = GameConfigManager.Instance.dailyQuestConfigs;
		var groups = quests.GroupBy(q => q.Group).ToList();
		Assert.Equal(new[] { "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY", "SUNDAY" }, groups.Select(g => g.Key));
		Assert.All(groups, g => Assert.InRange(g.Count(), 1, 5));
		// groups[2] is WEDNESDAY, by the order asserted above.
		Assert.Equal(4, groups[2].Count());
		Assert.DoesNotContain(quests, q => q.ParamKey == "HEADPHONE");
	}
}
