/*
 * Draws one skill bar in the cyclist details popup: a localized name, the value rounded to a whole
 * number on two labels, and two stacked gauges whose widths show the skill, and the skill plus
 * training effect, as fractions of CyclistData.MAX_SKILL_VALUE.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FenvaLin.Localization;

public class CyclistDetailsPopupSkillGauge : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI skillLabel;
    [SerializeField] private TextMeshProUGUI skillValueLabel;
    [SerializeField] private TextMeshProUGUI skillValueShadowLabel;
    [SerializeField] private Image skillValueGauge;
    [SerializeField] private Image skillTrainingEffectGauge;

    public void SetValues(string locId, float skillValue, float trainingEffectValue)
    {
        skillLabel.text = LocalizationManager.Instance.GetLocalizedString(locId);
        skillValueLabel.text = skillValue.ToString("0");
        skillValueShadowLabel.text = skillValueLabel.text;

        // Width comes from anchorMax.x clamped to 0..1, so half the maximum gives 0.5 and anything
        // above the maximum stays a full bar. Resetting anchoredPosition afterwards keeps the bar
        // at the left edge.
        skillValueGauge.rectTransform.anchorMax = new Vector2(Mathf.Clamp01(skillValue / CyclistData.MAX_SKILL_VALUE), 1f);
        skillValueGauge.rectTransform.anchoredPosition = new Vector2(0f, 0f);

        skillTrainingEffectGauge.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((skillValue + trainingEffectValue) / CyclistData.MAX_SKILL_VALUE), 1f);
        skillTrainingEffectGauge.rectTransform.anchoredPosition = new Vector2(0f, 0f);
    }
}
