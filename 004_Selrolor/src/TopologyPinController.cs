using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows exactly one gate icon and tints the line that precedes the gate. The Colors list must hold
/// at least nine entries, because indices 5, 7 and 8 are read.
/// </summary>
public class TopologyPinController : MonoBehaviour {

    /// <summary>
    /// Image for the mini icons. used for stages where the gates are small.
    /// </summary>
    public Image standard;

    /// <summary>
    /// sprint1.
    /// </summary>
    public GameObject sprint1;

    /// <summary>
    /// restock.
    /// </summary>
    public GameObject restock;

    /// <summary>
    /// finish.
    /// </summary>
    public GameObject finish;

    /// <summary>
    /// start.
    /// </summary>
    public GameObject start;

    /// <summary>
    /// Line the preceeds this gate.
    /// </summary>
    public RawImage Line;

    /// <summary>
    /// The colors for the lines.
    /// </summary>
    public List<Color> Colors;

    /// <summary>
    /// Sets the icon.
    /// </summary>
    /// <param name="type">The gateType.</param>
    /// <param name="competitionType">The competition type. ( this is used to find out if it's FenvaLin or LV )</param>
    internal void setIcon(EtapeGateType type, CompetitionType competitionType) {
        // Hide every icon first, so a reused pin never keeps the icon from its previous gate type.
        standard.gameObject.SetActive(false);
        sprint1.SetActive(false);
        restock.SetActive(false);
        finish.SetActive(false);
        start.SetActive(false);

        switch (type) {
            case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:
                sprint1.SetActive(true);

                if (Line != null) {
                    Line.color = this.Colors[5];
                }

                break;
            case EtapeGateType.GATE_TYPE_RESTOCK:
                restock.SetActive(false);
                if (Line != null) {
                    Line.gameObject.SetActive(false);
                }

                break;
            case EtapeGateType.GATE_TYPE_FINISH_LINE:
                finish.SetActive(true);

                if (Line != null) {
                    Line.color = this.Colors[7];
                }

                break;
            case EtapeGateType.GATE_TYPE_START_LINE:
                start.SetActive(true);

                if (Line != null) {
                    Line.color = this.Colors[8];
                }

                break;
            // Any gate type not matched above falls here and gets the mountain-ranking colour and
            // a numbered mini icon.
            default:
                standard.gameObject.SetActive(true);
                if (Line != null) {
                    Line.color = Helpers.GetJerseyColor(JerseyType.MOUNTAIN_RANKING_JERSEY, competitionType);
                }

                // THREE_WEEKS competitions load from the fenvalin atlas, and every other
                // competition type loads from the lv atlas.
                string spriteAtlas = competitionType == CompetitionType.THREE_WEEKS ? "minimapgates-fenvalin" : "minimapgates-lv";

                // The sprite name defaults to "4" for mountain types not checked below. HC maps to
                // "5".
                var number = "4";
                if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_3) {
                    number = "3";
                }

                if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_2) {
                    number = "2";
                }

                if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_1) {
                    number = "1";
                }

                if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_HC) {
                    number = "5";
                }

                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(standard, spriteAtlas, number, false, false);
                break;
        }
    }

}
