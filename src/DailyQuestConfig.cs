/// <summary>
/// Holds one daily quest's settings: group, id, parameter key and value, rewards and unlock level.
/// </summary>
public class DailyQuestConfig
{
    public string Group;
    public int Id;
    public int Description;
    public string ParamKey;
    public int ParamValue;
    public string TypeValue;
    public string ShowType;
    public int RubyReward;
    public int EXPReward;
    public int levelUnlock;
}
