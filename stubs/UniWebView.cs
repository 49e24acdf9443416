// Stand-in for the UniWebView plug-in, a web view: nothing is rendered, it prints what it loads.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public string url;
    public bool toolBarShow;
    public bool loadOnStart;
    public string Loaded;

    void Start()
    {
        if (loadOnStart)
        {
            Load();
            Show();
        }
    }

    public void Load() { Loaded = url; Debug.Log("[web view] load " + url); }

    public void LoadHTMLString(string htmlString, string baseUrl) { Loaded = htmlString; Debug.Log("[web view] load html " + htmlString); }

    public void Show() { Debug.Log("[web view] shown" + (toolBarShow ? " with its tool bar" : "")); }
}
