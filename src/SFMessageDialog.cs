/*
 * Shows one persistent popup with a message and runs OkButtonClickedAction once when OK is
 * pressed, clearing it so later dialogs do not repeat it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SFMessageDialog : MonoBehaviour
{
	public static SFMessageDialog Instance;
	public Transform Dialog;
	public Text MessageText;

	public UnityAction OkButtonClickedAction;

	#region Singleton
	public void Awake()
	{
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
		Instance = this;
	}
	#endregion

	public void Show(string text)
	{
		SFAudioManager.Instance.SfxAudioSource.PlayOneShot(SFAudioManager.Instance.PopupSound);
		StartCoroutine(SFAnimUtils.ShowWindow(Dialog, true));
		MessageText.text = text;
	}

	public void OnOkButtonClicked()
	{
		StartCoroutine(SFAnimUtils.CloseWindow(Dialog, 1f, true));

		if (OkButtonClickedAction != null)
		{
			// Callers set the action before Show; because it is cleared after one call, each
			// message needs its own action.
			OkButtonClickedAction();
			OkButtonClickedAction = null;
		}
	}
}
