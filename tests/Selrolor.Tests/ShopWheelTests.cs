using System;
using System.Collections.Generic;
using Selrolor.WheelOfFortune;
using UnityEngine;
using Xunit;

namespace Selrolor.Tests
{
    // Wheel of fortune: the wheel's rules through the interfaces its screen gives it.
    public class ShopWheelTests
    {
        class Player : ISpinTokenHandler, IDateProvider, IRewardKeeper, ISpinEventsHandler
        {
            public int Tokens, SpinsToday;
            public DateTime Now = new DateTime(2026, 12, 10, 12, 0, 0), LastSpin;
            public WoFReward Pending;
            public WoFConfiguration PendingConfig;
            public List<string> Events = new List<string>();

            public int GetNumberOfSpinTokens() { return Tokens; }
            public void ConsumeSpinTokens(int n, Action ok, Action fail) { Tokens -= n; ok(); }
            public int GetNumberOfSpinsPerformedToday() { return SpinsToday; }
            public void SetNumberOfSpinsPerformedToday(int n, Action done) { SpinsToday = n; done(); }
            public DateTime GetCurrentDateUTC() { return Now; }
            public DateTime GetDateOfLastSpinUTC() { return LastSpin; }
            public void SetDateOfLastSpinUTC(DateTime t, Action done) { LastSpin = t; done(); }
            public void SavePendingReward(WoFReward r, WoFConfiguration c, Action ok, Action fail) { Pending = r; PendingConfig = c; ok(); }
            public WoFReward GetPendingReward() { return Pending; }
            public WoFConfiguration GetPendingConfiguration() { return PendingConfig; }
            public void ClearPendingReward(Action ok, Action fail) { Pending = null; ok(); }
            public void OnSpinStarted() { Events.Add("started"); }
            public void OnSpinFailure() { Events.Add("failure"); }
            public void OnSpinFinished() { Events.Add("finished"); }
        }

        static WoFConfiguration Config(int id, int price)
        {
            return new WoFConfiguration(id, new List<WoFReward> { new WoFReward(1, "C_SOFT", 100, 0f), new WoFReward(2, "C_HARD", 5, 1f) }, price);
        }

        static WheelOfFortune.WheelOfFortune NewWheel(Player player)
        {
            Engine.Reset();
            var wheel = new GameObject("Wheel").AddComponent<WheelOfFortune.WheelOfFortune>();
            wheel.Init(new List<WoFConfiguration> { Config(1, 0), Config(2, 1) }, player, player, player, player);
            return wheel;
        }

        [Fact]
        public void TheDaysFirstSpinIsFreeTheNextCostATokenAndTheRewardIsKeptUntilClaimed()
        {
            var player = new Player();
            var wheel = NewWheel(player);

            wheel.SpinTheWheel();
            Assert.True(Engine.RunUntil(() => player.Events.Contains("finished"), 1000));
            Assert.Equal("C_HARD", wheel.GetWonReward().Name); // drawn by probability
            Assert.Same(wheel.GetWonReward(), player.Pending);
            Assert.Equal(2, wheel.GetCurrentConfiguration().Id);
            Assert.False(wheel.CanSpinTheWheel()); // reward not claimed yet

            wheel.CleanAndRefreshRewards();
            Assert.False(wheel.CanSpinTheWheel()); // no token for the second spin
            player.Now = player.Now.AddDays(1);
            Assert.Equal(1, wheel.GetCurrentConfiguration().Id);
            Assert.True(wheel.CanSpinTheWheel());

            var restarted = NewWheel(player);
            Assert.True(restarted.RestorePendingReward());
            Assert.Equal("C_HARD", restarted.GetWonReward().Name);
        }
    }
}
