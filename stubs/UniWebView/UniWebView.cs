// Stand-in for UniWebView (global UniWebView* types), a plain service stand-in: no page is loaded or shown, so the
// web view never raises its events by itself; a test's own call to LoadCompletedForTests (stand-in only) raises
// OnLoadComplete as if the given page had finished loading.
using System;
using UnityEngine;

public enum UniWebViewOrientation
{
    Portrait,
    LandScape
}

public enum UniWebViewTransitionEdge
{
    None,
    Top,
    Left,
    Bottom,
    Right
}

public struct UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

public static class UniWebViewHelper
{
    public static int screenWidth => Screen.width;
    public static int screenHeight => Screen.height;
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate UniWebViewEdgeInsets InsetsForScreenOreitationDelegate(UniWebView webView, UniWebViewOrientation orientation);

    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event InsetsForScreenOreitationDelegate InsetsForScreenOreitation;

    public string url;
    public bool backButtonEnable = true;
    public bool autoShowWhenLoadComplete;
    public bool toolBarShow;
    public bool zoomEnable;

    public string currentUrl { get; private set; } = string.Empty;

    public void Load()
    {
        currentUrl = url;
    }

    public void Reload()
    {
    }

    public void Show(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
    {
    }

    public void Hide(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
    {
    }

    public void SetBackgroundColor(Color color)
    {
    }

    public void SetHorizontalScrollBarShow(bool show)
    {
    }

    public void SetVerticalScrollBarShow(bool show)
    {
    }

    public void SetShowSpinnerWhenLoading(bool show)
    {
    }

    public void LoadCompletedForTests(string pageUrl)
    {
        currentUrl = pageUrl;
        OnLoadComplete?.Invoke(this, true, null);
    }
}
