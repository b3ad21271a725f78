/*
 * Empty sample MonoBehaviour in the scroll samples namespace.
 */
using UnityEngine;


namespace Selrolor.UI.Samples
{
    public class ScrollerController : MonoBehaviour
    {
    }
}
