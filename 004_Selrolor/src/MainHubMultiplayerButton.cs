/*
 * Animates a main-hub multiplayer button that rotates through the available tournament types and
 * the current pack event. Update counts down exchangeContentTimer and calls SetNewContent, which
 * walks the fixed cycle STANDARD, BRONZE_ONLY, SILVER_ONLY, GOLD_ONLY, ONE_DAY_EVENT, pack event
 * and back, stopping at the first available entry. When that differs from what is shown, it plays
 * the Flip animation and a coroutine calls SetContent 0.25 s later to swap sprites and the event
 * name. currentContentType and isShowingPackEventContent record what is shown, and Clicked uses
 * them to pick the Setup delegate to invoke.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using FenvaLin.Localization;
using FenvaLin.Utilities;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.FenvaLin;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Button))]
public class MainHubMultiplayerButton : MonoBehaviour
{
    [SerializeField]
    private SpriteWithData goldCardSprite;

    [SerializeField]
    private SpriteWithData silverCardSprite;

    [SerializeField]
    private SpriteWithData bronzeCardSprite;

    [SerializeField]
    private Sprite defaultMultiplayerSprite;

    [SerializeField]
    private Sprite stageOfTheDayMultiplayerSprite;

    [SerializeField]
    private TextMeshProUGUI eventNameLabel;

    [SerializeField]
    private TextMeshProUGUI stageOfTheDayLabel;

    [SerializeField]
    private GameObject cardParent;

    [SerializeField]
    private Image background;

    [SerializeField]
    private Image cardLight;

    [SerializeField]
    private Image cardLeftSide;

    [SerializeField]
    private Image cardRightSide;

    [SerializeField]
    private Image packImage;

    [SerializeField]
    [Range(1.0f, 100.0f)]
	private float exchangeContentTime;

    private Animator animatorComponent;

    private Action<TournamentType> goToElementDelegate;
	private Action goToPackEventElementDelegate;

    private float exchangeContentTimer;

    /// <summary>
    /// Together with isShowingPackEventContent this records what the button shows; both change only
    /// in SetContent, after the flip delay, so Clicked acts on the visible content.
    /// </summary>
    private TournamentType currentContentType;
	private bool isShowingPackEventContent;

	private void Awake()
	{
		gameObject.GetComponent<Button>().onClick.AddListener(Clicked);
        animatorComponent = gameObject.GetComponent<Animator>();
		// The first rotation runs about 0.2 s after start; since the state starts at STANDARD
		// without the pack event, the first candidate checked is BRONZE_ONLY.
		exchangeContentTimer = 0.2f;
        currentContentType = TournamentType.STANDARD;
		isShowingPackEventContent = false;
	}

	private void Update()
	{
        exchangeContentTimer -= Time.deltaTime;
        if (exchangeContentTimer <= 0f)
        {
            // Adding the interval instead of assigning it keeps the cadence when a frame
            // overshoots: with an interval of 5 and the timer at -0.02, the next rotation comes
            // 4.98 s later.
            exchangeContentTimer += exchangeContentTime;
			SetNewContent();
        }
	}

	public void Setup(Action<TournamentType> goToElement, Action goToPackEventElement)
	{
	    goToElementDelegate = goToElement;
	    goToPackEventElementDelegate = goToPackEventElement;
	}

	private void SetNewContent()
    {
        // Works on copies so the shown state stays untouched until SetContent runs after the flip.
        TournamentType type = currentContentType;
		bool showPackEventIfExits = isShowingPackEventContent;

		//Limit Max number of tries
		int maxTries = 10;
		// The body runs at most 11 times (maxTries counts 10 down to 0), almost two passes over
		// the six-entry cycle. If nothing is available, the loop ends on the 11th candidate and
		// that entry is used; starting from STANDARD, that is the pack entry.
		do
		{
			// After the pack entry the cycle resumes at STANDARD. While the pack entry is the
			// candidate, type is also STANDARD, so only the flag tells the two apart.
			if(showPackEventIfExits)
			{
				showPackEventIfExits = false;
				type = TournamentType.STANDARD;
			}
			else
			{
            	if (type == TournamentType.STANDARD)
                	type = TournamentType.BRONZE_ONLY;
            	else if (type == TournamentType.BRONZE_ONLY)
                	type = TournamentType.SILVER_ONLY;
            	else if (type == TournamentType.SILVER_ONLY)
                	type = TournamentType.GOLD_ONLY;
            	else if (type == TournamentType.GOLD_ONLY)
                	type = TournamentType.ONE_DAY_EVENT;
            	else if (type == TournamentType.ONE_DAY_EVENT)
				{
					showPackEventIfExits = true;
					type = TournamentType.STANDARD;
				}
			}

			// Pack candidates are checked against the current pack event data, tournament
			// candidates against MultiEventsData.
			if(showPackEventIfExits)
			{
				if(IsPackEventAvailable())
					break;
			}
			else if(TournamentAvailable(type))
				break;
		} while (maxTries-- > 0);

        //If next tournament type is the same, dont change UI
        if (currentContentType != type || showPackEventIfExits != isShowingPackEventContent)
        {
            // The animation starts now, while the content itself changes 0.25 s later through
            // ExchangeContent.
            animatorComponent.Play("Flip");
            StartCoroutine(ExchangeContent(type, showPackEventIfExits));
        }
    }

	private IEnumerator ExchangeContent(TournamentType contentType, bool setPackEventContent)
    {
        yield return new WaitForSeconds(0.25f);
        SetContent(contentType, setPackEventContent);
        yield return null;
    }

    private bool TournamentAvailable(TournamentType type)
    {
        // A type counts as available only when MultiEventsData has a key for it and its value is
        // not null.
        return Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData.ContainsKey(type) && Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData[type] != null;
    }

	private bool IsPackEventAvailable()
	{
		return Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData != null;
	}

    private void SetContent(TournamentType contentType, bool setPackEventContent)
    {
		// Hidden for every entry first; only the ONE_DAY_EVENT case shows it again.
		stageOfTheDayLabel.transform.parent.gameObject.SetActive(false);

        eventNameLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_MULTIPLAYER"); //Worst case scenario: No data at all, show default name.
        currentContentType = contentType;

		isShowingPackEventContent = setPackEventContent;

		// The pack entry reuses the default background, hides the card, shows the pack image and
		// makes the card light fully transparent.
		if(setPackEventContent)
		{
			var staticData = Singleton<GameDataManager>.Instance.PackEventsStaticDataList;
			background.sprite = defaultMultiplayerSprite;
            background.type = Image.Type.Simple;
            cardParent.SetActive(false);
            packImage.transform.parent.gameObject.SetActive (true);
            cardLight.color = new Color (0f, 0f, 0f, 0f);

			if (staticData != null && staticData.Count > 0)
			{
				for (int i = 0; i < staticData.Count; i++)
				{
					// Takes the first event whose window strictly contains server time; an event
					// starting or ending exactly now does not match, and with no match the default
					// name stays.
					if (staticData [i].StartTime < ServerTime.Now && ServerTime.Now < staticData [i].EndTime)
					{
						PackEventStaticData currentEventData = staticData [i];
						// Pack event names are used as already localized, whereas tournament names
						// below go through GetLocalizedString.
						eventNameLabel.text = currentEventData.EventNameShortLocalized;
						break;
					}
				}
			}
		}
		else
		{
	        List<MultiEventStaticData> staticData = null;

	        switch (currentContentType)
	        {
	            case TournamentType.STANDARD:
	            // Any type not listed shares the STANDARD look and the weekly event list.
	            default:
	                staticData = Singleton<GameDataManager>.Instance.WeeklyEventStaticDataList;
	                background.sprite = defaultMultiplayerSprite;
	                background.type = Image.Type.Simple;
	                cardParent.SetActive(false);
	                packImage.transform.parent.gameObject.SetActive (false);
	                cardLight.color = new Color (0f, 0f, 0f, 0f);
	                break;
	            case TournamentType.BRONZE_ONLY:
	                staticData = Singleton<GameDataManager>.Instance.BronzeEventsStaticDataList;
	                // Each tier loads its background by name from the careersteps-gfx set and
	                // colours both card halves and the card light from its SpriteWithData.
	                SpriteLoader.LoadSprite(background, "careersteps-gfx", "step_02"); //Bronze
	                background.type = Image.Type.Simple;
	                cardLeftSide.sprite = bronzeCardSprite.Sprite;
	                cardRightSide.sprite = bronzeCardSprite.Sprite;
	                cardParent.SetActive(true);
	                packImage.transform.parent.gameObject.SetActive (false);
	                cardLight.color = bronzeCardSprite.Color;
	                break;
	            case TournamentType.SILVER_ONLY:
	                staticData = Singleton<GameDataManager>.Instance.SilverEventsStaticDataList;
	                SpriteLoader.LoadSprite(background, "careersteps-gfx", "step_05"); //Silver
	                background.type = Image.Type.Simple;
	                cardLeftSide.sprite = silverCardSprite.Sprite;
	                cardRightSide.sprite = silverCardSprite.Sprite;
	                cardParent.SetActive(true);
	                packImage.transform.parent.gameObject.SetActive (false);
	                cardLight.color = silverCardSprite.Color;
	                break;
	            case TournamentType.GOLD_ONLY:
	                staticData = Singleton<GameDataManager>.Instance.GoldEventsStaticDataList;
	                SpriteLoader.LoadSprite(background, "careersteps-gfx", "step_04"); //Gold
	                background.type = Image.Type.Simple;
	                cardLeftSide.sprite = goldCardSprite.Sprite;
	                cardRightSide.sprite = goldCardSprite.Sprite;
	                cardParent.SetActive(true);
	                packImage.transform.parent.gameObject.SetActive (false);
	                cardLight.color = goldCardSprite.Color;
	                break;
	            case TournamentType.ONE_DAY_EVENT:
	                staticData = Singleton<GameDataManager>.Instance.OneDayEventsStaticDataList;
	                background.sprite = stageOfTheDayMultiplayerSprite;
	                background.type = Image.Type.Simple;
	                cardParent.SetActive(false);
	                packImage.transform.parent.gameObject.SetActive (false);
	                cardLight.color = new Color (0f, 0f, 0f, 0f);
					stageOfTheDayLabel.transform.parent.gameObject.SetActive(true);
	                break;
	        }

	        // Same rule as for pack events: the first entry whose window strictly contains server
	        // time sets the name; a null or empty list leaves ID_MULTIPLAYER.
	        if (staticData != null && staticData.Count > 0)
	        {
	            for (int i = 0; i < staticData.Count; i++)
	            {
	                if (staticData[i].StartTime < ServerTime.Now && ServerTime.Now < staticData[i].EndTime)
	                {
	                    var currentEventData = staticData[i];
	                    eventNameLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(currentEventData.EventNameShort);
	                    break;
	                }
	            }
	        }
		}
    }

    /// <summary>
    /// Registered on the Button in Awake; while Setup has not supplied the delegates, a click does
    /// nothing.
    /// </summary>
    private void Clicked()
    {        
		if(isShowingPackEventContent)
		{
			if(goToPackEventElementDelegate != null)
				goToPackEventElementDelegate();
		}
		else if (goToElementDelegate != null)
            goToElementDelegate(currentContentType);
    }
}
