/*
 * Lays out a grid of card prefabs in rows ("lanes") under a panel, moves every card each frame by
 * a velocity, wraps cards that drift off one edge to the other end of their lane, and steps pages
 * from next/previous buttons. Start instantiates the cards and keeps them both flat in
 * cardPrefabList and per row in lanes. resetPositions and centerCards then place the cards, and
 * Update applies velocity, recycling and resize detection. The protected cardList field is a
 * shared cursor that most methods reassign to the lane they work on. snapPage reports page changes
 * through changePageCallback and leaves the step direction in currentSideScroll for the listener
 * to read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class CardsScroller : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {

	/// <summary>
	/// Size difference that triggers a relayout in Update; smaller differences are ignored, so tiny
	/// float changes don't rebuild the layout every frame.
	/// </summary>
	private const float recalculationSizeTrigger = 2f;

	/// <summary>
	/// Added to every card's world position each frame; it decays toward zero only when snap is
	/// off.
	/// </summary>
	public Vector2 velocity = new Vector2 ();
	public int rows = 1;
	public int cols = 10;

	public int cardsOnScreenHorizontal = 4;
	public int cardsOnScreenVertical = 4;
	public Vector2 spacing = new Vector2 ();
	public Vector2 plusPosition = new Vector2 ();

	public  GameObject cardPrefab;
	public List<GameObject> cardPrefabList;
	public RectTransform parentPanel;
	public RectTransform parentRectTransform;
	public ScrollRect scroll;

	public bool horizontal = true;
	public bool vertical = true;
	public bool snap = false;

	/// <summary>
	/// One list per row, each holding that row's cards in column order; that index sets each card's
	/// x spacing.
	/// </summary>
	protected List<List<RectTransform>> lanes = new List<List<RectTransform>>();
	protected List<RectTransform> cardList = null;

	protected float cardWidth;
	protected float cardHeight;

	public int page = 0;
	protected bool snapping = false;

	public System.Action changePageCallback;
	public int currentSideScroll = 0;
	public bool blockDrag = false;

	private int VIRTUAL_WIDTH;
	private int VIRTUAL_HEIGHT = 1536;

	/// <summary>
	/// Ratio of the 1536 reference height to the real screen height; world x offsets are divided by
	/// it. Example: Screen.height 768 gives 1536/768 = 2.
	/// </summary>
	private float aspect;

	public Button nextButton;
	public Button prevButton;

	/// <summary>
	/// Makes Start build the cards only once, whether ForceStart or Unity calls it first.
	/// </summary>
	private bool wasStarted = false;

	// Use this for initialization
	void Start () {
		if (wasStarted) return;
		wasStarted = true;
		aspect = (float)VIRTUAL_HEIGHT / Screen.height; 
		VIRTUAL_WIDTH = (int)((float)Screen.width * aspect);

		// Example: an 800-wide parent with 4 cards across and spacing.x 10 gives 800/4 + 10 = 210;
		// spacing.x is added again between cards when they are positioned.
		cardWidth = parentRectTransform.rect.width/cardsOnScreenHorizontal + spacing.x;
		cardHeight = parentRectTransform.rect.height/cardsOnScreenVertical - spacing.y;

		// Filled row by row (row 0 columns 0..cols-1, then row 1), an order FlagSelectionScreen
		// relies on when it pairs cards.
		cardPrefabList = new List<GameObject>();

		for(int a=0;a<rows;a++){
			List<RectTransform> cL = new List<RectTransform>();
			for (int i = 0; i < cols; i++) {			
				GameObject c = GameObject.Instantiate (cardPrefab, Vector3.zero, Quaternion.identity);
				cardPrefabList.Add(c);
				// Passing false keeps the prefab's local values instead of preserving its world
				// position under the new parent.
				c.transform.SetParent (parentPanel.transform,false);
				RectTransform r = c.GetComponentInChildren<RectTransform> ();
				r.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal,cardWidth);
				r.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, cardHeight);
				Vector2 pos = c.transform.position;
				// Provisional placement only; the resetPositions call at the end of Start replaces
				// both x and y.
				pos.x = (cardWidth+spacing.x)*i / aspect;
				c.transform.position = pos;

				Vector2 localPos = c.transform.localPosition;
				localPos.y =   parentRectTransform.rect.height - ((cardHeight * 1.5f) + spacing.y) -( cardHeight * a + plusPosition.y);
				c.transform.localPosition = localPos;
				cL.Add (r);
			}
			lanes.Add (cL);
		}
		if (nextButton != null) {
			// snapPage(false) gives a page step of +1, so this button moves forward.
			nextButton.onClick.AddListener (() => { 
				Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
				this.snapPage (false);
			});
		}


		if (prevButton != null) {
			prevButton.onClick.AddListener (() => { 
				Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
				this.snapPage (true);
			});
		}
		resetPositions ();
	}

	/// <summary>
	/// Lets another component build the cards before Unity's own Start; the wasStarted guard turns
	/// the later call into a no-op.
	/// </summary>
	public void ForceStart(){
		Start ();
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (!snap || snapping || blockDrag)
			return;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{ }
	public void OnDrag(PointerEventData eventData)
	{ }

	/// <summary>
	/// Spaces each lane's cards one step (cardWidth + spacing.x) apart, so the first
	/// cardsOnScreenHorizontal cards sit symmetric around local x 0. Example: with 4 on screen,
	/// minX = -1.5 steps, giving -1.5, -0.5, 0.5 and 1.5 steps, and further cards continue at 2.5,
	/// 3.5 and so on.
	/// </summary>
	public void centerCards(){
		Vector2 pos;
		float halfWidth = (cardsOnScreenHorizontal * 0.5f);
		float minX = -(cardWidth+spacing.x) * (halfWidth - 0.5f);
		for (int a = 0; a < lanes.Count; a++) {
			cardList = lanes [a];
			for (int i = 0; i < cardList.Count; i++) {
				pos =  cardList [i].localPosition;
				pos.x = (minX+( (cardWidth+spacing.x) *  i));
				cardList [i].localPosition = pos;
			}
		}
	}

	// Update is called once per frame
	void Update () {
		// Velocity moves the cards in world space even when snap is on; only the recycling and
		// decay below depend on snap.
		for (int a = 0; a < lanes.Count; a++) {
			cardList = lanes [a];
			for (int i = 0; i < cardList.Count; i++) {
				Vector2 pos = cardList [i].position;
				pos = pos + velocity;
				cardList [i].position = pos;
			}
		}

		if (!snap)
		{
			updateCardPositions ();
			// Lerp toward 0 with decelerationRate as t keeps (1 - t) of the speed each frame.
			// Example: 0.135 leaves 86.5%.
			velocity.x = Mathf.Lerp (velocity.x, 0f, scroll.decelerationRate);
			velocity.y = Mathf.Lerp (velocity.y, 0f, scroll.decelerationRate);
		}

		//VerifyScreenResize
		float realCardSizeX = parentRectTransform.rect.width /cardsOnScreenHorizontal + spacing.x;
		float realCardSizeY = parentRectTransform.rect.height / cardsOnScreenVertical - spacing.y;
		if(Mathf.Abs(realCardSizeX - cardWidth) > recalculationSizeTrigger || Mathf.Abs(realCardSizeY - cardHeight) > recalculationSizeTrigger){
			cardWidth = realCardSizeX;
			cardHeight = realCardSizeY;
			resetPositions();
		}

	}

	private void ableSnapping()
	{
		snapping = false;
	}

	public void snapPage(bool front) {
		
		// Ignored when snap is off, while a snap is running, or when blockDrag is set.
		if (!snap || snapping || blockDrag)
			return;
		snapping = true;

		// front = true steps back (-1) and false steps forward (+1); currentSideScroll keeps the
		// step for the callback to read.
		int pageStep = front ? -1 : 1;

		currentSideScroll = pageStep;
		page += pageStep;
		// The page wraps within 0..2: from 2, forward goes to 0, and from 0, back goes to 2.
		if (page >= 3) {
			page = 0;
		} else if (page < 0) {
			page = 2;
		}
		// snapping is cleared again before the callback runs, so the next button press is accepted
		// at once.
		ableSnapping();

		if (changePageCallback != null) {
			changePageCallback ();
		}
		return;

	}

	/// <summary>
	/// Resizes every card, sets its pivot y to 0 and stacks the lanes downward one card height
	/// apart (lane a at local y -height*a). It then sets currentSideScroll to 0 and lets
	/// centerCards replace the x values.
	/// </summary>
	internal void resetPositions(){
		int i = 0;
		for (int a = 0; a < lanes.Count; a++) {
			cardList = lanes [a];
			for (i = 0; i < cardList.Count; i++) {
				Vector2 pos = cardList [i].transform.position;
				Vector2 localPos = cardList [i].transform.localPosition;
				RectTransform r = cardList [i].GetComponentInChildren<RectTransform> ();
				Vector2 pivot = r.pivot;
				pivot.y = 0f;
				r.pivot = pivot;
				r.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal,cardWidth);
				r.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, cardHeight);
				pos.x = (cardWidth+spacing.x)*i / aspect;
				localPos.y = -r.rect.height * a;
				cardList [i].transform.position = pos;
				cardList [i].transform.localPosition = localPos;
			}

		}
		currentSideScroll = 0;
		centerCards();
	}

	private void updateCardPositions(){
		// Recycling stops once the combined speed drops below 0.1.
		if(System.Math.Abs(velocity.x) + System.Math.Abs(velocity.y) < 0.1f) return;
		if (horizontal) {
			for (int a = 0; a < lanes.Count; a++) {
				cardList = lanes [a];
				// Moving right, a card beyond twice the panel width goes behind the leftmost card;
				// moving left, a card beyond minus half the panel width goes after the rightmost
				// one. toBack and toFront reassign cardList to lanes[a], the list being walked, so
				// the loop stays on this lane.
				if (velocity.x > 0) {
					for (int i = cardList.Count-1; i >= 0; i--) {
						Vector2 pos = cardList [i].position;
						if (velocity.x > 0) {
							if (pos.x > parentPanel.rect.width * 2) {
								toBack (cardList [i],a);
							}
						} else if (velocity.x < 0) {
							if (pos.x < -parentPanel.rect.width / 2) {
								toFront (cardList [i],a);
							}
						}
					}
				} else {
					for (int i = 0; i < cardList.Count; i++) {
						Vector2 pos = cardList [i].position;
						if (velocity.x > 0) {
							if (pos.x > parentPanel.rect.width * 2) {
								toBack (cardList [i],a);
							}
						} else if (velocity.x < 0) {
							if (pos.x < -parentPanel.rect.width / 2) {
								toFront (cardList [i],a);
							}
						}
					}
				}
			}
		}
		// Vertical recycling moves a whole lane rather than one card: above twice the panel height
		// the lane goes below the others, and below world y 0 it goes above them.
		if (vertical) {
			for (int a = 0; a < lanes.Count; a++) {
				cardList = lanes [a];
				if (velocity.y > 0) {
					for (int i = cardList.Count-1; i >= 0; i--) {
						Vector2 pos = cardList [i].position;
						if (velocity.y > 0) {
							if (pos.y > parentPanel.rect.height * 2) {
								toBottom (a);
							}
						} else if (velocity.y < 0) {
							if (pos.y < 0 ) {
								toTop (a);
							}
						}
					}
				} else {
					for (int i = 0; i < cardList.Count; i++) {
						Vector2 pos = cardList [i].position;
						if (velocity.y > 0) {
							if (pos.y > parentPanel.rect.height * 2) {
								toBottom (a);
							}
						} else if (velocity.y < 0) {
							if (pos.y < 0 ) {
								toTop (a);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the next/previous buttons, skipping any that is not assigned.
	/// </summary>
	internal void EnableControllers(){
		if (nextButton != null) {
			nextButton.gameObject.SetActive (true);
		}
		if (prevButton != null) {
			prevButton.gameObject.SetActive (true);
		}
	}

	internal void DisableControllers(){
		if (nextButton != null) {
			nextButton.gameObject.SetActive (false);
		}
		if (prevButton != null) {
			prevButton.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Returns the smallest world x in the lane, or the 100000000 starting value if the lane is
	/// empty; it also points cardList at that lane.
	/// </summary>
	private float getMinCardPositionHorizontal(int laneID)
	{
		float minPosition = 100000000f;

		cardList = lanes [laneID];

		for (int i = 0; i < cardList.Count; i++)
		{
			if (cardList[i].position.x < minPosition)
			{
				minPosition = cardList[i].position.x;
			}
		}

		return minPosition;
	}

	/// <summary>
	/// Mirror of the minimum search: returns the largest world x, or -100000000 for an empty lane,
	/// and points cardList at that lane.
	/// </summary>
	private float getMaxCardPositionHorizontal(int laneID)
	{
		float maxPosition = -100000000f;
		cardList = lanes [laneID];
		for (int i = 0; i < cardList.Count; i++)
		{
			if (cardList[i].position.x > maxPosition)
			{
				maxPosition = cardList[i].position.x;
			}
		}

		return maxPosition;
	}

	/// <summary>
	/// Places the card one card width left of the leftmost card, shifted by spacing.x. Example:
	/// leftmost at 100, cardWidth 210 and spacing.x 10 give 100 - 210 + 10 = -100.
	/// </summary>
	public void toBack(RectTransform rect, int laneID)
	{
		float lastPosition = getMinCardPositionHorizontal(laneID);

		Vector2 pos = rect.position;
		pos.x = lastPosition - cardWidth + spacing.x;
		rect.position = pos;
	}

	/// <summary>
	/// Example: rightmost at 900, cardWidth 210 and spacing.x 10 put the card at 900 + 210 + 10 =
	/// 1120.
	/// </summary>
	public void toFront(RectTransform rect, int laneID)
	{
		float maxPosition = getMaxCardPositionHorizontal(laneID);

		Vector2 pos = rect.position;
		pos.x = maxPosition + cardWidth +spacing.x;
		rect.position = pos;
	}

	/// <summary>
	/// Takes each lane's middle card (index Count/2) as that lane's height and finds the lowest,
	/// less spacing.y. Every card of laneID then moves one cardHeight below that. Every lane needs
	/// at least one card for the index to exist.
	/// </summary>
	public void toBottom(int laneID)
	{
		float minPosition = 100000000f;
		for (int a = 0; a < lanes.Count; a++) {
			if (lanes[a][(int)Mathf.Floor((float)(lanes[a].Count/2))].position.y < minPosition)
			{
				minPosition = lanes[a][(int)Mathf.Floor((float)(lanes[a].Count/2))].position.y - spacing.y;
			}
		}
		cardList = lanes [laneID];
		for (int i = 0; i < cardList.Count; i++)
		{
			Vector2 newPosition =  cardList [i].position;

			newPosition.y = minPosition - cardHeight;
			cardList [i].position = newPosition;
		}
	}

	/// <summary>
	/// Mirror of toBottom: finds the highest middle card plus spacing.y and moves every card of
	/// laneID one cardHeight above it.
	/// </summary>
	public void toTop(int laneID)
	{
		float maxPosition = -100000000f;
		for (int a = 0; a < lanes.Count; a++) {
			if (lanes[a][(int)Mathf.Floor((float)(lanes[a].Count/2))].position.y > maxPosition)
			{
				maxPosition = lanes[a][(int)Mathf.Floor((float)(lanes[a].Count/2))].position.y + spacing.y;
			}
		}
		cardList = lanes [laneID];
		for (int i = 0; i < cardList.Count; i++)
		{
			Vector2 newPosition =  cardList [i].position;

			newPosition.y = maxPosition + cardHeight;
			cardList [i].position = newPosition;
		}
	}
}
