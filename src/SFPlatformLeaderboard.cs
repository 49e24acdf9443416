using UnityEngine;

/// <summary>
/// One per child object of the manager; RequestPlayerScore and PostScore by name match this
/// object's name, not Id.
/// </summary>
public class SFPlatformLeaderboard : MonoBehaviour
{
    public string Id;
    public string GooglePlayId;
    
    // to get them to associate levels to leaderboards without
    // using map or asking for leaderboard id, and all that over head
    public int LevelId;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Android only: always returns GooglePlayId.
    /// </summary>
    public string GetPlatformId()
    {
        return GooglePlayId;
    }
}
