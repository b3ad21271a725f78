/*
 * Sample scroll element view whose SetData casts the incoming data to ElementData with as.
 */
using Selrolor.UI;
using UnityEngine;

namespace Selrolor.UI.Samples
{
    public class ElementView : BScrollElementView
    {
        public override void SetData(IGetNumber _data)
        {
            ElementData data = _data as ElementData;
        }
    }
}
