/*
 * Keeps one object alive across scene loads that adds a Colosseum entry to the main menu and
 * manages the colosseum stage's extra UI. On the first load of the scene named Stage_Hod_New it
 * registers an icon set and clones the last menu item into a Colosseum button. That button is
 * rewired to open battle preparation for the pvp stage. Each frame, Update keeps the floor
 * selection component alive only while the pvp stage is in character edit. During a pvp battle it
 * creates, shows and hides the skip button and turn text, and destroys both once that battle state
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI;
using Battle;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using LOR_DiceSystem;
using Workshop;

namespace EvmeTro
{
    class PhaseChecker : MonoBehaviour
    {
        internal SkipButtonObject skipButtonOb;
        /// <summary>
        /// Set once the menu entry is built; Update does nothing before that, and later scene loads
        /// do not repeat the setup.
        /// </summary>
        bool inited;
        ColosseumSephirahList PreparationOb;
        /// <summary>
        /// Icon set for the colosseum; ColosseumSephirahList swaps its sprites to the chosen
        /// floor's icon.
        /// </summary>
        internal UIIconManager.IconSet colosseumIcon;
        internal static CurrentTurnText turnText;
        UIMenuItem colosseumButton;
        void Awake()
        {
            // Surviving scene changes keeps the sceneLoaded handler and Update running.
            GameObject.DontDestroyOnLoad(this.gameObject);
            SceneManager.sceneLoaded += OnLoadedComplete;
        }
        void OnLoadedComplete(Scene currentScene, LoadSceneMode sceneMode)
        {
            if (currentScene.name == "Stage_Hod_New" & !inited)
            {
                colosseumIcon = new UIIconManager.IconSet();
                // Colours are clear, and both sprites start as the floor icon at index 1 until a
                // floor is chosen.
                colosseumIcon.color = Color.clear;
                colosseumIcon.colorGlow = Color.clear;
                colosseumIcon.icon = UISpriteDataManager.instance._floorIconSet[1].icon;
                colosseumIcon.iconGlow = UISpriteDataManager.instance._floorIconSet[1].icon;
                colosseumIcon.type = "PVP_Colosseum";
                UISpriteDataManager.instance.StoryIcons.Add(colosseumIcon);
                List<UIMenuItem> menuItems = ((UIControlButtonPanel)UIController.Instance.GetUIPanel(UIPanelType.ControlButtons)).menuItems;
                // The last menu item is cloned into the same parent, then relabelled, given its
                // own artwork and shifted down.
                colosseumButton = UnityEngine.Object.Instantiate<UIMenuItem>(menuItems.Last<UIMenuItem>(), menuItems.Last<UIMenuItem>().transform.parent);
                colosseumButton.text.SetText("Colosseum");
                colosseumButton.icon.sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "PVP_Colosseum.png");
                colosseumButton._tapState = UIMainMenuTap.Etc; // Makes it get put in the extras/etc menu
                colosseumButton.transform.localPosition -= new UnityEngine.Vector3(0, 90);
                // Only the click and submit entries on the clone's fourth child are rewired.
                List<EventTrigger.Entry> clickEntries = colosseumButton.transform.GetChild(3).GetComponent<EventTrigger>().triggers.FindAll((x) => x.eventID == EventTriggerType.Submit | x.eventID == EventTriggerType.PointerClick);
                foreach (EventTrigger.Entry entry in clickEntries)
                {
                    // When Start_EndContents equals 1 the loop stops at the first entry, so none
                    // of the cloned handlers are replaced.
                    if (LibraryModel.Instance.PlayHistory.Start_EndContents == 1)
                    {
                        break;
                    }
                    entry.callback.RemoveAllListeners();
                    entry.callback.AddListener((x) =>
                    {
                        if (UIControlManager.GetInpuTypeOf(x) == InputType.Joystick)
                        {
                            return;
                        }
                        // Looks up the pvp stage, gives the controller the UI's current sephirah,
                        // and starts the stage by invitation with null as the second argument
                        // before opening battle preparation.
                        StageClassInfo stage = Singleton<StageClassInfoList>.Instance.GetData(EvmeTro_Initializer.pvpStage);
                        Singleton<StageController>.Instance.SetCurrentSephirah(UIController.Instance.CurrentSephirah);
                        UIController.Instance._uiData.stage = stage;
                        Singleton<StageController>.Instance.InitStageByInvitation(stage, null);
                        UIController.Instance.OpenBattlePrepare();
                    });
                }
                menuItems.Add(colosseumButton);
                inited = true;
            }
        }
        void Update()
        {
            if (!inited)
            {
                return;
            }
            // The floor selection component is created once on entering character edit for the pvp
            // stage, and destroyed when the phase changes or the stage is no longer the pvp stage.
            if (UIController.Instance.CurrentUIPhase == UI.UIPhase.CharacterEdit && Singleton<StageController>.Instance.GetStageModel()?.ClassInfo.id == EvmeTro_Initializer.pvpStage && PreparationOb == null)
            {
                PreparationOb = new GameObject("SephirahList").AddComponent<ColosseumSephirahList>();
            }
            else if (UIController.Instance.CurrentUIPhase != UI.UIPhase.CharacterEdit && PreparationOb != null)
            {
                Destroy(PreparationOb);
                PreparationOb = null;
            }
            else if(PreparationOb != null)
            {
                if(Singleton<StageController>.Instance.GetStageModel()?.ClassInfo.id != EvmeTro_Initializer.pvpStage)
                {
                    Destroy(PreparationOb);
                    PreparationOb = null;
                }
            }
            // The skip button and turn text are handled only in a pvp battle that has units; any
            // other case falls through to the cleanup at the end.
            if(Singleton<StageController>.Instance.State == StageController.StageState.Battle)
            {
                if (Singleton<StageController>.Instance.GetStageModel()?.ClassInfo.id == EvmeTro_Initializer.pvpStage)
                {
                    if(BattleObjectManager.instance._unitList.Count > 0)
                    {
                        // Both objects are created on the first such frame and reused after that.
                        if(skipButtonOb == null)
                        {
                            skipButtonOb = SkipButtonObject.CreateButton();
                        }
                        if(turnText == null)
                        {
                            turnText = CurrentTurnText.CreateText();
                        }
                        // Shown during the player draw phase when no ally or enemy die is
                        // selected, hidden otherwise.
                        if (Singleton<StageController>.Instance.phase == StageController.StagePhase.PlayerDrawPhase && SingletonBehavior<BattleManagerUI>.Instance.selectedAllyDice == null && SingletonBehavior<BattleManagerUI>.Instance.selectedEnemyDice == null && !skipButtonOb.gameObject.activeSelf)
                        {
                            skipButtonOb.gameObject.SetActive(true);
                        }
                        else if(Singleton<StageController>.Instance.phase != StageController.StagePhase.PlayerDrawPhase || SingletonBehavior<BattleManagerUI>.Instance.selectedAllyDice != null || SingletonBehavior<BattleManagerUI>.Instance.selectedEnemyDice != null)
                        {
                            if (skipButtonOb.gameObject.activeSelf)
                            {
                                skipButtonOb.gameObject.SetActive(false);
                            }
                        }
                        // Also shown when neither unit information panel is open and hidden when
                        // either is, which can turn the button back on after the check above hid
                        // it.
                        if (!SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformation._isShowPanel && !SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformationPlayer._isShowPanel && !skipButtonOb.gameObject.activeSelf)
                        {
                            skipButtonOb.gameObject.SetActive(true);
                        }
                        else if(SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformation._isShowPanel || SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformationPlayer._isShowPanel)
                        {
                            if (skipButtonOb.gameObject.activeSelf)
                            {
                                skipButtonOb.gameObject.SetActive(false);
                            }
                        }
                        // Outside the draw phase, if the button ended up visible while the turn
                        // text is active, both are hidden; in every other case the frame ends
                        // here.
                        if (!(Singleton<StageController>.Instance.phase != StageController.StagePhase.PlayerDrawPhase && skipButtonOb.gameObject.activeSelf && turnText.gameObject.activeSelf))
                        {
                            return;
                        }
                        turnText.gameObject.SetActive(false);
                        skipButtonOb.gameObject.SetActive(false);
                        return;
                    }
                }
            }
            // When the stage is not the pvp stage, the state is not battle, or no units remain,
            // both objects are destroyed and cleared so the next pvp battle creates them again.
            if(skipButtonOb != null)
            {
                if (Singleton<StageController>.Instance.GetStageModel()?.ClassInfo.id != EvmeTro_Initializer.pvpStage || Singleton<StageController>.Instance.State != StageController.StageState.Battle || BattleObjectManager.instance._unitList.Count <= 0)
                {
                    Destroy(skipButtonOb.gameObject);
                    skipButtonOb = null;
                    Destroy(turnText.gameObject);
                    turnText = null;
                }
            }
        }
    }
}
