/*
 * Message of the Replay type whose payload is one boolean, written and read as a single byte.
 */
using System.IO;
using UnityEngine;

public class SFReplayMessage : SFMessage
{
    public bool Replay;

    public SFReplayMessage()
    {
        MsgType = SFMessage.Replay;
    }

    protected override void Serialize(BinaryWriter writer)
    {
        writer.Write(Replay);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        Replay = reader.ReadBoolean();
    }
}
