using UnityEngine;
using Zenject;

using Selrolor.Social.Clans;
using Selrolor.UI;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// Binds what the clan views' [Inject] members expect: the current player, the clans' info, the error popup.
    /// </summary>
    public class ClansInstaller : MonoBehaviour
    {
        [SerializeField]
        private PopupFadingAnimation errorPopup;

        public void InstallBindings(DiContainer container)
        {
            container.Bind<ICurrentPlayerInfoGetter>().To<CurrentPlayerInfoGetter>().AsSingle();
            container.Bind<IClanInfoGetter>().To<ClanInfoGetter>().AsSingle();
            container.Bind<IPopup>().FromInstance(errorPopup);
        }
    }
}
