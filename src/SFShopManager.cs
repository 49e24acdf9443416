/*
 * Persistent singleton exposing two saved line indices and the configured bats.
 */
using UnityEngine;

public class SFShopManager : MonoBehaviour
{
    public static SFShopManager Instance;
    public int Player1LineIndex {
        get {
            // Values live in PlayerPrefs, so they survive restarts. The defaults 0 and 1 give the
            // two players different lines until they are set.
            return PlayerPrefs.GetInt("player1",0);
        }
        set {
            PlayerPrefs.SetInt("player1",value);
        }
    }
    public int Player2LineIndex {
        get {
            return PlayerPrefs.GetInt("player2", 1);
        }
        set {
            PlayerPrefs.SetInt("player2", value);
        }
    }
    public SFBatSettings[] Bats;
    public void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(this.gameObject);
    }
}
