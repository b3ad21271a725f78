/*
 * Shows, hides or restyles UI depending on whether the current player belongs to a clan, then
 * removes its own GameObject. On enable it waits for the player profile, loading it if needed, and
 * then asks for the clan ID asynchronously. Before that request it may clear cached clan data when
 * the shared ClanSystem.refreshClanCachedData flag is set. A clan ID other than String.Empty
 * counts as membership. In that case the target GameObject and component get activate; otherwise
 * they get !activate. With changeSprites on, the image and text switch between the active and
 * deactive sprite and colour.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Zenject;

using Selrolor.UI;

namespace Selrolor.Social.Clans
{
    public class ConditionalOnPlayerInAClanActivation : MonoBehaviour
    {
        [SerializeField]
        private GameObject gameObjectToHandle;

        [SerializeField]
        private MonoBehaviour componentToActivate;

        [SerializeField]
        private bool activate;

        [SerializeField]
        private bool changeSprites;

        [SerializeField]
        private Image imageToChange;

        [SerializeField]
        private TextMeshProUGUI textToChange;

        [SerializeField]
        private Color deactiveColor;

        [SerializeField]
        private Color activeColor;

        [SerializeField]
        private Sprite activeSprite;

        [SerializeField]
        private Sprite deactiveSprite;

        [Inject]
        private ICurrentPlayerInfoGetter PlayerInfoGetter { get; set; }

        private void OnEnable()
        {
            if (PlayerInfoGetter.IsPlayerProfileReady()) {
                OnPlayerProfileLoaded();
            }
            else {
                PlayerInfoGetter.LoadPlayerProfile(OnPlayerProfileLoaded);
            }
        }

        private void OnPlayerProfileLoaded()
        {
            // The static flag is consumed here: the first instance to load after it is set clears
            // the cached clan data and resets the flag, so later instances use the cache.
            if (ClanSystem.refreshClanCachedData)
            {
                PlayerInfoGetter.ClearClanData();
                ClanSystem.refreshClanCachedData = false;
            }

            PlayerInfoGetter.GetCurrentPlayerClanID((_clanID, _isSuccessful) =>
            {
                if (!_isSuccessful)
                {
                    Debug.LogError("The ClanID couldn't be retrieved!!");
                    return;
                }

                // Example: with activate true, a player in a clan gets SetActive(true). With
                // activate false, the same player gets the object hidden. A player without a clan
                // inverts both cases.
                if (gameObjectToHandle != null)
                    gameObjectToHandle.SetActive(_clanID != String.Empty ? activate : !activate);
                else
                    Debug.LogWarning("The game object that should be activated/deactivated is null!!");

                if (componentToActivate != null)
                {
                    componentToActivate.enabled = _clanID != String.Empty ? activate : !activate;

                    if (changeSprites && imageToChange != null)
                    {
                        if (_clanID != String.Empty)
                        {
                            componentToActivate.enabled = true;
                            imageToChange.sprite = activeSprite;
                            textToChange.color = activeColor;
                        }
                        else
                        {
                            imageToChange.sprite = deactiveSprite;
                            textToChange.color = deactiveColor;
                        }
                    }
                }

                // Runs only after a successful clan lookup, so the helper lives until one lookup
                // succeeds. On failure the callback returns earlier and the object stays.
                try
                {
                    if (gameObject != null)
                        Destroy(gameObject);
                }
                catch
                {
                    Debug.LogWarning("Trying to destroy not existing gameobject!");
                }
            });
        }
    }
}
