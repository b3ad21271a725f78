/*
 * Shows a panel of action buttons for the selected cyclist while that cyclist is away from the
 * main player group, ahead or behind as showingForCyclistInFront sets. ShowNotification plays the
 * show clip, fills the buttons and starts a half-second timer. LateUpdate then rebuilds the
 * buttons every 0.5 seconds for the top notification controller's selected cyclist. It hides the
 * panel once there are no actions or the cyclist is no longer on this side. Buttons are pooled:
 * Reset deactivates them, and AddActionButton reuses inactive ones before creating new ones.
 */
namespace Selrolor.FenvaLin
{
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

    public class InGameNotificationControllerCyclistAway : MonoBehaviour
    {
		[SerializeField]
		private GameObject prefabActionButton;

		[SerializeField]
		private bool showingForCyclistInFront;

		[SerializeField]
		private Animation animationComponent;

		[SerializeField]
		private GameObject actionSelectionParent;

		[SerializeField]
		private RectTransform actionsButtonsParent;

		private List< InGameActionButton > actionButtons = new List< InGameActionButton >();

		private Cyclist previouslySelectedCyclist;

		private CyclistActionType actionDisplayedAsCurrentInActionBox = CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;

		private bool shown;

		/// <summary>
		/// A negative value means no refresh is scheduled. ShowNotification sets it to 0.5 and
		/// HideNotification sets it back to -1.
		/// </summary>
		private float updateTimer = -1;

		/// <summary>
		/// Buttons are only deactivated, never destroyed, so the pool grows to the largest number
		/// of actions shown at once.
		/// </summary>
		public void Reset()
		{
			if ( this.actionButtons == null )
			{
				this.actionButtons = new List< InGameActionButton >();
			}

			if ( this.actionButtons != null && this.actionButtons.Count > 0 )
			{
				for ( int i = 0; i < this.actionButtons.Count; i++ )
				{
					this.actionButtons[ i ].gameObject.SetActive( false );
				}
			}
		}

		private void LateUpdate()
		{
			if ( this.updateTimer > 0 && this.shown )
			{
				this.updateTimer -= Time.deltaTime;

				if ( this.updateTimer <= 0 )
				{
					Cyclist theSelectedCyclist = GameplayUI.Instance.TopUI.InGameNotificationController.SelectedCyclist;
					// Adding 0.5 keeps the refresh cadence. The buttons are cleared and rebuilt on
					// every tick, and the cyclist counts as alone when its group has at most one
					// rider.
					this.updateTimer += 0.5f;
					this.Reset();
					List< CyclistActionType > possibleActions = CyclistExecutorStrategyHandler.GetPossibleActions( theSelectedCyclist );

					if ( possibleActions.Count > 0 && theSelectedCyclist != null )
					{
						// && binds tighter than ||, so this reads: front panel with the cyclist
						// ahead, or back panel with the cyclist behind.
						if ( this.showingForCyclistInFront && theSelectedCyclist.IsInFrontOfMainPlayerGroup() || !this.showingForCyclistInFront && theSelectedCyclist.IsBehindMainPlayerGroup() )
						{
							for ( int i = 0; i < possibleActions.Count; i++ )
							{
								this.AddActionButton(theSelectedCyclist, possibleActions[ i ], theSelectedCyclist.Group.Cyclists.Count <= 1 );
							}
						}
						else
						{
							this.HideNotification( false );
						}
					}
					else
					{
						this.HideNotification( false );
					}
				}
			}
		}

		public void Showing()
		{
			this.shown = true;
		}

		public bool IsVisible()
		{
			return this.shown;
		}

		internal void HideNotification( bool force = false )
		{
			this.updateTimer = -1;

			// The hide clip plays only when the panel is shown or the hide is forced. The timer
			// and the flag are reset either way.
			if ( this.shown || force )
			{
				this.animationComponent.Play( this.showingForCyclistInFront ? "CyclistInFrontHide" : "CyclistBehindHide" );
			}

			this.shown = false;
		}

		internal void ShowNotification( Cyclist forCyclist, List< CyclistActionType > possibleActions, bool aloneInGroup )
		{
			// With no actions, nothing is shown and no refresh is scheduled.
			if ( possibleActions.Count > 0 )
			{
				Cyclist theSelectedCyclist = GameplayUI.Instance.TopUI.InGameNotificationController.SelectedCyclist;

				this.Showing();
				this.animationComponent.Play( this.showingForCyclistInFront ? "CyclistInFrontShow" : "CyclistBehindShow" );

				this.Reset();

				for ( int i = 0; i < possibleActions.Count; i++ )
				{
					this.AddActionButton( forCyclist, possibleActions[ i ], aloneInGroup );
				}

				this.updateTimer = 0.5f;
			}
		}

		public void AddActionButton( Cyclist forCyclist, CyclistActionType action, bool aloneInGroup )
		{
			if ( this.actionButtons == null )
			{
				this.Reset();
			}

			GameObject createdNewButton = null;
			InGameActionButton actionButton = null;

			// The first inactive pooled button is reused. A new one is created only when every
			// pooled button is active.
			for ( int i = 0; i < this.actionButtons.Count; i++ )
			{
				if ( !this.actionButtons[ i ].gameObject.activeSelf )
				{
					createdNewButton = this.actionButtons[ i ].gameObject;
					createdNewButton.SetActive( true );
					actionButton = this.actionButtons[ i ];
					break;
				}
			}

			if ( createdNewButton == null )
			{
				createdNewButton = (GameObject)Instantiate( this.prefabActionButton );
				createdNewButton.transform.SetParent( this.actionsButtonsParent, false );
				actionButton = createdNewButton.GetComponent < InGameActionButton >();
				this.actionButtons.Add( actionButton );
			}

			actionButton.Build( forCyclist, action, aloneInGroup, false );
		}

		public bool IsAnimationFinished()
		{
			return !this.animationComponent.isPlaying;
		}
		
		/// <summary>
		/// halfWidth comes from the matching button. With no matching action it is 0 and the
		/// position is Vector3.zero.
		/// </summary>
		public Vector3 GetPositionOfAction( CyclistActionType actionType, out float halfWidth )
		{
			for ( int i = 0; i < this.actionButtons.Count; i++ )
			{
				if ( this.actionButtons[ i ].Action == actionType )
				{
					return this.actionButtons[ i ].GetButtonPosition( out halfWidth );
				}
			}

			halfWidth = 0;

			return Vector3.zero;
		}

		public RectTransform GetRectTransformOfAction( CyclistActionType actionType )
		{
			for ( int i = 0; i < this.actionButtons.Count; i++ )
			{
				if ( this.actionButtons[ i ].Action == actionType )
				{
					return this.actionButtons[ i ].GetComponent < RectTransform >();
				}
			}

			return null;
		}
	}
}
