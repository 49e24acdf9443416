/*
 * Base class for network messages. ToBytes writes the 32-bit MsgType followed by the subclass's
 * Serialize output. FromBytes reads that type first, creates the matching subclass and lets its
 * Deserialize read the rest, so each subclass must read its fields in the order it writes them.
 */
using System.IO;
using UnityEngine;

public abstract class SFMessage
{
	public const int PlayerMove = 1001;
	public const int SyncBall = 1002;
	public const int Timeout = 1004;
	public const int Replay = 1005;

	/// <summary>
	/// Must hold the code matching the subclass, because FromBytes picks the type from it.
	/// </summary>
	public int MsgType;
	protected abstract void Serialize(BinaryWriter writer);
	protected abstract void Deserialize(BinaryReader reader);

	public byte[] ToBytes()
	{
		MemoryStream dataStream = new MemoryStream();
		BinaryWriter dataWriter = new BinaryWriter(dataStream);

		dataWriter.Write(MsgType);
		Serialize(dataWriter);

		return dataStream.ToArray();
	}

	public static SFMessage FromBytes(byte[] data)
	{
		MemoryStream dataStream = new MemoryStream(data);
		BinaryReader dataReader = new BinaryReader(dataStream);

		int msgType = dataReader.ReadInt32();
		Debug.Log("deserializing message type=" + msgType);
		
		SFMessage msg = null;
		
		if (msgType == PlayerMove)
		{
			msg = new SFPlayerMoveMessage();
		}
		else if (msgType == SyncBall)
		{
			msg = new SFSyncBallMessage();
		}
		else if (msgType == 1003)
		{
			msg = new SFAckMessage();
		}
		else if (msgType == Timeout)
		{
			msg = new SFTimeoutMessage();
		}
		else if (msgType == Replay)
		{
			msg = new SFReplayMessage();
		}
		else if (msgType == 1006)
		{
			msg = new SFPickPlayerOneMessage();
		}
		else if (msgType == 1007)
		{
			msg = new SFPlayerStatsMessage();
		}

		// Deserialize starts reading just after the four type bytes.
		msg.Deserialize(dataReader);

		return msg;
	}

	protected void WriteVector(Vector3 vec, BinaryWriter writer)
	{
		// Three floats, x then y then z, 12 bytes in all, which ReadVector reads back in the same
		// order.
		writer.Write(vec.x);
		writer.Write(vec.y);
		writer.Write(vec.z);
	}

	protected Vector3 ReadVector(BinaryReader reader)
	{
		return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
	}
}
