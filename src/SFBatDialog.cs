/*
 * Picks a line for one player: Show records which player, refreshes the label, plays the popup
 * sound and animates the window in. OnBatClicked stores a valid index into that player's
 * SFShopManager index; an index outside Bats, such as 4 with four bats, is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lets player 1 or player 2 pick a line from SFShopManager.Bats; the lobby's back button closes it.
/// </summary>
public class SFBatDialog : MonoBehaviour
{
    public Text ChoiceText;

    bool _player1;

    public void Show(bool player1)
    {
        _player1 = player1;
        UpdateChoice();
        SFAudioManager.Instance.SfxAudioSource.PlayOneShot(SFAudioManager.Instance.PopupSound);
        SFAnimUtils.GetInstance().StartCoroutine(SFAnimUtils.ShowWindow(transform, true));
    }

    public void OnBatClicked(int index)
    {
        if (index < 0 || index >= SFShopManager.Instance.Bats.Length)
        {
            return;
        }

        if (_player1)
        {
            SFShopManager.Instance.Player1LineIndex = index;
        }
        else
        {
            SFShopManager.Instance.Player2LineIndex = index;
        }
        UpdateChoice();
    }

    void UpdateChoice()
    {
        int index = _player1 ? SFShopManager.Instance.Player1LineIndex : SFShopManager.Instance.Player2LineIndex;
        ChoiceText.text = (_player1 ? "Player 1" : "Player 2") + " line: " + index;
    }
}
