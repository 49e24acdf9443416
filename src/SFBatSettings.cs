using UnityEngine;

/// <summary>
/// One line a player can choose: its colour and the prefab, with its SFPlayerLine, drawn for it.
/// </summary>
[System.Serializable]
public class SFBatSettings
{
    public Color BatColor = Color.white;
    public GameObject PlayerLinePrefab;
}
