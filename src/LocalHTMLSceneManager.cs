/*
 * Opens a UniWebView either on a page from the app's bundled assets or on an HTML string held in a
 * field. Both entry points get their view from CreateWebView, then load and show it.
 */
using UnityEngine;

public class LocalHTMLSceneManager : MonoBehaviour 
{
  public string fileName;
  public string htmlText;

  public void LoadFromFile()
    {
        UniWebView webView = CreateWebView();
		
		// The helper turns fileName into an Android asset URL, so fileName is a path under the
		// bundled asset folder.
		webView.url = UniWebViewHelper.streamingAssetURLForPath(fileName);
		webView.Load();
        webView.Show();
    }

    public void LoadFromText()
    {
        UniWebView webView = CreateWebView();
        webView.LoadHTMLString(htmlText, null);
        
        webView.Show();
    }

    private UniWebView CreateWebView()
    {  
        GameObject go = GameObject.Find("WebView");

        if (go == null)
        {
            go = new GameObject("WebView");
        }

        // AddComponent runs on every call, so a reused "WebView" object gains one more view
        // component per load.
        UniWebView webView = go.AddComponent<UniWebView>();

        webView.toolBarShow = true;

        return webView;
    }
}
