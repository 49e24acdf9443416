/*
 * Message of the SyncBall type carrying ball position, velocity and a flag.
 */
using System.IO;
using UnityEngine;

public class SFSyncBallMessage : SFMessage
{
    public Vector3 BallPosition;
    public Vector2 BallVelocity;
    public bool IsFirst;

    public SFSyncBallMessage()
    {
        MsgType = SyncBall;
    }

    protected override void Serialize(BinaryWriter writer)
    {
        WriteVector(BallPosition, writer);
        // Velocity is written as two floats, x then y, taking 8 bytes rather than a full
        // three-component vector.
        writer.Write(BallVelocity.x);
        writer.Write(BallVelocity.y);
        writer.Write(IsFirst);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        BallPosition = ReadVector(reader);
        // C# evaluates arguments left to right, so the first float read becomes x, matching the
        // write order.
        BallVelocity = new Vector2(reader.ReadSingle(), reader.ReadSingle());
        IsFirst = reader.ReadBoolean();
    }
}
