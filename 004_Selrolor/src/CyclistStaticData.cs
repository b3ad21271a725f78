/*
 * Defines a cyclist's static profile and the eleven skill sets it carries, each split into a flat
 * and a mountain effect parsed from a comma-separated string. The two Stat...Ease properties
 * average those effects across all eleven skills on every read. Clone produces a copy that is
 * never marked as available in the shop.
 */
using UnityEngine;

public class CyclistSkillsSetStaticData
{
    public float FlatMainEffect;

    public float MountainMainEffect;

    /// <summary>
    /// Expects at least two comma-separated fields: the first becomes FlatMainEffect and the second
    /// MountainMainEffect, and any further fields are ignored. Example: "0.4,0.7" passes "0.4" and
    /// "0.7" to Helpers.StringToFloat.
    /// </summary>
    public CyclistSkillsSetStaticData(string data)
    {        
        string[] sets = data.Split(',');
        FlatMainEffect = Helpers.StringToFloat(sets[0]);
        MountainMainEffect = Helpers.StringToFloat(sets[1]);
    }
}

public class CyclistStaticData
{
    public int CyclistId;
    public string Name;
    public int Age;
    /// <summary>
    /// Defaults to 1 rather than 0, so a cyclist loaded without a weight still has a nonzero value.
    /// </summary>
    public float Weight = 1;
    public float Height;
    public string Nationality;
    public string Portrait;

    public int Cost;
    public bool AvailableInShop;
    public CyclistType Type;
    public LeagueCategory LeagueLevel;

    public TeamStaticData TeamStaticDataReference;
    public bool IsLeader;

    public CyclistSkillsSetStaticData PelotonSkill; 
    public CyclistSkillsSetStaticData SharingEffortSkill; 
    public CyclistSkillsSetStaticData PuttingEffortSkill; 
    public CyclistSkillsSetStaticData SlipstreamingSkill; 
    public CyclistSkillsSetStaticData CreateTrainSkill; 
    public CyclistSkillsSetStaticData AttackWithTrainSkill;
    public CyclistSkillsSetStaticData SprintingWithTeammateSkill; 
    public CyclistSkillsSetStaticData GivingAllSkill; 
    public CyclistSkillsSetStaticData TryToEscapeSkill;
    public CyclistSkillsSetStaticData FollowEscapeSkill;
    public CyclistSkillsSetStaticData AwaitAndTryToFinishSkill;

    /// <summary>
    /// Computes the mean flat effect over all eleven skill sets, so every skill field must be set.
    /// Example: ten skills at 0.5 and one at 1.6 sum to 6.6, which gives 0.6.
    /// </summary>
    public float StatFlatEase
    {
        get
        {
            float count = PelotonSkill.FlatMainEffect + SharingEffortSkill.FlatMainEffect + PuttingEffortSkill.FlatMainEffect + SlipstreamingSkill.FlatMainEffect;
            count += CreateTrainSkill.FlatMainEffect + AttackWithTrainSkill.FlatMainEffect + SprintingWithTeammateSkill.FlatMainEffect + GivingAllSkill.FlatMainEffect;
            count += TryToEscapeSkill.FlatMainEffect + FollowEscapeSkill.FlatMainEffect + AwaitAndTryToFinishSkill.FlatMainEffect;
            // The divisor is fixed at 11 to match the eleven terms summed above, so adding or
            // removing a skill means changing both.
            return (count / 11f);
        }
    }

    /// <summary>
    /// Same averaging as StatFlatEase, applied to MountainMainEffect.
    /// </summary>
    public float StatMountainEase
    {
        get
        {
            float count = PelotonSkill.MountainMainEffect + SharingEffortSkill.MountainMainEffect + PuttingEffortSkill.MountainMainEffect + SlipstreamingSkill.MountainMainEffect;
            count += CreateTrainSkill.MountainMainEffect + AttackWithTrainSkill.MountainMainEffect + SprintingWithTeammateSkill.MountainMainEffect + GivingAllSkill.MountainMainEffect;
            count += TryToEscapeSkill.MountainMainEffect + FollowEscapeSkill.MountainMainEffect + AwaitAndTryToFinishSkill.MountainMainEffect;
            return (count / 11f);
        }
    }

    /// <summary>
    /// Copies every field except AvailableInShop, which is forced to false. The skill set objects
    /// are shared with the original rather than copied.
    /// </summary>
    public CyclistStaticData Clone()
    {
        return new CyclistStaticData()
        {
            CyclistId = this.CyclistId,
            Name = this.Name,
            Age = this.Age,
            Weight = this.Weight,
            Height = this.Height,
            Nationality = this.Nationality,
            Portrait = this.Portrait,
            AvailableInShop = false,
            Cost = this.Cost,
            Type = this.Type,
            LeagueLevel = this.LeagueLevel,
            TeamStaticDataReference = this.TeamStaticDataReference,
            IsLeader = this.IsLeader,
            PelotonSkill = this.PelotonSkill,
            SharingEffortSkill = this.SharingEffortSkill,
            PuttingEffortSkill = this.PuttingEffortSkill,
            SlipstreamingSkill = this.SlipstreamingSkill,
            CreateTrainSkill = this.CreateTrainSkill,
            AttackWithTrainSkill = this.AttackWithTrainSkill,
            SprintingWithTeammateSkill = this.SprintingWithTeammateSkill,
            GivingAllSkill = this.GivingAllSkill,
            TryToEscapeSkill = this.TryToEscapeSkill,
            FollowEscapeSkill = this.FollowEscapeSkill,
            AwaitAndTryToFinishSkill = this.AwaitAndTryToFinishSkill
        };
    }
}
