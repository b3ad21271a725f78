using UnityEngine;
using Selrolor.Social;

namespace Selrolor.UI.Samples
{
    public partial class ElementData : IGetNumber
    {
    }
}
