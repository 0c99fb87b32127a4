using System.Collections.Generic;
using Firebase.RemoteConfig;

/// <summary>
/// Reads settings from Firebase Remote Config. A plain class, since CoreManager reaches it from a
/// worker thread.
/// </summary>
public class RemoteConfigManager
{
    private static RemoteConfigManager _instance;

    private RemoteConfigManager() { }

    public static RemoteConfigManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new RemoteConfigManager();
            }
            return _instance;
        }
    }

    public void InitializeFirebase()
    {
        // The ads settings AdsManager.LoadConfigFromFirebase reads, with AdsManager's own defaults
        // (ads_priority 1 is AdsDisplayType.UNITY).
        var defaults = new Dictionary<string, object>();
        defaults.Add("ads_inter_interval", "60");
        defaults.Add("ads_inter_free", "1");
        defaults.Add("ads_show_banner", "true");
        defaults.Add("ads_priority", "1");
        FirebaseRemoteConfig.DefaultInstance.SetDefaultsAsync(defaults);
    }

    public void FetchDataAsync()
    {
        FirebaseRemoteConfig.DefaultInstance.FetchAndActivateAsync();
    }

    public object GetDataByKey(string key, string type)
    {
        ConfigValue value = FirebaseRemoteConfig.DefaultInstance.GetValue(key);
        if (type == "string")
        {
            return value.StringValue;
        }
        return null;
    }
}
