// Stand-in for the Kochava tracker, an analytics service: sending an event prints it.
using UnityEngine;

public class Kochava
{
    public enum EventType { AdView, Purchase }

    public class Event
    {
        public EventType type;
        public float price;
        public string currency, name, receiptJson, receiptSignature;
        public Event(EventType type) { this.type = type; }

        public void setReceiptFromGooglePlayStore(string json, string signature)
        {
            receiptJson = json;
            receiptSignature = signature;
        }
    }

    public static class Tracker
    {
        public static Event LastSent;

        public static void SendEvent(Event e)
        {
            // Only the last event is kept, for a test to read; nothing reaches the service.
            LastSent = e;
            Debug.Log("[kochava] " + e.type + (e.name == null ? "" : " " + e.name + " " + e.price + " " + e.currency)
                + (e.receiptJson == null ? "" : " receipt " + e.receiptJson + " signed " + e.receiptSignature));
        }
    }
}
