using UnityEngine;

/// <summary>
/// Persistent AppMetrica wrapper for the game's analytics events.
/// </summary>
public class SFAppMetrica : MonoBehaviour
{
    public static SFAppMetrica Instance;

    public void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this.gameObject);
        Instance = this;
    }

    /// <summary>
    /// With sendNow the buffered events are sent at once instead of with the next batch.
    /// </summary>
    public void ReportEvent(string eventName, bool sendNow)
    {
        AppMetrica.Instance.ReportEvent(eventName);
        if (sendNow)
        {
            AppMetrica.Instance.SendEventsBuffer();
        }
    }
}
