using Selrolor.FenvaLin.Inventory;

// this one is static reward definition (used when administratos are defining goals for clan for given month)
public class ClanRewardStaticData
{
    //--------------------------
    // members (json properties)
    //--------------------------

    /// <summary>
    /// The clan total (sum of all clan members) fans count required to display in active clan this reward.
    /// This required fans count must be achieved to be able to receive the reward. 
    /// The reason for this is that this way administrator can dynamically control which rewards are available at the moment.
    /// F.ex: at the beginning we could prefer to define rewards taht may be achieved after couple of days, to make motivate players and make them engageed in the game,
    /// then, when clubs lavel is high enaugh and whole clan has big fanbases, we may try out also harder (long taking rewards) to earn
    /// </summary>
    public int RequiredClanFans;

    /// <summary>
    /// individual player fans goal to achieve is represented by multiplexing number reward is related to.
    /// So f.ex.: 
    /// - singe head to head match is worth 40 000 fans,
    /// - single player goal to achieve is - on regular basis - 3, so 120 000 fans or whatever level the player is on, 
    /// - but if there is clan goal related to this individual goal - Tour Step in Head To Head series (no matter what this step is) (so the reward is for 'TourStepReward') 
    /// - and this PlayerFansGoalMultiplier is defined as 2
    /// - then whole individual goal to achieve changes to 2 * <palyer_league> * 40 000
    /// </summary>
    public int PlayerFansGoalMultiplier;

    /// <summary>
    /// Reward name - that corresponds to 'required fans' count.
    /// </summary>
    public string PackRewardName; // defines pack reward

    /// <summary>
    /// Length of one clan goal sprint. ClanGoalHistory reads it only from the first entry of the
    /// static reward list, so that entry's value sets the sprint length for every goal.
    /// </summary>
    public int ClanRewardLengthInMinutes;
    
    /// <summary>
    /// Fields keep their defaults (0 and null) until they are assigned after construction.
    /// </summary>
    public ClanRewardStaticData()
    {
    }
}
