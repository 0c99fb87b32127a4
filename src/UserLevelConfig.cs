/// <summary>
/// Holds one user level's experience figures and its coin and ruby rewards.
/// </summary>
public class UserLevelConfig
{
    public int Level;
    public int EXPInTotal;
    public int ExpNeedtoNextLevel;
    public int RewardCoin;
    public int RewardRuby;
}
