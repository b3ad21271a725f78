/*
 * Shows a text message that fades out and closes by itself: Setup fills the text and opens the
 * modal, and each enable restores full scale and opacity and schedules HideModal after
 * timeOfVisibility seconds.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class DisappearingMessageModal : AbstractModalController
{
    [SerializeField] private TextMeshProUGUI Message;
    [SerializeField] private CanvasGroup Container;
    [SerializeField] private float timeOfVisibility;
    [SerializeField] private float animationTime;

    private void OnEnable()
    {
        Container.transform.localScale = Vector3.one;
        Container.alpha = 1f;
        Invoke("HideModal", timeOfVisibility);
    }

    private void HideModal()
    {
        // If the object is already inactive, no fade or close runs.
        if (gameObject.activeInHierarchy)
        {
            var tween = Container.DOFade(0, animationTime);
            tween.OnComplete(() => Close(null));

        }
    }

    public void Setup(string message)
    {
        Message.text = message;
        Open(null);
    }
}
