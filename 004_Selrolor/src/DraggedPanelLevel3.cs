using UnityEngine;
using UnityEngine.UI;


public class DraggedPanelLevel3 : DraggedPanel
{

    // Use this for initialization
    void Start()
    {
		
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Logs the snapped index and returns the base result unchanged.
    /// </summary>
    public override int Snap()
    {
        int index = base.Snap();
        print("SNAP - " + index);
        return index;
    }
}
