/*
 * Message of the PlayerMove type carrying position, rotation and scale vectors. Deserialize must
 * read the three vectors in the same order Serialize writes them, or the fields swap.
 */
using System.IO;
using UnityEngine;

public class SFPlayerMoveMessage : SFMessage
{
    public Vector3 Position;
    public Vector3 Rotation;
    public Vector3 Scale;

    public SFPlayerMoveMessage()
    {
        MsgType = PlayerMove;
    }

    protected override void Serialize(BinaryWriter writer)
    {
        WriteVector(Position, writer);
        WriteVector(Rotation, writer);
        WriteVector(Scale, writer);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        Position = ReadVector(reader);
        Rotation = ReadVector(reader);
        Scale = ReadVector(reader);
    }
}
