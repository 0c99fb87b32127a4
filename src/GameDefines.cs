public class GameDefines
{
    // Folder of the song catalogue and of each remote song's .ogg and .mid.
    public const string DATA_SERVER = "http://cdn01.example/dancingtiles/public";
    public const string API_SERVER = "http://api01.example/api";
}
