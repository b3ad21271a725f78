/*
 * Gives one skill type of a cyclist its effective values: the static flat and mountain effects
 * looked up through the owning CyclistData's current static data, plus that cyclist's current
 * training benefit. Nothing is copied or cached, so every read reflects the owner's StaticData and
 * TrainingData at that moment.
 */
using UnityEngine;

public class CyclistSkillsSetData
{
    #region Variables

    private SkillSetType skillSetType;

    private CyclistData cyclistDataReference;

    #endregion

    #region Methods

    public CyclistSkillsSetData(SkillSetType _skillType, CyclistData _cyclistDataReference)
    {
        skillSetType = _skillType;
        cyclistDataReference = _cyclistDataReference;
    }

    #endregion
    
    #region Properties

    /// <summary>
    /// Selected on every read from the owner's StaticData, so replacing the owner's static data
    /// switches the source. An unlisted type yields null.
    /// </summary>
    public CyclistSkillsSetStaticData StaticData
    {
        get
        {
            switch (skillSetType)
            {
                case SkillSetType.PELOTON_SKILL:
                    return cyclistDataReference.StaticData.PelotonSkill;
                case SkillSetType.SHARING_EFFORT:
                    return cyclistDataReference.StaticData.SharingEffortSkill;
                case SkillSetType.PUTTING_EFFORT:
                    return cyclistDataReference.StaticData.PuttingEffortSkill;
                case SkillSetType.SLIPSTREAMING:
                    return cyclistDataReference.StaticData.SlipstreamingSkill;
                case SkillSetType.CREATE_TRAIN:
                    return cyclistDataReference.StaticData.CreateTrainSkill;
                case SkillSetType.ATTACK_WITH_TRAIN:
                    return cyclistDataReference.StaticData.AttackWithTrainSkill;
                case SkillSetType.SPRINTING_WITH_TEAMMATE:
                    return cyclistDataReference.StaticData.SprintingWithTeammateSkill;
                case SkillSetType.GIVING_ALL:
                    return cyclistDataReference.StaticData.GivingAllSkill;
                case SkillSetType.ESCAPING:
                    return cyclistDataReference.StaticData.TryToEscapeSkill;
                case SkillSetType.FOLLOWING_ESCAPE:
                    return cyclistDataReference.StaticData.FollowEscapeSkill;
                case SkillSetType.AWAITING_AND_TRY_TO_FINISH:
                    return cyclistDataReference.StaticData.AwaitAndTryToFinishSkill;
            }
            return null;
        }
    }

    /// <summary>
    /// Static effect plus the flat training benefit, for example 40 + 5 = 45. TrainingData is read
    /// twice, and each read may query the training manager.
    /// </summary>
    public float FlatMainEffectWithTraining
    {
        get
        {
            float returnValue = StaticData.FlatMainEffect;

            if (cyclistDataReference.TrainingData != null)
            {
                returnValue += cyclistDataReference.TrainingData.FlatBenefit;
            }

            return returnValue;
        }
    }

    public float MountainMainEffectWithTraining
    {
        get
        {
            float returnValue = StaticData.MountainMainEffect;

            if (cyclistDataReference.TrainingData != null)
            {
                returnValue += cyclistDataReference.TrainingData.MountainBenefit;
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Mean of the two trained effects: 45 and 35 give 40.
    /// </summary>
    public float AverageMainEffectWithTraining
    {
        get
        {
            return (FlatMainEffectWithTraining + MountainMainEffectWithTraining) * .5f;
        }
    }

    #endregion
}
