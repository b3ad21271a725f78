/*
 * Makes the attached Button open the detail view of the current player's clan. The click listener
 * is added only once the player profile is ready and is removed on disable. Each click fetches the
 * clan ID asynchronously and passes it to ClanSystem.LoadClanView with ClanView.Detail.
 */
using UnityEngine;
using UnityEngine.UI;

using Zenject;

namespace Selrolor.Social.Clans
{
    [RequireComponent(typeof(Button))]
    public class PlayerClanDetailLoadButton : MonoBehaviour
    {
        private Button button;

        [Inject]
        private ICurrentPlayerInfoGetter PlayerInfoGetter { get; set; }

        private void Awake()
        {
            button = GetComponent<Button>(); 
        }

        private void OnEnable()
        {
            if (PlayerInfoGetter.IsPlayerProfileReady()) {
                OnPlayerProfileLoaded();
            }
            else {
                PlayerInfoGetter.LoadPlayerProfile(OnPlayerProfileLoaded);
            }
        }

        /// <summary>
        /// Every enable adds the listener once and OnDisable removes it, so enable and disable
        /// cycles do not stack click handlers.
        /// </summary>
        private void OnPlayerProfileLoaded()
        {
            button.onClick.AddListener(LoadPlayerClanDetail);
        }

        protected void OnDisable()
        {
            button.onClick.RemoveListener(LoadPlayerClanDetail);
        }

        private void LoadPlayerClanDetail()
        {
            PlayerInfoGetter.GetCurrentPlayerClanID((_clanID, _isSuccessful) =>
            {
                if (!_isSuccessful)
                {
                    Debug.LogError("The ClanID couldn't be retrieved!!");
                    return;
                }

                ClanSystem.LoadClanView(ClanView.Detail, true, _clanID);
            });
        }
    }
}
