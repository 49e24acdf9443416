// Stand-in for AppMetrica, an analytics service: reporting an event prints it.
using System.Collections.Generic;
using UnityEngine;

public class AppMetrica
{
    public static readonly AppMetrica Instance = new AppMetrica();
    public readonly List<string> Events = new List<string>();

    public void ReportEvent(string message)
    {
        Events.Add(message);
        Debug.Log("[appmetrica] event " + message);
    }

    public void SendEventsBuffer()
    {
        Debug.Log("[appmetrica] events sent");
    }
}
