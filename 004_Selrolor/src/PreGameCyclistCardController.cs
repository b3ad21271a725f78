/*
 * A selectable pre-race card for one cyclist. Build fills it with the name, league background,
 * type icon and energy bar, plus the cyclist's overall rank and jersey after the first etape
 * outside multiplayer. Click reports the cyclist and this card to ClickCallback, and ActiveTab and
 * DeactiveTab toggle its selected look on top of TwoStatesButton.
 */
using System.Collections.Generic;
using UnityEngine;

public class PreGameCyclistCardController : TwoStatesButton {

    public GameObject SelectedState;
    public TMPro.TextMeshProUGUI LabelName;
    public TMPro.TextMeshProUGUI LabelStats;

    public GameObject BronzeBG;
    public GameObject SilverBG;
    public GameObject GoldBG;

    public GameObject sprinterIco;
    public GameObject roulerIco;
    public GameObject baroudeurIco;
    public GameObject climberIco;

    public System.Action<Cyclist, PreGameCyclistCardController> ClickCallback;

    TMPro.TextMeshProUGUI[] textMeshList;

    public List<Color> ColorList;

    private Cyclist cyclist;


    public UnityEngine.UI.Image jersey;

    public RectTransform Bar;

	public override void ActiveTab()
	{
		base.ActiveTab();
        SelectedState.SetActive(true);
	}

	public override void DeactiveTab()
	{
		base.DeactiveTab();
        SelectedState.SetActive(false);

    }

	public void Build(Cyclist _cyclist)
	{
        cyclist = _cyclist;
        LabelName.text = cyclist.Data.Name;
        BronzeBG.SetActive(cyclist.Data.StaticData.LeagueLevel == LeagueCategory.BRONZE);
        SilverBG.SetActive(cyclist.Data.StaticData.LeagueLevel == LeagueCategory.SILVER);
        GoldBG.SetActive(cyclist.Data.StaticData.LeagueLevel == LeagueCategory.GOLD);

        sprinterIco.SetActive(cyclist.Data.StaticData.Type == CyclistType.SPRINTER);
        roulerIco.SetActive(cyclist.Data.StaticData.Type == CyclistType.ROULEUR);
        baroudeurIco.SetActive(cyclist.Data.StaticData.Type == CyclistType.BAROUDEUR);
        climberIco.SetActive(cyclist.Data.StaticData.Type == CyclistType.CLIMBER);




        var cs = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();


        // Rank and jersey only appear from the second etape of the selected competition on, and
        // never in multiplayer.
        if( cs.CurrentEtapeNumber > 1 && !GameplayController.Instance.IsMultiplayer )
        {
            LabelStats.gameObject.SetActive(true);

            // The ranking index is zero-based, so index 0 is shown as rank 1 with its suffix.
            var playerRank = Singleton<StatisticsHelper>.Instance.GetMainRankingIndex(cyclist)+1;
            LabelStats.text = playerRank + " " + Helpers.GetRankSuffix(playerRank);



            jersey.gameObject.SetActive(true);
            var jerseyType = Helpers.GetWearingJersey(cyclist.Data, GameplayController.Instance.Map.EtapeData.StaticData.SubType);
            Helpers.SetCorrectIngameJersey(jersey, cs.StaticData.Type, jerseyType);


        }
        else
        {
            LabelStats.gameObject.SetActive(false);
            jersey.gameObject.SetActive(false);

        }

        // Energy is shown as a share of 10000: 7500 anchors the bar at 0.75 of the width.
        updateBar(cyclist.Data.Energy / (float) (10000f));

        // Child text components are gathered once, on the first Build, and reused after that.
        if (textMeshList == null)
        {
            textMeshList = GetComponentsInChildren<TMPro.TextMeshProUGUI>();

        }

        foreach( var text in textMeshList )
        {
            if( text.name != "label_value" )
            {
                // League values index ColorList offset by one, so ColorList needs an entry at
                // (int)LeagueLevel - 1. Texts named "label_value" keep their own color.
                text.color = ColorList[(int)cyclist.Data.StaticData.LeagueLevel - 1];
            }
        }
    }

    public Cyclist GetCyclist()
    {
        return cyclist;
    }



    public void updateBar(float normalValue)
    {
        Bar.anchorMax = new Vector2(normalValue, Bar.anchorMax.y);

    }

	public void Click()
	{
        // ClickCallback must be set before the first click, since invoking a null delegate throws.
        ClickCallback(cyclist, this);
	}


}
