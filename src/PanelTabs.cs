/// <summary>
/// Lists four panel tabs, HOME to OPTION; MAX comes last, with value 4.
/// </summary>
public enum PanelTabs
{
    HOME,
    SONG,
    MODE,
    OPTION,
    MAX
}
