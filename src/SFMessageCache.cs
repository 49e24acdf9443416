/*
 * Appends each received message to a public list, keeping arrival order without any limit.
 */
using System.Collections.Generic;

public class SFMessageCache
{
    public List<SFMessage> Messages = new List<SFMessage>();
    
    public void OnMessageReceived(SFMessage message)
    {
        Messages.Add(message);
    }
}
