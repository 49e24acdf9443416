/*
 * Counts down once per second and activates the web view object at zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopSceneManager : MonoBehaviour 
{
    public GameObject webview;
    public Text countDownText;

    private int countDown = 10;

    void Start()
    {
        InvokeRepeating("Show", 1f, 1f);
    }

    private void Show()
    {
        // The first call, one second after Start, shows 9, so the view appears on the tenth call,
        // about 10 s in.
        countDown--;
        countDownText.text = "Show web view in " + countDown + "s";
        
        if(countDown == 0)
        {
            webview.SetActive(true);
            CancelInvoke();
        }
    }
}
