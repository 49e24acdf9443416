/*
 * Message with type code 1007 carrying a name and three integer statistics.
 */
using System.IO;
using UnityEngine;

public class SFPlayerStatsMessage : SFMessage
{
    public string OpponentName;
    public int OpponentTotalWins;
    public int OpponentTotalGames;
    public int OpponentPracticeScore;

    public SFPlayerStatsMessage()
    {
        MsgType = 1007;
    }

    protected override void Serialize(BinaryWriter writer)
    {
        // BinaryWriter prefixes the string with its length so ReadString can recover it; a null
        // name makes Write throw.
        writer.Write(OpponentName);
        writer.Write(OpponentTotalWins);
        writer.Write(OpponentTotalGames);
        writer.Write(OpponentPracticeScore);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        // Fields are read in write order; changing one side alone shifts every later value.
        OpponentName = reader.ReadString();
        OpponentTotalWins = reader.ReadInt32();
        OpponentTotalGames = reader.ReadInt32();
        OpponentPracticeScore = reader.ReadInt32();
    }
}
