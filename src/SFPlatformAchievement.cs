/*
 * Holds an achievement's ids and step progress; it counts as completed only when CurrentStep
 * exactly equals TotalSteps.
 */
using UnityEngine;

public class SFPlatformAchievement : MonoBehaviour {

    public string AchievementId = string.Empty;

    public string GooglePlayId = string.Empty;

    public int TotalSteps = 1;

    public int CurrentStep = 0;


    public bool IsCompleted()
    {
        return CurrentStep == TotalSteps;
    }

    public string GetPlatformId()
    {
        return GooglePlayId;
    }
}
