using UnityEngine;

public class TutorialUI : MonoBehaviour {

    /// <summary>
    /// The public names, this one included, are not read anywhere in this class. Only the private
    /// tutorial names and the category and step names are used, to build event ids in SetUIForStep.
    /// </summary>
    public const string TUTORIAL_BEFORE_INGAME = "TutorialBeforeIngame";
    public const string TUTORIAL_CATEGORY_NAME = "Tutorial";
    public const string TUTORIAL_STEP_NAME = "Step";
    const string TUTORIAL_INGAME_1_NAME = "IngameTutorial_1";             
    public const string TUTORIAL_INGAME_BREAK_1_NAME = "IngameTutorial_Break_1";             
    /// <summary>
    /// Holds the same string as TUTORIAL_INGAME_BREAK_1_NAME, so anything keyed by either constant
    /// shares one value.
    /// </summary>
    public const string TUTORIAL_INGAME_BREAK_2_NAME = TUTORIAL_INGAME_BREAK_1_NAME;    
    const string TUTORIAL_INGAME_2_NAME = "IngameTutorial_2";                              
    const string TUTORIAL_INGAME_3_NAME = "IngameTutorial_3";                           
    const string TUTORIAL_INGAME_4_NAME = "IngameTutorial_4";   
    /// <summary>
    /// SetUIForStep has no tutorial V or VI branch, so this name is never sent from here.
    /// </summary>
    public const string TUTORIAL_INGAME_5_NAME = "IngameTutorial_5";                      

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy. With two live instances, the last one to wake is
    /// kept, and destroying either one sets this back to null.
    /// </summary>
    public static TutorialUI Instance;

    /// <summary>
    /// Hidden at the start of SetUIForStep and in DisableWithoutFade, but never shown by this
    /// class.
    /// </summary>
    public IngameTutorialStepUI END_STEP;

    //INGAME TUTORIAL I
    [Header("INGAME TUTORIAL I")]
    public IngameTutorialStepUI I1_LEADER_RULE_EXPLANATION_1; // 01
    /// <summary>
    /// Like every step field below, this is dereferenced without a null check in the Disable
    /// methods. An unassigned reference therefore makes every SetUIForStep call throw before any
    /// step is shown.
    /// </summary>
    public IngameTutorialStepUI I1_LEADER_RULE_EXPLANATION_2; // 02

    public IngameTutorialStepUI I1_CYCLIST_BOX_EXPLANATION_1; // 03
    public IngameTutorialStepUI I1_CYCLIST_BOX_EXPLANATION_2; // 04
    public IngameTutorialStepUI I1_CYCLIST_BOX_EXPLANATION_3; // 05

    public IngameTutorialStepUI I1_LEADER_EXPLANATION; // 06  

    public IngameTutorialStepUI I1_SELECT_LEADER_EXPLANATION; // 07
    public IngameTutorialStepUI I1_CREATE_TRAIN_EXPLANATION; // 08
    public IngameTutorialStepUI I1_RIDE_WITH_TRAIN_A_WHILE; // 09

    public IngameTutorialStepUI I1_SELECT_LEADER_EXPLANATION_2; // 10
    public IngameTutorialStepUI I1_ATTACK_WITH_TRAIN_EXPLANATION; // 11
    public IngameTutorialStepUI I1_ATTACK_WITH_TRAIN_A_WHILE; // 12

    public IngameTutorialStepUI I1_SELECT_LEADER_EXPLANATION_3; // 13
    public IngameTutorialStepUI I1_SPRINT_WITH_TEAMMATE_EXPLANATION; // 14
    public IngameTutorialStepUI I1_SPRINT_WITH_TEAMMATE_A_WHILE; // 15

    public IngameTutorialStepUI I1_SELECT_LEADER_EXPLANATION_4; // 16
    public IngameTutorialStepUI I1_GIVE_ALL_YOU_HAVE_EXPLANATION; // 17
    public IngameTutorialStepUI I1_GIVE_ALL_YOU_HAVE_A_WHILE; // 18

    //INGAME TUTORIAL II
    [Header("INGAME TUTORIAL II")]
    public IngameTutorialStepUI I2_LEADER_BADGE_EXPLANATION; // 01
    /// <summary>
    /// From I2_SELECT_LEADER_EXPLANATION on, the twelve fields follow the same order as the last
    /// twelve of tutorial I. SetUIForTutorialII and DisableTutorialStepsII each cover all 14
    /// fields.
    /// </summary>
    public IngameTutorialStepUI I2_LEADER_BADGE_DRAG_AND_DROP; // 02
    public IngameTutorialStepUI I2_SELECT_LEADER_EXPLANATION; // 03
    public IngameTutorialStepUI I2_CREATE_TRAIN_EXPLANATION; // 04
    public IngameTutorialStepUI I2_RIDE_WITH_TRAIN_A_WHILE; // 05

    public IngameTutorialStepUI I2_SELECT_LEADER_EXPLANATION_2; // 06
    public IngameTutorialStepUI I2_ATTACK_WITH_TRAIN_EXPLANATION; // 07
    public IngameTutorialStepUI I2_ATTACK_WITH_TRAIN_A_WHILE; // 08

    public IngameTutorialStepUI I2_SELECT_LEADER_EXPLANATION_3; // 09
    public IngameTutorialStepUI I2_SPRINT_WITH_TEAMMATE_EXPLANATION; // 10
    public IngameTutorialStepUI I2_SPRINT_WITH_TEAMMATE_A_WHILE; // 11

    public IngameTutorialStepUI I2_SELECT_LEADER_EXPLANATION_4; // 12
    public IngameTutorialStepUI I2_GIVE_ALL_YOU_HAVE_EXPLANATION; // 13
    public IngameTutorialStepUI I2_GIVE_ALL_YOU_HAVE_A_WHILE; // 14

    //INGAME TUTORIAL III
    [Header("INGAME TUTORIAL III")]
    public IngameTutorialStepUI I3_PELOTON_EXPLANATION_UI; // 01
    
    public IngameTutorialStepUI I3_CYCLIST_BOX_BARS_EXPLANATION; // 02
    public IngameTutorialStepUI I3_POWER_BAR_WARNING; // 03
    public IngameTutorialStepUI I3_BRING_SUPPLIES; // 04
    public IngameTutorialStepUI I3_WAIT_FOR_GETTING_SUPPLIES; // 05
    public IngameTutorialStepUI I3_WAIT_FOR_RIDER_COMBACK; // 06
    public IngameTutorialStepUI I3_END_THE_RACE; // 07
    public IngameTutorialStepUI I3_WAITING_FOR_END; // 08

    //INGAME TUTORIAL IV
    [Header("INGAME TUTORIAL IV")]
    public IngameTutorialStepUI I4_SHOW_LEADER_ACTION; // 01
    /// <summary>
    /// SetUIForTutorialIV pairs these fields with enum members by hand. Two of the pairs differ in
    /// name: I4_TEAMIATE_IN_ESCAPE and I4_HOLD_GROUP_INSTRUCTIONS.
    /// </summary>
    public IngameTutorialStepUI I4_SHOW_TEAMMATE_ACTIONS; // 02

    public IngameTutorialStepUI I4_SOMEONE_ESCAPING; // 03
    public IngameTutorialStepUI I4_ORDERING_TO_FOLLOW_ESCAPE; // 04
    public IngameTutorialStepUI I4_TEAMMATE_GOING_TO_ESCAPE; // 05     
    public IngameTutorialStepUI I4_TEAMIATE_IN_ESCAPE; // 06
    public IngameTutorialStepUI I4_HOLD_GROUP_INSTRUCTIONS; // 07

    public IngameTutorialStepUI I4_WAIT_FOR_FINISH_LINE; // 08
    public IngameTutorialStepUI I4_FINISH_CLOSE; // 09

    public IngameTutorialStepUI I4_HOLD_MINIMAP_GROUP; // 10


    //INGAME TUTORIAL V
    [Header("INGAME TUTORIAL V")]
    public IngameTutorialFrame I5_MOVING_RECTANGLE; // 01

    //INGAME TUTORIAL VI
    [Header("INGAME TUTORIAL VI")]
    public IngameTutorialAdvices I6_ADDITIONAL_ADVICES;
    /// <summary>
    /// SetUIForStep hides this fade on every step, while DisableWithoutFade leaves it as it is. No
    /// method here shows it, and the same is true of I5_MOVING_RECTANGLE and I6_ADDITIONAL_ADVICES.
    /// </summary>
    public IngameTutorialFade I6_TUTORIAL_FADE;

    /// <summary>
    /// Makes this component reachable through Instance as soon as it loads.
    /// </summary>
    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Clears the static so that nothing keeps reaching a destroyed component through Instance.
    /// </summary>
    void OnDestroy() {
        Instance = null;
    }

    /// <summary>
    /// Passes the tap straight to GameplayController.Instance.TutorialActionDone. This class does
    /// not pick the next step itself; it only displays whatever step it is later given.
    /// </summary>
    public void Tapped() {
        GameplayController.Instance.TutorialActionDone();
    }

    /// <summary>
    /// Shows at most one step object for the active tutorial and logs it. Hiding comes first, so
    /// the previous step's object is cleared whichever tutorial it belonged to. Doing it the other
    /// way round would hide the object that was just enabled. When none of the four tutorial flags
    /// is set, everything stays hidden and no event is sent.
    /// </summary>
    public void SetUIForStep(IngameTutorialStep step) {

        // Pads single-digit step values so ids read Step01 to Step09. A (int)step of 7 gets "07",
        // while 12 gets no padding.
        string prefix = (int)step < 10 ? "0" : string.Empty;

        END_STEP.gameObject.SetActive(false);
        I5_MOVING_RECTANGLE.gameObject.SetActive(false);
        I6_ADDITIONAL_ADVICES.gameObject.SetActive(false);
        I6_TUTORIAL_FADE.gameObject.SetActive(false);

        DisableTutorialStepsI();
        DisableTutorialStepsII();
        DisableTutorialStepsIII();
        DisableTutorialStepsIV();

        // The flags are checked in the order I, II, III, IV, and only the first true one is used.
        // If several are set, the earliest tutorial wins and the later ones get neither UI nor an
        // event.
        if (TutorialController.INGAME_TUTORIAL_I) {
            SetUIForTutorialI(step);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(TUTORIAL_CATEGORY_NAME + ":" + TUTORIAL_INGAME_1_NAME + ":" + TUTORIAL_STEP_NAME + prefix + (int)step);
        } else if (TutorialController.INGAME_TUTORIAL_II) {
            SetUIForTutorialII(step);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(TUTORIAL_CATEGORY_NAME + ":" + TUTORIAL_INGAME_2_NAME + ":" + TUTORIAL_STEP_NAME + prefix + (int)step);
        } else if (TutorialController.INGAME_TUTORIAL_III) {
            SetUIForTutorialIII(step);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(TUTORIAL_CATEGORY_NAME + ":" + TUTORIAL_INGAME_3_NAME + ":" + TUTORIAL_STEP_NAME + prefix + (int)step);
        } else if (TutorialController.INGAME_TUTORIAL_IV) {
            SetUIForTutorialIV(step);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(TUTORIAL_CATEGORY_NAME + ":" + TUTORIAL_INGAME_4_NAME + ":" + TUTORIAL_STEP_NAME + prefix + (int)step);
        }
    }

    /// <summary>
    /// Hides the same objects as the start of SetUIForStep except I6_TUTORIAL_FADE, which keeps its
    /// current active state. No analytics event is sent.
    /// </summary>
    public void DisableWithoutFade() {

        DisableTutorialStepsI();
        DisableTutorialStepsII();
        DisableTutorialStepsIII();
        DisableTutorialStepsIV();

        END_STEP.gameObject.SetActive(false);
        I5_MOVING_RECTANGLE.gameObject.SetActive(false);
        I6_ADDITIONAL_ADVICES.gameObject.SetActive(false);
    }

    private void SetUIForTutorialI(IngameTutorialStep step) {
        switch (step) {
            case IngameTutorialStep.I1_LEADER_RULE_EXPLANATION_1:
                I1_LEADER_RULE_EXPLANATION_1.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_LEADER_RULE_EXPLANATION_2:
                I1_LEADER_RULE_EXPLANATION_2.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_CYCLIST_BOX_EXPLANATION_1:
                I1_CYCLIST_BOX_EXPLANATION_1.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_CYCLIST_BOX_EXPLANATION_2:
                I1_CYCLIST_BOX_EXPLANATION_2.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_CYCLIST_BOX_EXPLANATION_3:
                I1_CYCLIST_BOX_EXPLANATION_3.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_LEADER_EXPLANATION:
                I1_LEADER_EXPLANATION.gameObject.SetActive(true);
                break;


            case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION:
                I1_SELECT_LEADER_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_CREATE_TRAIN_EXPLANATION:
                I1_CREATE_TRAIN_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_RIDE_WITH_TRAIN_A_WHILE:
                I1_RIDE_WITH_TRAIN_A_WHILE.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_2:
                I1_SELECT_LEADER_EXPLANATION_2.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_ATTACK_WITH_TRAIN_EXPLANATION:
                I1_ATTACK_WITH_TRAIN_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_ATTACK_WITH_TRAIN_A_WHILE:
                I1_ATTACK_WITH_TRAIN_A_WHILE.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_3:
                I1_SELECT_LEADER_EXPLANATION_3.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_EXPLANATION:
                I1_SPRINT_WITH_TEAMMATE_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_A_WHILE:
                I1_SPRINT_WITH_TEAMMATE_A_WHILE.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_4:
                I1_SELECT_LEADER_EXPLANATION_4.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_GIVE_ALL_YOU_HAVE_EXPLANATION:
                I1_GIVE_ALL_YOU_HAVE_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I1_GIVE_ALL_YOU_HAVE_A_WHILE:
                I1_GIVE_ALL_YOU_HAVE_A_WHILE.gameObject.SetActive(true);
                break;
        }
    }
    /// <summary>
    /// Same one-to-one mapping for the 14 tutorial II steps. An unmatched step leaves every object
    /// hidden.
    /// </summary>
    private void SetUIForTutorialII(IngameTutorialStep step) {
        switch (step) {
            case IngameTutorialStep.I2_LEADER_BADGE_EXPLANATION:
                I2_LEADER_BADGE_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_LEADER_BADGE_DRAG_AND_DROP:
                I2_LEADER_BADGE_DRAG_AND_DROP.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION:
                I2_SELECT_LEADER_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_CREATE_TRAIN_EXPLANATION:
                I2_CREATE_TRAIN_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_RIDE_WITH_TRAIN_A_WHILE:
                I2_RIDE_WITH_TRAIN_A_WHILE.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_2:
                I2_SELECT_LEADER_EXPLANATION_2.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_ATTACK_WITH_TRAIN_EXPLANATION:
                I2_ATTACK_WITH_TRAIN_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_ATTACK_WITH_TRAIN_A_WHILE:
                I2_ATTACK_WITH_TRAIN_A_WHILE.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_3:
                I2_SELECT_LEADER_EXPLANATION_3.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_EXPLANATION:
                I2_SPRINT_WITH_TEAMMATE_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_A_WHILE:
                I2_SPRINT_WITH_TEAMMATE_A_WHILE.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_4:
                I2_SELECT_LEADER_EXPLANATION_4.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_GIVE_ALL_YOU_HAVE_EXPLANATION:
                I2_GIVE_ALL_YOU_HAVE_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I2_GIVE_ALL_YOU_HAVE_A_WHILE:
                I2_GIVE_ALL_YOU_HAVE_A_WHILE.gameObject.SetActive(true);
                break;
        }
    }
    /// <summary>
    /// Maps the 8 tutorial III steps to their fields. Any other value shows nothing.
    /// </summary>
    private void SetUIForTutorialIII(IngameTutorialStep step) {
        switch (step) {
            // The enum member I3_PELETON_EXPLANATION maps to the field I3_PELOTON_EXPLANATION_UI.
            // The names are spelled differently, so a search for one will not find the other.
            case IngameTutorialStep.I3_PELETON_EXPLANATION:
                I3_PELOTON_EXPLANATION_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I3_CYCLIST_BOX_BARS_EXPLANATION:
                I3_CYCLIST_BOX_BARS_EXPLANATION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I3_POWER_BAR_WARNING:
                I3_POWER_BAR_WARNING.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I3_BRING_SUPPLIES:
                I3_BRING_SUPPLIES.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I3_WAIT_FOR_GETTING_SUPPLIES:
                I3_WAIT_FOR_GETTING_SUPPLIES.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I3_WAIT_FOR_RIDER_COMBACK:
                I3_WAIT_FOR_RIDER_COMBACK.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I3_END_THE_RACE:
                I3_END_THE_RACE.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I3_WAITING_FOR_END:
                I3_WAITING_FOR_END.gameObject.SetActive(true);
                break;
        }
    }
    /// <summary>
    /// Maps the 10 tutorial IV steps to their fields. Any other value shows nothing.
    /// </summary>
    private void SetUIForTutorialIV(IngameTutorialStep step) {
        switch (step) {
            case IngameTutorialStep.I4_SHOW_LEADER_ACTION:
                I4_SHOW_LEADER_ACTION.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I4_SHOW_TEAMMATE_ACTIONS:
                I4_SHOW_TEAMMATE_ACTIONS.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I4_SOMEONE_ESCAPING:
                I4_SOMEONE_ESCAPING.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I4_ORDERING_TO_FOLLOW_ESCAPE:
                I4_ORDERING_TO_FOLLOW_ESCAPE.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I4_TEAMMATE_GOING_TO_ESCAPE:
                I4_TEAMMATE_GOING_TO_ESCAPE.gameObject.SetActive(true);
                break;
            // The enum member I4_TEAMMATE_IN_ESCAPE is paired with the field
            // I4_TEAMIATE_IN_ESCAPE, whose name is spelled differently.
            case IngameTutorialStep.I4_TEAMMATE_IN_ESCAPE:
                I4_TEAMIATE_IN_ESCAPE.gameObject.SetActive(true);
                break;
            // The longer enum name maps to the shorter field I4_HOLD_GROUP_INSTRUCTIONS.
            case IngameTutorialStep.I4_TEAMMATE_IN_ESCAPE_HOLD_GROUP_INSTRUCTIONS:
                I4_HOLD_GROUP_INSTRUCTIONS.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I4_WAIT_FOR_FINISH_LINE:
                I4_WAIT_FOR_FINISH_LINE.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I4_FINISH_CLOSE:
                I4_FINISH_CLOSE.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.I4_HOLD_MINIMAP_GROUP:
                I4_HOLD_MINIMAP_GROUP.gameObject.SetActive(true);
                break;
        }
    }

    private void DisableTutorialStepsI() {
        I1_LEADER_RULE_EXPLANATION_1.gameObject.SetActive(false);
        I1_LEADER_RULE_EXPLANATION_2.gameObject.SetActive(false);
        I1_CYCLIST_BOX_EXPLANATION_1.gameObject.SetActive(false);
        I1_CYCLIST_BOX_EXPLANATION_2.gameObject.SetActive(false);
        I1_CYCLIST_BOX_EXPLANATION_3.gameObject.SetActive(false);
        I1_LEADER_EXPLANATION.gameObject.SetActive(false);
        I1_SELECT_LEADER_EXPLANATION.gameObject.SetActive(false);
        I1_CREATE_TRAIN_EXPLANATION.gameObject.SetActive(false);
        I1_RIDE_WITH_TRAIN_A_WHILE.gameObject.SetActive(false);
        I1_SELECT_LEADER_EXPLANATION_2.gameObject.SetActive(false);
        I1_ATTACK_WITH_TRAIN_EXPLANATION.gameObject.SetActive(false);
        I1_ATTACK_WITH_TRAIN_A_WHILE.gameObject.SetActive(false);
        I1_SELECT_LEADER_EXPLANATION_3.gameObject.SetActive(false);
        I1_SPRINT_WITH_TEAMMATE_EXPLANATION.gameObject.SetActive(false);
        I1_SPRINT_WITH_TEAMMATE_A_WHILE.gameObject.SetActive(false);
        I1_SELECT_LEADER_EXPLANATION_4.gameObject.SetActive(false);
        I1_GIVE_ALL_YOU_HAVE_EXPLANATION.gameObject.SetActive(false);
        I1_GIVE_ALL_YOU_HAVE_A_WHILE.gameObject.SetActive(false);
    }

    /// <summary>
    /// Deactivates all 14 tutorial II objects.
    /// </summary>
    private void DisableTutorialStepsII() {
        I2_LEADER_BADGE_EXPLANATION.gameObject.SetActive(false);
        I2_LEADER_BADGE_DRAG_AND_DROP.gameObject.SetActive(false);
        I2_SELECT_LEADER_EXPLANATION.gameObject.SetActive(false);
        I2_CREATE_TRAIN_EXPLANATION.gameObject.SetActive(false);
        I2_RIDE_WITH_TRAIN_A_WHILE.gameObject.SetActive(false);
        I2_SELECT_LEADER_EXPLANATION_2.gameObject.SetActive(false);
        I2_ATTACK_WITH_TRAIN_EXPLANATION.gameObject.SetActive(false);
        I2_ATTACK_WITH_TRAIN_A_WHILE.gameObject.SetActive(false);
        I2_SELECT_LEADER_EXPLANATION_3.gameObject.SetActive(false);
        I2_SPRINT_WITH_TEAMMATE_EXPLANATION.gameObject.SetActive(false);
        I2_SPRINT_WITH_TEAMMATE_A_WHILE.gameObject.SetActive(false);
        I2_SELECT_LEADER_EXPLANATION_4.gameObject.SetActive(false);
        I2_GIVE_ALL_YOU_HAVE_EXPLANATION.gameObject.SetActive(false);
        I2_GIVE_ALL_YOU_HAVE_A_WHILE.gameObject.SetActive(false);
    }

    /// <summary>
    /// Deactivates all 8 tutorial III objects.
    /// </summary>
    private void DisableTutorialStepsIII() {
        I3_PELOTON_EXPLANATION_UI.gameObject.SetActive(false);
        I3_CYCLIST_BOX_BARS_EXPLANATION.gameObject.SetActive(false);
        I3_POWER_BAR_WARNING.gameObject.SetActive(false);
        I3_BRING_SUPPLIES.gameObject.SetActive(false);
        I3_WAIT_FOR_GETTING_SUPPLIES.gameObject.SetActive(false);
        I3_WAIT_FOR_RIDER_COMBACK.gameObject.SetActive(false);
        // Hides I3_WAITING_FOR_END before I3_END_THE_RACE, which is the reverse of the field
        // order. Since every call here only deactivates, the order has no effect.
        I3_WAITING_FOR_END.gameObject.SetActive(false);
        I3_END_THE_RACE.gameObject.SetActive(false);
    }

    /// <summary>
    /// Deactivates all 10 tutorial IV objects, including the two whose names differ from their enum
    /// members.
    /// </summary>
    private void DisableTutorialStepsIV() {
        I4_SHOW_LEADER_ACTION.gameObject.SetActive(false);
        I4_SHOW_TEAMMATE_ACTIONS.gameObject.SetActive(false);
        I4_SOMEONE_ESCAPING.gameObject.SetActive(false);
        I4_ORDERING_TO_FOLLOW_ESCAPE.gameObject.SetActive(false);
        I4_TEAMMATE_GOING_TO_ESCAPE.gameObject.SetActive(false);
        I4_TEAMIATE_IN_ESCAPE.gameObject.SetActive(false);
        I4_HOLD_GROUP_INSTRUCTIONS.gameObject.SetActive(false);
        I4_WAIT_FOR_FINISH_LINE.gameObject.SetActive(false);
        I4_FINISH_CLOSE.gameObject.SetActive(false);
        I4_HOLD_MINIMAP_GROUP.gameObject.SetActive(false);
    }
}
