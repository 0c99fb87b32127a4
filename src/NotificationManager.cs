using Unity.Notifications.Android;

/// <summary>
/// Registers the game's notification channel. A plain class, like the other managers CoreManager
/// forwards to.
/// </summary>
public class NotificationManager
{
    private static NotificationManager _instance;

    private NotificationManager() { }

    public static NotificationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NotificationManager();
            }
            return _instance;
        }
    }

    public void initNotification()
    {
        var channel = new AndroidNotificationChannel()
        {
            Id = "game_channel",
            Name = "Game",
            Description = "Game reminders",
            Importance = Importance.Default,
        };
        AndroidNotificationCenter.RegisterNotificationChannel(channel);
    }
}
