/*
 * Message of the Timeout type with no payload; only its type code is sent.
 */
using System.IO;
using UnityEngine;

public class SFTimeoutMessage : SFMessage
{

    public SFTimeoutMessage()
    {
        MsgType = Timeout;
    }

    protected override void Serialize(BinaryWriter writer)
    {
        
    }

    protected override void Deserialize(BinaryReader reader)
    {
        
    }
}
