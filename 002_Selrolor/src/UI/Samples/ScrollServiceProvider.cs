/*
 * Sample class declaring IServiceListDataProvider with no members of its own.
 */
using UnityEngine;

namespace Selrolor.UI.Samples
{
    public class ScrollServiceProvider : IServiceListDataProvider
    {
    }
}
