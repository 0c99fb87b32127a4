/// <summary>
/// SongPanel's tabs: one per song Category (Category 1 is tab 0), then the liked songs.
/// </summary>
public enum TypeMusicEntry
{
    CATEGORY_1,
    CATEGORY_2,
    FAVORITES
}
