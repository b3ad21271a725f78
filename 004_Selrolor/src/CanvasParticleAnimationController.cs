/*
 * Switches two particle emitters on and off together, optionally for a set time.
 * UpdateAnimationEmitters starts or pauses both emitters and arms a timer, and Update counts that
 * timer down at fast-forward speed, pausing the emitters when it runs out.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasParticleAnimationController : MonoBehaviour
{
	[SerializeField]
	private CanvasParticleEmitter top;
	[SerializeField]
	private CanvasParticleEmitter bottom;

	private bool enabled;
	private float timer;

	private void Update()
	{
		if (timer > 0f)
		{
			timer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
			if (timer <= 0f)
			{
				this.UpdateAnimationEmitters(false);
			}
		}
	}

	public void UpdateAnimationEmitters(bool enable = true, float time = -1f)
	{
		// A time of zero or less, such as the default -1, never counts down, so the emitters stay
		// in whatever state this call sets.
		this.timer = time;
		if (enable && !Singleton<Controller>.Instance.ShouldOptimizePerformance)
		{
			if (!this.enabled)
			{
				this.enabled = true;
				this.top.RestartEmitter();
				this.bottom.RestartEmitter();
			}
		}
		else if (this.enabled)
		{
			this.enabled = false;
			this.top.PauseEmitter();
			this.bottom.PauseEmitter();
		}
	}
}
