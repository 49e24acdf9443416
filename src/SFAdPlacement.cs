using UnityEngine;

/// <summary>
/// The banner's place in the menu: it shows the banner unless the ads were removed.
/// </summary>
public class SFAdPlacement : MonoBehaviour
{
    void Start()
    {
        SFAdmob.Instance.ShowBanner(PlayerPrefs.GetInt("removed_ads", 0) == 0);
    }
}
