/*
 * Holds references to the replay dialog's score texts and shows either the single score area in
 * practice mode or the per-player scores otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class SFReplayDialog : MonoBehaviour
{
    public GameObject ScoresArea;
    public Text ScoreText;
    public Text HiScoreText;
    public GameObject PlayerScoresArea;
    public Text Player1ScoreText;
    public Text Player2ScoreText;

    public void ShowScores(bool isPractice)
    {
        ScoresArea.gameObject.SetActive(isPractice);
        PlayerScoresArea.gameObject.SetActive(!isPractice);
    }
}
