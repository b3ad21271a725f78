/*
 * Backs the wheel's spin-token operations with PlayerInventory and PlayerProfile. Consuming tokens
 * removes "SPIN_TOKEN" items asynchronously and reports through the given callbacks. Token counts
 * are read live from the inventory, while the daily spin count is an integer profile property that
 * defaults to 0.
 */
using Selrolor.WheelOfFortune;
using System;
using FenvaLin.Player;

namespace Selrolor.FenvaLin
{
    public class WoFSpinTokenHandler : ISpinTokenHandler
    {
        private const string NUMBER_OF_SPINS_PERFORMED_TODAY_PROPERTY_NAME = "numOfSpinsPerformedToday";

        public void ConsumeSpinTokens(int consumedTokens, Action onSaveSuccess, Action onSaveFailure)
        {
            // Zero consumption skips the inventory call and reports success at once.
            if (consumedTokens == 0)
            {
                onSaveSuccess();
                return;
            }

            Selrolor.Belvinia.Entities.ItemsCollection items = new Selrolor.Belvinia.Entities.ItemsCollection();
            items.Add("SPIN_TOKEN", (uint)consumedTokens);
            Singleton<PlayerInventory>.Instance.RemoveItems(items, (bool success) =>
            {
                // Runs whatever the removal result, and records the last-used date only while the
                // inventory still shows at least one token.
                if (GetNumberOfSpinTokens() >= 1)
                {
                    Singleton<PlayerProfile>.Instance.SetDateOfLastWoFTokenUsed();
                }
                if (success)
                {
                    onSaveSuccess();
                }
                else
                {
                    onSaveFailure();
                }
            }, (Exception ex) =>
            {
                onSaveFailure();
            });
        }

        public int GetNumberOfSpinsPerformedToday()
        {
            return Singleton<PlayerProfile>.Instance.GetPropertyAsInt(NUMBER_OF_SPINS_PERFORMED_TODAY_PROPERTY_NAME, 0);
        }

        public int GetNumberOfSpinTokens()
        {
            return GetAmountOfSpinTokens();
        }

        /// <summary>
        /// Returns the number of spins that player has currently accumulated.
        /// </summary>
        public static int GetAmountOfSpinTokens()
        {
            return Singleton<PlayerInventory>.Instance.GetAmountOfItemsPlayerHas("SPIN_TOKEN");
        }

        public void SetNumberOfSpinsPerformedToday(int numberOfSpins, Action onFinished)
        {
            // Only the local profile property is set here, with no UpdateProfile call, and
            // onFinished runs synchronously.
            Singleton<PlayerProfile>.Instance.SetProperty(NUMBER_OF_SPINS_PERFORMED_TODAY_PROPERTY_NAME, numberOfSpins);
            onFinished();
        }
    }
}
