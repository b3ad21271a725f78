/*
 * Shows a survey web page in a UniWebView inset from the screen edges, and grants survey rewards
 * once the page navigates to a URL ending in "/formResponse". Start wires the web view callbacks,
 * configures it and preloads the survey link. If OpenSurvey is called before Start, it only stores
 * the data and sets toOpenAfterStart, so Start reopens the survey afterwards. Page messages and
 * close requests only hide the view. On completion the handler gives surveyData's rewards and
 * records the survey as filled in PlayerProfile.
 */
using System;
using UnityEngine;

using FenvaLin.Localization;

using Selrolor.Belvinia.Services.ServerData;
using FenvaLin.Player;
using FenvaLin.Resources;

public class PlayerSurveyHandler : MonoBehaviour
{
    private const string FINAL_PAGE_URL_TAIL = "/formResponse";
    
    [Header("References")]
    [SerializeField]
    private UniWebView webView;

    [SerializeField]
    private GameObject underWebViewParent;

    [Header("Settings")]
    [Range(0, 100)]
    [SerializeField]
    private int percentWidth;

    [Range(0, 100)]
    [SerializeField]
    private int percentHeight;

    /// <summary>
    /// Set when OpenSurvey arrives before Start has configured the web view.
    /// </summary>
    private bool toOpenAfterStart;
    private bool initialized;
    private SurveyStaticData surveyData;

    void Start()
    {
        webView.OnWebViewShouldClose += OnWebViewShouldClose;
        webView.OnReceivedMessage += OnReceivedMessage;
        webView.OnLoadComplete += OnLoadComplete;
        webView.InsetsForScreenOreitation += InsetsForScreenOreitation;

        webView.SetBackgroundColor(Color.white);
        webView.SetHorizontalScrollBarShow(true);
        webView.SetVerticalScrollBarShow(true);
        webView.SetShowSpinnerWhenLoading(false);
            
        webView.backButtonEnable = false;
        webView.autoShowWhenLoadComplete = false;
        webView.toolBarShow = false;
        webView.zoomEnable = true;

        // surveyData is still null here unless OpenSurvey was called before Start.
        webView.url = surveyData != null ? surveyData.GetCorrectSurveyLink() : "http://survey-fallback.example";
        webView.Load();

        initialized = true;
        if (toOpenAfterStart)
        {
            OpenSurvey(surveyData);
        }
    }

    public void OpenSurvey(SurveyStaticData data)
    {
        surveyData = data;
        // Activating the object is what lets Unity run Start on a first open; in that case the
        // else branch defers the rest.
        gameObject.SetActive(true);
        if (initialized)
        {
            webView.url = surveyData != null ? surveyData.GetCorrectSurveyLink() : "http://survey-fallback.example";
            webView.Load();
            Show();
            webView.Reload();
        }
        else
        {
            toOpenAfterStart = true;
        }
    }

    public void CancelSurvey()
    {
        Hide();
    }

    private void Show()
    {
        gameObject.SetActive(true);
        webView.enabled = true;
        webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        underWebViewParent.SetActive(true);
    }

    private void Hide()
    {
        gameObject.SetActive(false);
        webView.enabled = false;
        webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
        underWebViewParent.SetActive(false);
    }

    #region UniWebViewDelegate

    void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) 
    {
        Hide();
    }

    UniWebViewEdgeInsets InsetsForScreenOreitation(UniWebView webView, UniWebViewOrientation orientation) 
    {
        // Each side gets half of the unused percentage. With percentWidth 80 on a 1000-pixel-wide
        // screen, (1 - 0.8) * 1000 / 2 = 100 pixels on the left and on the right, leaving an
        // 800-pixel centred view.
        float width = UniWebViewHelper.screenWidth * (1 - percentWidth * 0.01f) / 2;
        float height = UniWebViewHelper.screenHeight * (1 - percentHeight * 0.01f) / 2;

        // Opposite edges get the same inset, height-based vertically and width-based horizontally.
        return new UniWebViewEdgeInsets(
            (int)height, 
            (int)width, 
            (int)height, 
            (int)width
        );
    }

    private bool OnWebViewShouldClose(UniWebView webView)
    {
        Hide();
        // Returning false keeps UniWebView from closing the view itself; it is only hidden, so it
        // can be shown again.
        return false;
    }

    private void OnLoadComplete(UniWebView webView, bool success, string errorMessage) 
    {
        string currentUrl = webView.currentUrl;
        
        // The length test must pass before Substring can read the last 13 characters; a URL such
        // as ".../abc/formResponse" passes and matches the tail.
        if (currentUrl.Length > FINAL_PAGE_URL_TAIL.Length)
        {
            string checkTail = currentUrl.Substring(currentUrl.Length - FINAL_PAGE_URL_TAIL.Length, FINAL_PAGE_URL_TAIL.Length);
            if (checkTail == FINAL_PAGE_URL_TAIL)
            {
                Hide();
                
                if (surveyData != null)
                {
                    surveyData.GiveRewards();
                }
                // When no survey data is set, survey id 0 is recorded.
                Singleton<PlayerProfile>.Instance.SetSurveyFilled(surveyData != null ? surveyData.Id : 0);
            }
        }
    }
    #endregion
}
