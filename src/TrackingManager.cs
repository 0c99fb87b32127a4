/*
 * Forwards each event name, optionally with an integer value, to Firebase Analytics, GameAnalytics
 * or both. The single instance is made on the first use of Instance. Its constructor initialises
 * GameAnalytics, so that happens before any event goes through it. Turning Firebase collection on
 * is a separate call, initFirebaseTracking.
 */
using UnityEngine;
using Firebase.Analytics;
using GameAnalyticsSDK;

/// <summary>
/// Sends tracking events to Firebase Analytics and GameAnalytics. A plain class, since CoreManager
/// reaches it from a worker thread.
/// </summary>
public class TrackingManager
{
    private static TrackingManager _instance;

    private TrackingManager()
    {
        GameAnalytics.Initialize();
    }

    public static TrackingManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TrackingManager();
            }
            return _instance;
        }
    }

    public void initFirebaseTracking()
    {
        FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
    }

    public void sendTracking(string sTrackingName)
    {
        FirebaseAnalytics.LogEvent(sTrackingName);
        GameAnalytics.NewDesignEvent(sTrackingName);
    }

    public void sendTracking(string sTrackingName, int iTrackingValue)
    {
        // Firebase receives the number as a parameter named value, while GameAnalytics takes it as
        // the design event's value.
        FirebaseAnalytics.LogEvent(sTrackingName, "value", iTrackingValue);
        GameAnalytics.NewDesignEvent(sTrackingName, iTrackingValue);
    }

    /// <summary>
    /// Firebase only, with no GameAnalytics event.
    /// </summary>
    public void sendTrackingFirebase(string sTrackingName)
    {
        FirebaseAnalytics.LogEvent(sTrackingName);
    }

    /// <summary>
    /// GameAnalytics only; the status and the progression name are passed through unchanged.
    /// </summary>
    public void sendTrackingGAProgression(GAProgressionStatus iProgressStatus, string sTrackingValue)
    {
        GameAnalytics.NewProgressionEvent(iProgressStatus, sTrackingValue);
    }
}
