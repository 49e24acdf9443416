/*
 * Message with type code 1006 carrying one integer, written and read as four bytes at the same
 * position.
 */
using System.IO;
using UnityEngine;

public class SFPickPlayerOneMessage : SFMessage
{
    public int RandomNumber;

    public SFPickPlayerOneMessage()
    {
        MsgType = 1006;
    }

    protected override void Serialize(BinaryWriter writer)
    {
        writer.Write(RandomNumber);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        RandomNumber = reader.ReadInt32();
    }
}
