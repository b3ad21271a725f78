/*
 * Runs the second out-of-game tutorial by polling in Update, which branches on the inherited
 * CurrentStep index and moves on with Next or GoToStep once the player has done what the step
 * asks. The flow keeps the team screen on its training tab, highlights a sprinter so the player
 * opens the training choice modal, waits for a training to start, then waits for the benefits
 * modal to be claimed and fades the overlay in. Both modals are looked up lazily by name through
 * ModalManager and cached. The chosen sprinter and the upgradeStarted flag persist across frames,
 * so the lookup and the profile update each run once per scenario instance.
 */
using UnityEngine;
using Selrolor.Service;
using FenvaLin.Modal;
using System;
using System.Collections.Generic;
using FenvaLin.Player;

public class SecondOutgameTutorialScenario : AbstractOutgameTutorialScenario
{
    private PacksController packsController;

    /// <summary>
    /// Cache filled on first access; it stays null while ModalManager.Instance is null, so each
    /// access retries until the manager exists.
    /// </summary>
    private ChoiceTrainingModalController _ChoiceTrainingModal;
    public ChoiceTrainingModalController ChoiceTrainingModal
    {
        get
        {
            if (_ChoiceTrainingModal == null && ModalManager.Instance != null)
            {
                _ChoiceTrainingModal = ModalManager.Instance.GetModal<ChoiceTrainingModalController>("ChoiceTrainingModal");
            }
            return _ChoiceTrainingModal;
        }
    }

    private BenefitsTrainingModalController _BenefitsTrainingModal;
    private BenefitsTrainingModalController BenefitsTrainingModal
    {
        get
        {
            if (_BenefitsTrainingModal == null && ModalManager.Instance != null)
            {
                _BenefitsTrainingModal = ModalManager.Instance.GetModal<BenefitsTrainingModalController>("BenefitsTrainingModal");
            }
            return _BenefitsTrainingModal;
        }
    }

    public override GlobalTutorialStep tutorialStep
    {
        get { return GlobalTutorialStep.OUTGAME_II; }
    }

    /// <summary>
    /// Cyclist whose on-screen slot the highlight rectangle follows; resolved lazily in steps 1 and
    /// 3.
    /// </summary>
    CyclistStaticData sprinterCyclist;
    /// <summary>
    /// Set once a running training is seen in step 3, so the tutorial step is saved to the profile
    /// only once.
    /// </summary>
    private bool upgradeStarted;

    void Update()
    {
        if (CurrentStep == 0)
        {
            // Forces the team screen onto its "training" page every frame of step 0, by calling
            // GoTo(1) whenever another page is showing.
            if ((screenManager.TeamManagment as TeamManagmentScreen).TeamPageView.currentContent.label != "training")
            {
                (screenManager.TeamManagment as TeamManagmentScreen).TeamPageView.GoTo(1);
            }

            // If a training is already running, the choose-and-confirm steps are skipped and the
            // flow jumps straight to waiting for the benefits modal.
            if (Singleton<TrainingManager>.Instance.GetCurrentTrainings() != null && Singleton<TrainingManager>.Instance.GetCurrentTrainings().Count > 0)
            {
                GoToStep(3);
            }
        }
        else
            if (CurrentStep == 1)
            {
                // Fallback chain for the cyclist to highlight: a sprinter already in the first
                // team list, else a bought sprinter, which is then written into the player state
                // with ReplaceCyclist, else any bought cyclist, which is not written in.
                if (sprinterCyclist == null)
                {
                    CyclistData teamSprinter = Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0].Cyclists.Find(cyclist =>
                        {
                            return cyclist.StaticData.Type == CyclistType.SPRINTER;
                        });
                    sprinterCyclist = teamSprinter != null ? teamSprinter.StaticData : null;
                    if (sprinterCyclist == null)
                    {
                        List<int> boughtCyclistsIds = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds;
                        sprinterCyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(cyclist =>
                            {
                                return boughtCyclistsIds.Contains(cyclist.CyclistId) && cyclist.Type == CyclistType.SPRINTER;
                            });
                        if (sprinterCyclist == null)
                        {
                            sprinterCyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(cyclist =>
                                {
                                    return boughtCyclistsIds.Contains(cyclist.CyclistId);
                                });
                        }
                        else
                        {
                            Singleton<GameDataManager>.Instance.PlayerStateData.ReplaceCyclist(0, 2, new CyclistData(sprinterCyclist));
                        }
                    }
                }
                float newSize;
                // The highlight is recomputed every frame so it keeps following the cyclist's slot
                // if the training list layout changes.
                Vector3 newPos = (screenManager.TeamManagment as TeamManagmentScreen).trainingController.GetPositionOfCyclist(sprinterCyclist, out newSize);
                ListTutorialSteps[CurrentStep].SetRectangleAndFades(newPos, newSize);

                // Opening the training choice modal is what advances this step.
                if (ChoiceTrainingModal.gameObject.activeInHierarchy)
                {
                    Next();
                }
            }
            else if (CurrentStep == 2)
            {
                // Step 2 only waits for the choice modal to close, whether by picking a training
                // or by dismissing it.
                if (!ChoiceTrainingModal.gameObject.activeInHierarchy)
                {
                    Next();
                }
            }
            else if (CurrentStep == 3)
            {
                // Once a training shows up, the profile is moved to the next global tutorial step;
                // if no training exists and no training request is pending, the player backed out,
                // so the flow restarts at step 0.
                if (!upgradeStarted)
                {
                    if (Singleton<TrainingManager>.Instance.GetCurrentTrainings() != null && Singleton<TrainingManager>.Instance.GetCurrentTrainings().Count > 0)
                    {
                        upgradeStarted = true;
                        Singleton<PlayerProfile>.Instance.SetTutorialStep((int)tutorialStep + 1);
                    }
                    else if (Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests == null || Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Count <= 0)
                    {
                        GoToStep(0);
                    }
                }

                // Same sprinter fallback as in step 1, needed because step 0 can jump here
                // directly and leave sprinterCyclist unset.
                if (sprinterCyclist == null)
                {
                    CyclistData teamSprinter = Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0].Cyclists.Find(cyclist =>
                        {
                            return cyclist.StaticData.Type == CyclistType.SPRINTER;
                        });
                    sprinterCyclist = teamSprinter != null ? teamSprinter.StaticData : null;
                    if (sprinterCyclist == null)
                    {
                        List<int> boughtCyclistsIds = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds;
                        sprinterCyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(cyclist =>
                            {
                                return boughtCyclistsIds.Contains(cyclist.CyclistId) && cyclist.Type == CyclistType.SPRINTER;
                            });
                        if (sprinterCyclist == null)
                        {
                            sprinterCyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(cyclist =>
                                {
                                    return boughtCyclistsIds.Contains(cyclist.CyclistId);
                                });
                        }
                        else
                        {
                            Singleton<GameDataManager>.Instance.PlayerStateData.ReplaceCyclist(0, 2, new CyclistData(sprinterCyclist));
                        }
                    }
                }
                float newSize;
                Vector3 newPos = (screenManager.TeamManagment as TeamManagmentScreen).trainingController.GetPositionOfCyclist(sprinterCyclist, out newSize);
                ListTutorialSteps[CurrentStep].SetRectangleAndFades(newPos, newSize);

                // The benefits modal opening advances the flow; the choice modal is kept closed so
                // it cannot cover the tutorial.
                if (BenefitsTrainingModal.gameObject.activeInHierarchy)
                {
                    Next();
                }

                if (ChoiceTrainingModal.gameObject.activeInHierarchy)
                {
                    ChoiceTrainingModal.Close();
                }
            }
            else if (CurrentStep == 4)
            {
                if (ChoiceTrainingModal.gameObject.activeInHierarchy)
                {
                    ChoiceTrainingModal.Close();
                }
            }
            else if (CurrentStep == 5)
            {
                // The claim text is formatted only once, while the label is still empty, using the
                // first word of the benefits modal title; a title "Speed boost" fills the
                // placeholder with "Speed".
                if (string.IsNullOrEmpty(ListTutorialSteps[CurrentStep].TextLabel.text))
                {
                    ListTutorialSteps[CurrentStep].ConfigureTextLabel(string.Format(Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_OUTGAME_TUTORIAL_I_CLAIM"), BenefitsTrainingModal.titleLabel.text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0]));
                }

                // After the benefits modal closes, the overlay alpha rises by half of the frame
                // time each frame, so from 0 it takes two seconds to reach 1; the step's panel
                // fades out in mirror, and Next runs only when the overlay is fully opaque.
                if (!BenefitsTrainingModal.gameObject.activeInHierarchy)
                {
                    if (tutorialOverlay.color.a < 1)
                    {
                        float alpha = Mathf.Min(tutorialOverlay.color.a + Time.deltaTime * 0.5f, 1f);
                        tutorialOverlay.color = new Color(tutorialOverlay.color.r, tutorialOverlay.color.g, tutorialOverlay.color.b, alpha);

                        ListTutorialSteps[CurrentStep].CanvasGroup.alpha = 1 - alpha;
                    }
                    else
                    {
                        Next();
                    }
                }

                if (ChoiceTrainingModal.gameObject.activeInHierarchy)
                {
                    ChoiceTrainingModal.Close();
                }
            }
    }

    /// <summary>
    /// Forwards a claim click to the benefits modal's confirm callback, but only while that modal
    /// is visible, so a click at any other time does nothing.
    /// </summary>
    public void ClaimBenefitsClicked()
    {
        if (BenefitsTrainingModal.gameObject.activeInHierarchy)
        {
            BenefitsTrainingModal.onConfirm();
        }
    }
}
