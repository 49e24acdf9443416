/*
 * Message with type code 1003 and no payload; both hooks write and read nothing.
 */
using System.IO;
using UnityEngine;

public class SFAckMessage : SFMessage
{

    public SFAckMessage()
    {
        MsgType = 1003;
    }

    protected override void Serialize(BinaryWriter writer)
    {
        
    }

    protected override void Deserialize(BinaryReader reader)
    {
        
    }
}
