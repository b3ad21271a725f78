/*
 * Plays the win banner, labels it "#1 " plus the cyclist's name, and stops the particle emitter
 * when the game is set to optimize performance.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class InGameWinNotificationController : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private TextMeshProUGUI cyclistName;

    [SerializeField]
    private CanvasParticleEmitter particles;

    public void ShowNotification(Cyclist forCyclist)
    {
        animator.Play("ApproachingGate");
        cyclistName.text = "#1 " + forCyclist.Data.StaticData.Name;

        if ( Singleton<Controller>.Instance.ShouldOptimizePerformance ) particles.StopEmitter();
    }
}
