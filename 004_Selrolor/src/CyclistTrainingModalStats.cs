/*
 * Shows a skill's localized name with its value before and after training, each rounded by
 * Mathf.RoundToInt, which rounds halves to the nearest even number, so 2.5 shows "2" and 3.5 shows
 * "4".
 */
using FenvaLin.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CyclistTrainingModalStats : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI skillLabel;
    [SerializeField] private TextMeshProUGUI prevSkillValue;
    [SerializeField] private TextMeshProUGUI afterSkillValue;
    
    public void SetValues(string locId, float prevValue, float afterValue)
    {
        skillLabel.text = LocalizationManager.Instance.GetLocalizedString(locId);
        prevSkillValue.text = Mathf.RoundToInt(prevValue).ToString();
        afterSkillValue.text = Mathf.RoundToInt(afterValue).ToString();
    }
}
