/*
 * Drives one stage-type thumbnail in a competition view: it shows the icon for the stage type, a
 * localized type label, and a count that also flips between an "active" and an "unactive" warning
 * object. Awake hides every icon and resets the thumbnail to the inspector-set type with no
 * stages, and callers then push a type and count through SetNumberOfEtapes.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class CompetitionThumbView : MonoBehaviour
{
    public EtapeSubType type;
    public List<GameObject> iconList;
    public CanvasGroup canvasGroup;
    public GameObject unactiveWarning;
    public GameObject activeWarning;

    [SerializeField]
    private TextMeshProUGUI typeLabel;
    public TextMeshProUGUI totalLabel;

    void Awake()
    {
        foreach (var item in iconList)
        {
            item.SetActive(false);
        }
        // Passing -1 takes the "value <= 0" branch, so the thumbnail starts showing "0" and the
        // unactive warning.
        SetNumberOfEtapes(type, -1);

        if (unactiveWarning != null)
        {
            unactiveWarning.SetActive(true);
        }
        if (activeWarning != null)
        {
            activeWarning.SetActive(false);
        }
    }

    /// <summary>
    /// Precondition: the numeric value of newType must be at least 1, and iconList must hold one
    /// icon per type in enum order, because the icon index is the enum value minus one (value 3
    /// shows iconList[2]).
    /// </summary>
    public void SetNumberOfEtapes(EtapeSubType newType, int value)
    {
        type = newType;

        foreach (var item in iconList)
        {
            item.SetActive(false);
        }
        // Every icon was just hidden, so exactly one icon stays visible after this line.
        iconList[(int)type - 1].SetActive(true);

        if (typeLabel != null)
        {
            typeLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(GetTypeText(newType));
        }

        if (unactiveWarning != null)
        {
            unactiveWarning.SetActive(true);
        }
        if (activeWarning != null)
        {
            activeWarning.SetActive(false);
        }

        // Zero and negative counts are treated the same: the label reads "0" and only the unactive
        // warning is shown.
        if (value <= 0)
        {
            if (activeWarning != null)
            {
                activeWarning.SetActive(false);
            }
            if (unactiveWarning != null)
            {
                unactiveWarning.SetActive(true);
            }

            if (totalLabel != null)
            {
                totalLabel.text = "0";
            }
        }
        else
        {
            if (activeWarning != null)
            {
                activeWarning.SetActive(true);
            }
            if (unactiveWarning != null)
            {
                unactiveWarning.SetActive(false);
            }

            if (totalLabel != null)
            {
                // Appending an empty string turns the int into its decimal text, so 12 becomes
                // "12".
                totalLabel.text = value+ "";
            }
        }
    }

    /// <summary>
    /// Maps a stage type to a localization key; any type without its own case falls through to the
    /// flat-stage key.
    /// </summary>
    private string GetTypeText(EtapeSubType type)
    {
        switch (type)
        {
            case EtapeSubType.NORMAL_FLAT:
            default:
                return "ID_ETAPE_DETAILS_FLAT";
            case EtapeSubType.NORMAL_BUMPY:
                return "ID_ETAPE_DETAILS_BUMPY";
            case EtapeSubType.NORMAL_MOUNTAIN:
                return "ID_ETAPE_DETAILS_MOUNTAIN";
            case EtapeSubType.TIME_TRIAL:
                return "ID_ETAPE_DETAILS_TIME_TRIAL";
            case EtapeSubType.TEAM_TIME_TRIAL:
                return "ID_ETAPE_DETAILS_TEAM_TIME_TRIAL";
            case EtapeSubType.CLOBBERSTONE:
                return "ID_ETAPE_DETAILS_PAVEMENT";
        }
    }
}
