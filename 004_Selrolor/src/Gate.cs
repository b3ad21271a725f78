/*
 * Unity component that pairs a gate's data with its local x/y position, captured once in Start;
 * Position, GetPosition and ToString all read that cached value, while the type and finish-line
 * flag come from Data.StaticData.
 */
using UnityEngine;

public class Gate :  MonoBehaviour {
    public EtapeGateData Data;

	public GameObject AdvertisementLeftParent;
	public GameObject AdvertisementRightParent;

	public GameObject TourDeFranceMountainAssetsParent;
	public GameObject LaVueltaMountainAssetsParent;
	
	/// <summary>
	/// Stays (0,0) until Start has run; later moves of the transform are not reflected here.
	/// </summary>
	private Vector2 positionCache;
	
	// Use this for initialization.
	private void Start () {
		positionCache = new Vector2(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y);
    }

	 public override string ToString()
    {
       return  "Gate: " + base.ToString()
               + "\nPosition: " + positionCache.x + "," + positionCache.y
               + "\nType: " + Data.StaticData.Type
               + "\nFinishing Line: " + Data.StaticData.IsFinishLine;
  
    }


    public bool IsFinishingLine()
    {
        return Data.StaticData.IsFinishLine;    
    }
        

    public Vector2 Position 
	{
		get
		{
			return positionCache;
		}
		private set
		{
			
		}
	}
	
	public Vector2 GetPosition()
	{
		return positionCache;
	}
}
