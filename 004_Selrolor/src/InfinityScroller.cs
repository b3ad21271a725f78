/*
 * Lays out a grid of instantiated card prefabs inside a panel and moves them either freely or a
 * page at a time. Start builds `lanes` (one list of card RectTransforms per row) and centers them.
 * Update adds `velocity` to every card each frame. In free mode it then sends cards that leave the
 * visible band to the other end of their lane, or moves a whole lane to the other vertical edge.
 * In snap mode OnEndDrag calls snapPage, which tweens all cards one panel width, moves the cards
 * that fall behind to the far side, and reports the new page through changePageCallback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class InfinityScroller : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
		/// <summary>
		/// Offset added to every card's world position each frame in Update; OnDrag sets it from
		/// pointer deltas, and it decays only when snap is off.
		/// </summary>
		public Vector2 velocity=new Vector2 ();

		public GameObject cardPrefab;
		/// <summary>
		/// Every instantiated card, row by row: lane 0's cols cards come first, then lane 1's,
		/// which matters to any caller that pairs rows by index.
		/// </summary>
		public List<GameObject> cardPrefabList;
		public RectTransform parentPanel;
		public RectTransform parentRectTransform;
		public ScrollRect scroll;
		public Vector2 spacing=new Vector2 ();
		public int rows = 1;
		public int cols = 10;
		public int cardsOnScreenHorizontal=4;
		public int cardsOnScreenVertical=4;
		public bool snap=false;
		public bool horizontal=true;
		public bool vertical=true;
		/// <summary>
		/// One list per row holding each card's RectTransform in column order; snapPage and
		/// resetPositions index it by column, so its size must match rows × cols.
		/// </summary>
		public List<List<RectTransform>> lanes=new List<List<RectTransform>>();
		protected List<RectTransform> cardList;

		protected float cardWidth;
		protected float cardHeight;

		/// <summary>
		/// In snap mode, the index (0 to 2) of the block of cardsOnScreenHorizontal cards being
		/// shown; centerCards sets it to 1.
		/// </summary>
		public int page=0;

		/// <summary>
		/// True from the start of a snap tween until its tagged card finishes, so drags that end
		/// meanwhile are ignored.
		/// </summary>
		public bool snapping=false;

		public Action changePageCallback;
		/// <summary>
		/// Direction of the last snap (-1 or +1), or 0 after resetPositions, letting listeners tell
		/// a page turn from a reset.
		/// </summary>
		public int currentSideScroll;
		public bool blockDrag=false;

	private int VIRTUAL_WIDTH;
	/// <summary>
	/// Reference height in virtual units; aspect relates it to the real screen height.
	/// </summary>
	private int VIRTUAL_HEIGHT =1536;

	private float aspect;

		private void Start ()
		{
			// Example: on a 768-pixel-high screen aspect is 2, so the later divisions by aspect
			// halve virtual distances before they are applied to world positions.
			aspect = (float)VIRTUAL_HEIGHT / Screen.height;
			VIRTUAL_WIDTH =(int)(Screen.width*aspect) ;
			if (scroll == null) {
			print ("HAVE NO SCROLL");
			}
				// Card pitch is a fraction of the viewport width plus horizontal spacing; the
				// columns below then advance by this plus spacing.x again.
				cardWidth = parentRectTransform.rect.width/cardsOnScreenHorizontal + spacing.x;
			if (snap) {
				// Snap mode needs exactly three pages of cards, matching the 0..2 range that
				// snapPage cycles page through and the block indices it computes.
				cols = cardsOnScreenHorizontal * 3;
			}
			print (parentPanel.rect.width+" - "+cardWidth);
				cardHeight = parentRectTransform.rect.height/cardsOnScreenVertical -spacing.y;

				cardPrefabList = new List<GameObject> ();
				for (int i = 0; i < rows; i++) {
						List<RectTransform> l = new List<RectTransform> ();
						for (int c = 0; c < cols; c++) {
								GameObject myCard = Instantiate (cardPrefab, new Vector2 (), Quaternion.identity) as GameObject;
								cardPrefabList.Add (myCard);
								myCard.transform.SetParent (parentPanel.transform, false);

								Vector2 vector = myCard.transform.position;
				// GetComponentInChildren also checks the object itself, so this is the card's own
				// RectTransform when it has one.
				RectTransform tmpRect=myCard.GetComponentInChildren<RectTransform> ();
								// Columns are spaced cardWidth + spacing.x virtual units apart,
								// scaled to world position by dividing by aspect.
								vector.x = (cardWidth + spacing.x) * c/aspect;
								myCard.transform.position = vector;
								l.Add (tmpRect);
						}
						lanes.Add (l);
				}
				centerCards ();
		}

		public void OnEndDrag (PointerEventData eventData)
		{
			if (!snap || snapping||blockDrag)
				return;
			
			if (Mathf.Abs (eventData.delta.x) > 5) {
				snapPage (eventData.delta.x > 0);
			}
		}

		public void OnBeginDrag (PointerEventData eventData)
		{
			Singleton<SoundManager>.Instance.PlaySound ("MENU_SWIPE");
			return;

		}

		public void OnDrag (PointerEventData eventData)
		{
			if (snap)
				return;

			if (horizontal)
				velocity.x = eventData.delta.x;

			

			if (vertical)
				velocity.y = eventData.delta.y;

		}

		private void centerCards ()
		{
		print ("centerCards");
				Vector2 myVector;
		myVector= new Vector2 ();
		Vector2 tmpVector2;

			

		// Integer division picks the middle column, e.g. index 6 for 12 cards; every card is
		// shifted by that card's offset from the panel so that it lines up with the panel's x.
		int centerIndex= (int)Mathf.Floor (lanes [0].Count / 2);


		float offSet = lanes [0] [centerIndex].position.x - parentPanel.transform.position.x;
		myVector.x =offSet;
				for (int i = 0; i < lanes.Count; i++) {
						var currentList = lanes [i];

						for (int j = 0; j < currentList.Count; j++) {
								tmpVector2 = currentList [j].position;
								tmpVector2.x -= myVector.x;
								currentList [j].position = tmpVector2;
						}

				}
		// Start and resetPositions both end here, so page restarts at 1 after every layout.
		page = 1;
		}

		void Update ()
		{
		Vector2 tmpVector2;
				for (int i = 0; i < lanes.Count; i++) {
						var currentList = lanes [i];

						for (int j = 0; j < currentList.Count; j++) {
								tmpVector2 = currentList [j].position;
								// Applied in snap mode too, where OnDrag never changes velocity.
								tmpVector2 += velocity;
								currentList [j].position = tmpVector2;
						}

				}


				if (!snap) {
						updateCardPositions ();
						// Lerp toward zero keeps (1 - decelerationRate) of the speed per frame:
						// with a rate of 0.135 a delta of 20 becomes 17.3 on the next frame, so
						// the decay depends on frame rate.
						velocity.x = Mathf.Lerp (velocity.x, 0, scroll.decelerationRate);
						velocity.y = Mathf.Lerp (velocity.y, 0, scroll.decelerationRate);
				}
		}
		/// <summary>
		/// Completion callback for the one card snapPage tags; it allows the next snap.
		/// </summary>
		void ableSnapping(){
			snapping=false;
		}

		public void snapPage (bool front)
		{
			snapping=true;
		
			// front is true when the last drag delta was positive; dir -1 then moves the cards
			// right and steps page down.
			int dir = front ? -1 : 1;

		Vector2 tmpVector2=new Vector2();
		List<RectTransform> myList;

			for (int i = 0; i < lanes.Count; i++) {
		myList=lanes [i];
				for (int j = 0; j < myList.Count; j++) {
					tmpVector2 = myList [j].position;
					tmpVector2.x -= (parentRectTransform.rect.width*dir/aspect);

					// Only lane 0's first card of the current page gets the completion callback,
					// so snapping is cleared once per snap.
					if (j==page * cardsOnScreenHorizontal && i==0) {
						myList [j].DOMoveX (tmpVector2.x, 0.5f).OnComplete (ableSnapping);
					}else{
						myList [j].DOMoveX (tmpVector2.x, 0.5f);
					}
				}
			}

			if (dir > 0) {
				
				for (int i = 0; i < lanes.Count; i++) {
					myList = lanes [i];
					for (int j = 0; j < myList.Count; j++) {

					// Compares against the current page's first card in the same lane; cards left
					// of it have their tween killed and jump two panel widths right.
					if (myList [j].position.x < myList [cardsOnScreenHorizontal*page].position.x) {
						tmpVector2 = myList [j].position;
						myList [j].DOKill ();
						tmpVector2.x += (parentRectTransform.rect.width*dir*2/aspect);
						myList [j].position = tmpVector2;
					}
							
				}
				}
			} else {
				// The next lines reduce to toBack = (page + 1) mod 3: page 1 gives toFront 0 and
				// toBack 2, page 0 gives toBack 1, and page 2 gives toBack 0.
				int toFront = page-1;
				int toBack = page-1;

				if (toFront >= 3) {
					toFront = 0;
				} else if (toFront < 0) {
					toFront = 2;
				}

				toBack = toFront + 2;
				if (toBack >= 3) {
					toBack = toBack - 3;
				} else if (toBack < 0) {
					toBack = 2;
				}

				for (int i = 0; i < lanes.Count; i++) {
					myList = lanes [i];
					// Kills the tweens of that whole block of cardsOnScreenHorizontal cards and
					// moves it two panel widths left, less spacing.x; cols must be at least 3 ×
					// cardsOnScreenHorizontal for these indices.
					for (int j = toBack*cardsOnScreenHorizontal; j < (toBack+1)*cardsOnScreenHorizontal; j++) {
							tmpVector2 = myList [j].position;
						myList [j].DOKill ();
							tmpVector2.x += (parentRectTransform.rect.width*dir*2/aspect-spacing.x);
							myList [j].position = tmpVector2;
							
				}
			}

			}

			currentSideScroll = dir;

			// page wraps within 0..2 (2 + 1 gives 0, 0 - 1 gives 2) before the callback lets
			// listeners read the new state.
			page+=dir;
			if (page >= 3) {
				page = 0;
			} else if (page < 0) {
				page = 2;
			}

			if (changePageCallback != null)
				changePageCallback ();

		}

		/// <summary>
		/// Resizes every card to cardWidth × cardHeight with its pivot at the bottom, stacks rows
		/// downward by card height, then recenters through centerCards; it indexes lanes by rows
		/// and cols, so both must still match how Start built them.
		/// </summary>
		internal void resetPositions ()
		{

			int id = 0;
			for (int i = 0; i < rows; i++) {

				for (int j = 0; j < cols; j++) {
					Vector2 pos = lanes [i] [j].transform.position;
					Vector2 localPos = lanes [i] [j].transform.localPosition;
					RectTransform tmpRect = lanes [i] [j].GetComponentInChildren<RectTransform> ();

					Vector2 pivotTmp=tmpRect.pivot;
					pivotTmp.y = 0;
					tmpRect.pivot = pivotTmp;
					tmpRect.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, cardWidth);

					tmpRect.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, cardHeight);


					pos.x = (cardWidth + spacing.x) * j/aspect;
		print(" - "+spacing.x);
					localPos.y = -tmpRect.rect.height * i;
					lanes [i] [j].transform.position = pos;
					lanes [i] [j].transform.localPosition = localPos;
					id++;

				}
			}
			currentSideScroll = 0;
			centerCards ();

		}

		private void updateCardPositions ()
		{
			Vector2 tmpVector2;
			if (velocity.x + velocity.y == 0)
				return;

		List<RectTransform> myList;
			if (horizontal) {
				for (int i = 0; i < lanes.Count; i++) {
					myList = lanes [i];
			
					// Scans from the end when moving right and from the start otherwise; a card
					// past twice the panel width on the right goes behind the lane's leftmost
					// card, and one past half a width on the left goes after the rightmost.
					if (velocity.x > 0) {
						for (int j = myList.Count - 1; j >= 0; j--) {
							tmpVector2 = myList [j].position;
							if (velocity.x > 0) {
								if (tmpVector2.x > parentPanel.rect.width * 2) {
									toBack (myList [j],i);	
								}
							} else if (velocity.x < 0) {
								if (tmpVector2.x < -parentPanel.rect.width/2) {
									toFront (myList [j],i);	
								}
							}
						}
				
					} else {
						for (int j = 0; j < myList.Count; j++) {
							tmpVector2 = myList [j].position;
							if (velocity.x > 0) {
								if (tmpVector2.x > parentPanel.rect.width * 2) {
									toBack (myList [j],i);	
								}
							} else if (velocity.x < 0) {
								if (tmpVector2.x < -parentPanel.rect.width/ 2) {
									toFront (myList [j],i);	
								}
							}
						}
					}
				}
			}
			if (vertical) {
				for (int i = 0; i < lanes.Count; i++) {
					myList = lanes [i];
					// Vertically a whole lane moves at once: a lane with a card above twice the
					// panel height goes below the lowest lane, and when moving down, a lane with a
					// card below y 0 goes above the highest.
					if (velocity.y > 0) {
						for (int j = myList.Count - 1; j >= 0; j--) {
							tmpVector2 = myList [j].position;
				
							if (velocity.y > 0) {
								if (tmpVector2.y > parentPanel.rect.height * 2) {
									toBottom (i);	
								}
							} else if (velocity.y < 0 && tmpVector2.y < 0) {
								toTop (i);	
						
							}
						}
					} else {
						for (int j = 0; j < myList.Count; j++) {
							tmpVector2 = myList [j].position;
				
							if (velocity.y > 0) {
								if (tmpVector2.y > parentPanel.rect.height * 2) {
									toBottom (i);	
								}
							} else if (velocity.y < 0 && tmpVector2.y < 0) {
								toTop (i);	
						
							}
						}

					}
				}
			}
		}

			
		private float getMinCardPositionHorizontal (int laneID)
		{
				// Sentinel returned unchanged for an empty lane.
				float min = 100000000;
				List<RectTransform> active = lanes [laneID];
				for (int i = 0; i < active.Count; i++) {
					if (active [i].position.x < min) {
						min = active [i].position.x;
					}
				}
				return min;
		}
		private float getMaxCardPositionHorizontal (int laneID)
		{
				float max = -100000000;
			List<RectTransform> active = lanes [laneID];
				for (int i = 0; i < active.Count; i++) {
					if (active [i].position.x > max) {
						max = active [i].position.x;
					}
				}
				return max;
		}

		public void toBack (RectTransform rect,int laneID)
		{
				float posX = getMinCardPositionHorizontal(laneID);
		Vector2 tmpVector2 = rect.position;
		// Example: leftmost x 100, cardWidth 250 and spacing.x 10 give 100 - 250 + 10 = -140.
		tmpVector2.x = posX-cardWidth+spacing.x;
		print ("TOBACK "+tmpVector2);
		rect.position =tmpVector2;

		}

		public void toFront (RectTransform rect,int laneID)
		{
				float posX = getMaxCardPositionHorizontal(laneID);
		Vector2 tmpVector2 = rect.position;
				// Mirror of toBack: a rightmost x of 100 with the same sizes gives 100 + 250 + 10
				// = 360.
				tmpVector2.x = posX + cardWidth+spacing.x;
		rect.position =tmpVector2;
		}

		public void toBottom (int laneID)
		{
				// Finds the lowest middle-column card across all lanes, minus spacing.y, and puts
				// every card of the given lane one cardHeight below it; cardList serves as scratch
				// here.
				float posY = 100000000;
				for (int i = 0; i < lanes.Count; i++) {
				int centerIndex = (int)Mathf.Floor (lanes [i].Count / 2);
						if (lanes [i] [centerIndex].position.y < posY) {
					posY = lanes [i] [centerIndex].position.y-spacing.y;
						}
				}
				cardList = lanes [laneID];
		Vector2 tmpVector2;
				for (int i = 0; i < cardList.Count; i++) {
						tmpVector2 = cardList [i].position;
						tmpVector2.y = posY - cardHeight;
						cardList [i].position = tmpVector2;
				}
		}

		public void toTop (int laneID)
		{
				// Mirror of toBottom: places the lane one cardHeight above the highest
				// middle-column card plus spacing.y.
				float posY = -100000000;
				for (int i = 0; i < lanes.Count; i++) {
				int centerIndex = (int)Mathf.Floor (lanes [i].Count / 2);
						

					if (lanes [i] [centerIndex].position.y > posY) {
						posY = lanes [i] [centerIndex].position.y+spacing.y;
						}
				}
				cardList = lanes [laneID];
		Vector2 tmpVector2;
				for (int i = 0; i < cardList.Count; i++) {
						tmpVector2 = cardList [i].position;
						tmpVector2.y = posY + cardHeight;
						cardList [i].position = tmpVector2;
				}
		}
}
