/*
 * Runs a horizontal paged panel. Build lines up the contents pages one screen width apart and
 * gives each page a SliderButton controller, reused from placedControllers or instantiated. It
 * then widens this panel to fit and moves the pages under parentPanel. After the build, Update
 * runs each frame: while the pointer is up it eases the panel toward currentRect, and otherwise it
 * works out currentRect from the panel's position. It then enables only the current page's
 * controller and slides the optional background. The panel's RectTransform is fetched only inside
 * Build, so Build must run before GoTo, Reset or DestroyContents.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class DraggedPanelBKP : MonoBehaviour
{

	private enum PointerState : int
	{
		DOWN = 0,
		UP
	}

	public List<RectTransform> contents;
	public bool snapping = true;
    /// <summary>
    /// A non-forced GoTo clears this while snapping is on, and completeGoTo sets it again when the
    /// tween ends, so snap does not fight the tween.
    /// </summary>
    private bool auxSnapping = true;
    public bool autoBuild = true;
	/// <summary>
	/// Pages listed here get subScrollPrefab as their controller and are never snapped.
	/// </summary>
	public RectTransform[] contentsScroll;
	/// <summary>
	/// Used only when its length equals contents.Count; in that case no controllers are
	/// instantiated.
	/// </summary>
	public RectTransform[] placedControllers;

	public RectTransform background;

	/// <summary>
	/// Total strip width, one Screen.width per page; it sizes the panel and scales the background
	/// progress.
	/// </summary>
	private float maxWidth;

	public Transform parentPanel;
	/// <summary>
	/// x is added before every button, and width is also added between neighbouring buttons.
	/// </summary>
	public Rect buttonsMargin;
	public Transform controllersContainer;
	public GameObject buttonPrefab;
	public GameObject subScrollPrefab;

	/// <summary>
	/// When set, Build appends twelve instances of this prefab as pages.
	/// </summary>
	public GameObject testeContent;
	public int initContentID;
	public bool centerControllers;

	/// <summary>
	/// Background end points: half the background's scaled width in from the left and right screen
	/// edges, at mid height.
	/// </summary>
	private Vector3 minPosition;
	private Vector3 maxPosition;

	private ScrollRect scroll;
	private RectTransform rect;
	private List<SliderButton> sliderButtons;
	private RectTransform currentRect;
	private PointerState pointerState;
	/// <summary>
	/// Lets a fling change the page at most once per drag; OnBeginDrag clears it.
	/// </summary>
	private bool snapChanged;

	void Start()
	{
		pointerState = PointerState.UP;
		scroll = GetComponentInParent<ScrollRect>();

		if (contents.Count > 0 && initContentID >= 0)
			currentRect = contents[initContentID];

		if (autoBuild)
			Build ();
	}

	// destroy all contents elements and set draggedPanel to default
	public void DestroyContents(){

        // Destroy takes effect at the end of the frame, so the children still exist until then.
        // Clearing isBuilt lets Build run again.
        foreach (Transform t in parentPanel.transform)
			Destroy(t.gameObject);

		foreach (Transform t in controllersContainer.transform)
			Destroy(t.gameObject);

		sliderButtons = new List<SliderButton> ();
		contents = new List<RectTransform> ();
		maxWidth = 0;

		isBuilt = false;

		//reset scroll position
		Vector2 p = rect.position;
		p.x = 0;
		rect.position = p;
	} 

	// reset the control states
    public void Reset(int id = -1)
    {
		if(sliderButtons != null){
            foreach (var slider in sliderButtons)
            {
                slider.Reset();
            }
        }

		if(id >= 0)
			GoTo (id, 0, true );
		else
			GoTo (0, 0, true );
		
        if (contents.Count > 0)
        {
			
            if (id >= 0)
                currentRect = contents[id];
            else
                currentRect = contents[0];
        }

		updateControllerButtons ();
    }

	//set the panel, all contents and controllers
    public void Build()
    {
		// prevent duplicate build
		if (isBuilt)
			return;

		isBuilt = true;

		GameObject controllerPrefab = buttonPrefab;

        GameObject lastButton = null;
        sliderButtons = new List<SliderButton>();

		if (testeContent != null) {
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
			addDynamicContent (testeContent);
		}
			

		bool placed = false;
		// Pre-placed controllers get their index and are enabled, and placed then stops the loop
		// below from instantiating more.
		if(placedControllers != null &&  placedControllers.Length == contents.Count)
        {
            for (int i = 0; i < placedControllers.Length; i++)
            {
                SliderButton sb = placedControllers[i].GetComponent<SliderButton>();
                sb.Build(i, this);
				sb.Enable();
                sliderButtons.Add(sb);
            }
            placed = true;
        }

		Debug.Log (Screen.width);
		Debug.Log (Screen.currentResolution.width);

        for (int i = 0; i < contents.Count; i++)
        {
			// Page i is centred at i * Screen.width + Screen.width / 2, with integer halving: at a
			// width of 1080, pages sit at 540, 1620 and 2700, and maxWidth ends at 3240.
			Vector2 pos = contents[i].transform.position; 
			pos.x = maxWidth + Screen.width / 2;
			maxWidth += Screen.width;

			contents[i].transform.position = pos; 

			if (!placed) //se foi colocado manualmente n precisa criar os botoes
            {
				//verifica se quem sera carregado eh um scroll
				if (wantScroll (contents [i]) && subScrollPrefab != null) {
					controllerPrefab = subScrollPrefab;
				} else {
					controllerPrefab = buttonPrefab;
				}

				if (controllerPrefab != null)
				{
					var cont = controllersContainer.GetComponent<RectTransform> ();
					// Button x positions start from the container's position, so a left pivot
					// makes the first button start at the container's left edge.
					if (cont .pivot.x != 0) {
						Debug.Log ("controllersContainer pivot.x is different then 0, maybe something weird will be happen");
						cont .pivot = new Vector2 (0, 0.5f);
					}

					GameObject controller =  Instantiate (controllerPrefab, new Vector3(), Quaternion.identity) as GameObject;
					controller.transform.SetParent (controllersContainer);

					var rect = controller.GetComponent<RectTransform>();
					var sb = controller.GetComponent<SliderButton>();
					sb.Build(i, this);

					Vector2 position = controllersContainer.transform.position;

					if (lastButton != null) {
						var rectC = lastButton.GetComponent<RectTransform>();
						// Each centre sits after the previous one by half of each width plus both
						// margins: for widths of 100, margin x 10 and margin width 20, the centres
						// fall at container x + 60 and + 190.
						position.x =  lastButton.transform.position.x + rectC.rect.width / 2 + buttonsMargin.width + rect.rect.width / 2 + buttonsMargin.x;
					} else {
						position.x += rect.rect.width / 2 + buttonsMargin.x;
					}

					controller.transform.position = position;

					sb.Enable();

					sliderButtons.Add(sb);
					lastButton = controller;
				}
				
            }

        }

		if (centerControllers)
			centerButtons ();

		//iniciar o background
		initBackground ();

		//Passa todos os conteudos para o painel pai
        foreach (RectTransform rect in contents)
        {
            rect.transform.SetParent(parentPanel);
        }


    }


	// create or ovveride a panel
	public GameObject addDynamicContent(GameObject prefab)
	{
		// The page is sized to the screen and only appended to contents; Build positions and
		// reparents it. Call this before Build, or after DestroyContents, or the page is left out
		// of the layout.
		GameObject overlay =  Instantiate (prefab, new Vector2(), Quaternion.identity) as GameObject;

		var rect = overlay.GetComponent<RectTransform> ();

		rect.sizeDelta = new Vector2 (Screen.width, Screen.height);

		var pos = rect.anchoredPosition;
		pos.y = Screen.height *rect.pivot.y;

		rect.anchoredPosition = pos;

		contents.Add (rect);


		return overlay;
	}

	//centraliza os buttons da UI se for o caso
	private void centerButtons()
	{
		
		RectTransform rect;
		float containersWidth = controllersContainer.GetComponent<RectTransform> ().rect.width / 2;
		float buttonsWidth = 0;

		//pega o tamanho total de todos controllers, com a medida para o ultimo n
		for (int i = 0; i < sliderButtons.Count; i++) {
			rect = sliderButtons [i].GetComponent<RectTransform> ();
			buttonsWidth += rect.rect.width + buttonsMargin.width;
		}

		//retira o ultimo margin
		buttonsWidth -= buttonsMargin.width;

		//reposiciona controllers
		for (int i = 0; i < sliderButtons.Count; i++) {
			rect = sliderButtons [i].GetComponent<RectTransform> ();
			Vector2 pos = rect.position;

			// Every controller shifts by half the container width minus half the total button
			// width: a 600-wide container with two 100-wide buttons and a gap of 20 gives 300 -
			// 110 = 190.
			pos.x += containersWidth - buttonsWidth / 2;

			sliderButtons [i].transform.position = pos;
		}
	}

	//iniciar o panel background
	private void initBackground()
	{
		if (background != null) {
			minPosition = new Vector2 (background.rect.width * background.transform.localScale.x / 2, Screen.height / 2);
			maxPosition = new Vector2 (Screen.width - background.rect.width * background.transform.localScale.x / 2, Screen.height / 2);
			background.transform.position = minPosition;
		}

		rect = GetComponent<RectTransform> ();

		Rect r = rect.rect;
		r.width = rect.rect.width * 2;

		Vector2 sizeDelta = rect.sizeDelta;
		sizeDelta.x = maxWidth;
		rect.sizeDelta = sizeDelta;

		// GoTo, snap and getCurrentContent use -rect.position.x as the scroll offset, which
		// matches a left pivot.
		if (rect.pivot.x != 0) {
			Debug.Log ("main panel pivot.x is different then 0, maybe something weird will be happen");
			rect.pivot = new Vector2 (0, 0.5f);
		}
	}

	public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
	{
		pointerState = PointerState.UP;
	}

	public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
	{
		snapChanged = false;
		pointerState = PointerState.DOWN;
	}

	//retorna o id de um rect
	private int getContentID(RectTransform target)
	{
		int id = -1;

		for (int i = 0; i < contents.Count; i++) {
			if (contents[i] == target)
				id = i;
		}

		return id;
	}

	//retornar se o content eh um scroll
	private bool wantScroll(RectTransform target){
		if (contentsScroll == null || contentsScroll.Length <= 0)
			return false;

		foreach (RectTransform rt in contentsScroll) {
			if (rt == target)
				return true;
		}
		return false;
	}

	//vai para o elemento
	public void GoToElement(RectTransform element)
	{
		GoTo (getContentID(element));
	}

	// vai para um rect
	public void GoTo(int id, float percent = 0, bool force = false)
	{
		if (contents == null || contents.Count <= 0)
			return;
		
		if (snapping && !force)
		{
			auxSnapping = false;
		}
			
		currentRect = contents [id];

		Vector2 finalPosition = rect.position;
		// Moves the panel so the page's left edge meets the screen's left edge, plus percent of
		// the page's width beyond one screen. With rect at 0, page 1 centred at 1620 and width and
		// screen both 1080, x becomes -|0 - 1620 + 540| = -1080.
		finalPosition.x = -Mathf.Abs(finalPosition.x - contents [id].transform.position.x + (contents [id].rect.width) / 2 -  percent * (contents [id].rect.width - Screen.width));

		// A non-forced move tweens for half a second and turns snapping back on through
		// completeGoTo.
		if (force)
			rect.position = finalPosition;
		else
			rect.DOMove (finalPosition, 0.5f).OnComplete (completeGoTo);

	}

    public void completeGoTo() {
        auxSnapping = true;
    }

	//pegar o conteudo atual, em baseado da posisao do drag
	float scrollPosition;
	float contentPosition;
	public void getCurrentContent()
	{
		if( contents == null || contents.Count <= 0)
			return;
		
		//verifica se eh o maior onde conteudo esta posicionado sendo menor que o scroll
		scrollPosition = 0;
		contentPosition = 0;
		for (int i = 0; i < contents.Count; i++) {
			
			contentPosition = (contents[i].transform.position.x - (contents[i].rect.width) / 2) - rect.position.x - (Screen.width / 2);
			scrollPosition = -rect.position.x;

			// The test reduces to the page's left edge being at or left of Screen.width / 2. The
			// last page that passes becomes current.
			if (contentPosition <= scrollPosition) { 

				currentRect = contents [i];
			}
		}
	}

	//atualiza a porcentagem de preenchimento dos controllers
    private void updateControllerButtons()
    {
        if (sliderButtons != null && sliderButtons.Count > 0)
        {
            // Pairs pages and controllers by index every frame. SliderButton's currentState keeps
            // repeated Enable and Disable calls from restarting effects.
            for (int i = 0; i < contents.Count && i < sliderButtons.Count; i++)
            {
                if (contents[i] == currentRect)
                {
					if (sliderButtons [i].scrollable) {
					
						if (!sliderButtons[i].moving)
	                    {
	                        contentPosition = (contents[i].transform.position.x - (contents[i].rect.width) / 2) - rect.position.x;
	                        scrollPosition = -rect.position.x;

	                        float contentSize = contentPosition + contents[i].rect.width - Screen.width;

	                        // The divisor reduces to page width minus Screen.width, which gives
	                        // the fraction of that overflow already scrolled. A 2160-wide page on
	                        // a 1080 screen, halfway through, gives 0.5.
	                        sliderButtons[i].UpdateContentValue((scrollPosition - contentPosition) / (contentSize - contentPosition));
	                    }
					}

					sliderButtons[i].Enable();
                }
                else
                {
                    sliderButtons[i].Disable();
                }


            }

        }
    }

	//controla o static scroll panel
	private void snap()
	{
		// Scroll pages and a missing current page are left where they are.
		if (wantScroll (currentRect) || currentRect == null)
			return;
		
		//pega se foi mudança de tela
		if (!snapChanged) {
			// A fling faster than half the screen width per second moves one page: rightward
			// velocity goes back and leftward goes forward, clamped to the first and last page.
			if (Mathf.Abs (scroll.velocity.x) > Screen.width / 2) {
				int fator = 1;
				if (scroll.velocity.x > 0)
					fator = -1;

				int id = getContentID (currentRect) + fator;

				if (id < 0)
					id = 0;
				else if (id >= contents.Count)
					id = contents.Count - 1;

				currentRect = contents [id];
				snapChanged = true;
			}
		}


		Vector2 finalPosition = rect.position;
		finalPosition.y = 0;
		finalPosition.x = -Mathf.Abs (finalPosition.x - currentRect.transform.position.x + (currentRect.rect.width) / 2) - (Screen.width / 2);
		// Each frame covers a Time.deltaTime * 12 share of the remaining distance, about a fifth
		// at 60 fps.
		rect.localPosition = Vector3.Lerp (rect.localPosition, finalPosition, Time.deltaTime * 12);

	}

    /// <summary>
    /// Build sets this at its start and DestroyContents clears it; Update does nothing while it is
    /// false.
    /// </summary>
    public bool isBuilt = false;
	void Update()
	{
        // Wait for builded
        if (!isBuilt)
            return;
        
		// calcula a posicao percentual que o panel se encontra
		float percent =  Mathf.Abs( (transform.position.x - Screen.width + minPosition.x) / maxWidth);
		// percent is the panel's travel over maxWidth, clamped to 0..1. It places the background
		// linearly between minPosition and maxPosition.
		if (percent > 1)
			percent = 1;
		else if (percent < 0)
			percent = 0;

		//libera o snapping CLEAN vs FULL
		if (pointerState == PointerState.UP && snapping && auxSnapping) {
			snap ();
		} else {
			getCurrentContent ();
		}

		updateControllerButtons ();

		if (background == null)
			return;
		
		//atualiza a posicao do panel background
		Vector2 backgroundPos = background.transform.position;
		backgroundPos.x = (maxPosition.x - minPosition.x) * percent + minPosition.x;
		background.transform.position = backgroundPos;
	}
}
