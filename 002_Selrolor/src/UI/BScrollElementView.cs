/*
 * Abstract base for scroll element views that receive an IGetNumber item through SetData.
 */
using UnityEngine;

namespace Selrolor.UI
{
    public abstract class BScrollElementView : MonoBehaviour
    {        
        public abstract void SetData(IGetNumber _data);       
    }
}
