/*
 * Runs a two-sided battle mode on one stage, where a single player takes turns controlling both
 * teams, and it also swaps in a custom colosseum map and loads that map's audio at start-up.
 * Harmony postfixes on unit creation record each unit in
 * EnemyTeamStageManager_MomentoDePvP.originPlayerList or originEnemyList and give it the mode's
 * buff and passives. ChangeRightAsPlayer and ChangeLeftAsPlayer later walk those two lists to flip
 * factions, dice info panels, owner floors, the special-card singleton and the ally direction, and
 * isLeftPlayer records which side now holds control. Other patches trigger those swaps after a
 * card is placed or around emotion-card selection, recolour speed dice, and suppress vanilla
 * updates and inputs the mode does not use. Most patches act only when the current stage id equals
 * pvpStage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UI;
using LOR_DiceSystem;
using LOR_XML;
using Mod;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using LOR_BattleUnit_UI;

namespace EvmeTro
{
    /// <summary>
    /// Mod entry point: the loader calls the OnInitializeMod override, and the nested PatchList
    /// class holds every Harmony patch this class applies.
    /// </summary>
    public class EvmeTro_Initializer : ModInitializer
    {
        /// <summary>
        /// Set at start-up by LoadModFolder and used to find ColosseumMap.ogg, so it must be
        /// assigned before any path is built from it.
        /// </summary>
        internal static DirectoryInfo MyCurrentFolder;
        /// <summary>
        /// Used only to filter this mod's entries out of the error log; the Harmony instance id is
        /// a separate literal with the same text.
        /// </summary>
        internal static readonly string MyUniqueID = "EvmeTro";

		public static BattleUnitInformationUI ui_unitInformationPlayer;
		public static BattleUnitInformationUI ui_unitInformation;

		/// <summary>
		/// Set by the ApplySelectedCard prefix to whether the selected card has CardRange.Instance
		/// range; while it is true, the postfix returns before any side swap.
		/// </summary>
		internal static bool isOnplay;
		/// <summary>
		/// Both values are captured by the ApplySelectedCard prefix from the hand UI before the
		/// original method runs.
		/// </summary>
		internal static BattleUnitModel selectedUnit;
		internal static int cardOrder;
		/// <summary>
		/// True after ChangeLeftAsPlayer and false after ChangeRightAsPlayer, which decides dice
		/// colours, which floor model is reported and which unforced swap is allowed; it starts
		/// false, the same value ChangeRightAsPlayer leaves.
		/// </summary>
		internal static bool isLeftPlayer;
		/// <summary>
		/// Compared with the current stage's ClassInfo.id in nearly every patch to limit their
		/// effects to this one stage.
		/// </summary>
		internal static readonly LorId pvpStage = new LorId("EvmeTro", 13516167);
		/// <summary>
		/// Built by the static field initializer, so the PhaseChecker GameObject exists once this
		/// class's static fields are initialized; OnPointerUp hides its skip button.
		/// </summary>
		internal static readonly PhaseChecker phaseChecker = new GameObject("PhaseChecker").AddComponent<PhaseChecker>();
		/// <summary>
		/// Stays null if the audio file fails to load, because MusictoAudioClip returns null on a
		/// request error.
		/// </summary>
		internal static AudioClip mapSound;

        /// <summary>
        /// Order matters: the folder must be found before the audio path is built, and the
        /// error-log cleanup runs before patching, so a patch failure logged here is not removed by
        /// that filter.
        /// </summary>
        public override void OnInitializeMod()
        {
            MyCurrentFolder = LoadModFolder();
            mapSound = MusictoAudioClip(Path.Combine(MyCurrentFolder.FullName, "ColosseumMap.ogg"), AudioType.OGGVORBIS);

            // Removes only entries that contain both the mod id and the duplicate-assembly
            // message, so other errors about this mod stay visible.
            ModContentManager.Instance.GetErrorLogs().RemoveAll(x => x.Contains(MyUniqueID) && x.Contains("The same assembly name already exists."));

            try
            {
                // Applies the patch methods declared on PatchList; if Harmony throws, the inner
                // exception's message is logged when there is one, otherwise the exception's own
                // message.
                new Harmony("EvmeTro").CreateClassProcessor(typeof(PatchList)).Patch();
            }
            catch (HarmonyException e)
            {
                ModContentManager.Instance.AddErrorLog((e.InnerException != null) ? e.InnerException.Message : e.Message);
            }
        }

        /// <summary>
        /// Loads a local audio file through UnityWebRequest and spins until isDone, so the call
        /// blocks the calling thread until the file has been read. On an HTTP or network error it
        /// returns null; otherwise the clip takes the file name without its extension, so
        /// ".../ColosseumMap.ogg" yields a clip named "ColosseumMap".
        /// </summary>
        public static AudioClip MusictoAudioClip(string filePath, AudioType audioType)
        {
            string filename = Path.GetFileNameWithoutExtension(filePath);
            UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip($"file:///{filePath}", audioType);
            req.SendWebRequest();
            while (!req.isDone) { }
            if (req.isHttpError || req.isNetworkError)
            {
                return null;
            }
            AudioClip clip = DownloadHandlerAudioClip.GetContent(req);
            clip.name = filename;
            return clip;
        }

        /// <summary>
        /// Gives control to the side whose units were created as librarians (originPlayerList) and
        /// sends the originally enemy units back to the Enemy faction. Passing force skips the turn
        /// check, and ApplySelectedCard, OnPointerUp and RoundEndPhase_ChoiceEmotionCard call this
        /// method. Does nothing when the battle has no units.
        /// </summary>
        public static void ChangeRightAsPlayer(bool force)
        {
            if (BattleObjectManager.instance._unitList.Count <= 0)
            {
                return;
            }
            // forceTrue is raised only around the controllability check below and is cleared on
            // both paths before any faction is changed.
            EnemyTeamStageManager_MomentoDePvP.forceTrue = true;
            if (!force)
            {
                // Unforced, the swap happens only while the left side is controlled and at least
                // one unit now in the Enemy faction is controllable and not in BREAK. For example,
                // if every unit on the other side is broken, the method returns and the same side
                // keeps placing cards.
                if (!isLeftPlayer || !BattleObjectManager.instance._unitList.Exists(x => x.faction == Faction.Enemy && x.bufListDetail.IsControlable() && x.turnState != BattleUnitTurnState.BREAK))
                {
                    EnemyTeamStageManager_MomentoDePvP.forceTrue = false;
                    return;
                }
            }
            EnemyTeamStageManager_MomentoDePvP.forceTrue = false;
            // Original enemy units become the Enemy faction again and are owned by the colosseum's
            // currentSephirah floor.
            EnemyTeamStageManager_MomentoDePvP.originEnemyList.ForEach(x => {
                x.faction = Faction.Enemy;
                // Every speed die of the unit is re-pointed to the two info panels, with enemyinfo
                // set to the enemy panel and playerinfo to the player panel; ChangeLeftAsPlayer
                // uses the reverse assignment.
                x.view.speedDiceSetterUI._speedDices.ForEach(y =>
                {
                    y.enemyinfo = BattleManagerUI.Instance.ui_unitInformation;
                    y.playerinfo = BattleManagerUI.Instance.ui_unitInformationPlayer;
                });
                x.UnitData.unitData._ownerSephirah = ColosseumSephirahList.currentSephirah;
                // The buff and the hidden passive are added only if missing, so repeated swaps do
                // not stack them on a unit that was already set up at creation.
                if (!x.bufListDetail.HasBuf<EnemyTeamStageManager_MomentoDePvP.SubBuf>())
                {
                    x.bufListDetail.AddBuf(new EnemyTeamStageManager_MomentoDePvP.SubBuf());
                }
                if (!x.passiveDetail.HasPassive<PassiveAbility_135161769>())
                {
                    PassiveAbility_135161769 passive = new PassiveAbility_135161769();
                    x.passiveDetail.PassiveList.Add(passive);
                    passive.Init(x);
                    passive.OnCreated();
                    passive.Hide();
                }
                // Replaces passives in place at the same list index: PassiveAbility_250036 becomes
                // PassiveAbility_13516168, PassiveAbility_260001 becomes PassiveAbility_13516170,
                // and PassiveAbility_1300001 becomes PassiveAbility_13516171. Each new passive
                // gets Init and OnCreated for this unit.
                for (int i = 0; i < x.passiveDetail.PassiveList.Count; i++)
                {
                    PassiveAbilityBase passive = x.passiveDetail.PassiveList[i];
                    if (passive is PassiveAbility_250036)
                    {
                        x.passiveDetail.PassiveList[i] = new PassiveAbility_13516168();
                        x.passiveDetail.PassiveList[i].Init(x);
                        x.passiveDetail.PassiveList[i].OnCreated();
                    }
                    else if (passive is PassiveAbility_260001)
                    {
                        x.passiveDetail.PassiveList[i] = new PassiveAbility_13516170();
                        x.passiveDetail.PassiveList[i].Init(x);
                        x.passiveDetail.PassiveList[i].OnCreated();
                    }
					else if (passive is PassiveAbility_1300001)
					{
						x.passiveDetail.PassiveList[i] = new PassiveAbility_13516171();
						x.passiveDetail.PassiveList[i].Init(x);
						x.passiveDetail.PassiveList[i].OnCreated();
					}
				}
            });
            // Librarian-created units become the Player faction again and return to the
            // originalSephirah floor.
            EnemyTeamStageManager_MomentoDePvP.originPlayerList.ForEach(x => {
                x.faction = Faction.Player;
                x.view.speedDiceSetterUI._speedDices.ForEach(y =>
                {
                    y.enemyinfo = BattleManagerUI.Instance.ui_unitInformation;
                    y.playerinfo = BattleManagerUI.Instance.ui_unitInformationPlayer;
                });
                x.UnitData.unitData._ownerSephirah = ColosseumSephirahList.originalSephirah;
                if (!x.bufListDetail.HasBuf<EnemyTeamStageManager_MomentoDePvP.SubBuf>())
                {
                    x.bufListDetail.AddBuf(new EnemyTeamStageManager_MomentoDePvP.SubBuf());
                }
                if (!x.passiveDetail.HasPassive<PassiveAbility_135161769>())
                {
                    PassiveAbility_135161769 passive = new PassiveAbility_135161769();
                    x.passiveDetail.PassiveList.Add(passive);
                    passive.Init(x);
                    passive.OnCreated();
                    passive.Hide();
                }
                for (int i = 0; i < x.passiveDetail.PassiveList.Count; i++)
                {
                    PassiveAbilityBase passive = x.passiveDetail.PassiveList[i];
                    if (passive is PassiveAbility_250036)
                    {
                        x.passiveDetail.PassiveList[i] = new PassiveAbility_13516168();
                        x.passiveDetail.PassiveList[i].Init(x);
                        x.passiveDetail.PassiveList[i].OnCreated();
                    }
                    else if (passive is PassiveAbility_260001)
                    {
                        x.passiveDetail.PassiveList[i] = new PassiveAbility_13516170();
                        x.passiveDetail.PassiveList[i].Init(x);
                        x.passiveDetail.PassiveList[i].OnCreated();
                    }
					else if (passive is PassiveAbility_1300001)
					{
						x.passiveDetail.PassiveList[i] = new PassiveAbility_13516171();
						x.passiveDetail.PassiveList[i].Init(x);
						x.passiveDetail.PassiveList[i].OnCreated();
					}
				}
            });
            // The ally side, the isLeftPlayer flag, the special-card singleton and the current
            // floor are all set to the original librarian side's values; ChangeLeftAsPlayer sets
            // the modified ones.
            Singleton<StageController>.Instance._allyFormationDirection = Direction.RIGHT;
            isLeftPlayer = false;
            Singleton<SpecialCardListModel>._instance = ColosseumSephirahList.originalSpecialCard;
            Singleton<StageController>.Instance._currentFloor = ColosseumSephirahList.originalSephirah;
            // The selected colosseum floor's team is marked as Enemy, and the available floor
            // whose Sephirah is originalSephirah is marked as the Player team.
            ColosseumSephirahList.currentSelectedFloor.team.faction = Faction.Enemy;
            StageLibraryFloorModel floor = Singleton<StageController>.Instance.GetStageModel().GetAvailableFloorList().Find(x => x.Sephirah == ColosseumSephirahList.originalSephirah);
            floor.team.faction = Faction.Player;
            if (floor.team.faction == ColosseumSephirahList.currentSelectedFloor.team.faction)
            {
                ColosseumSephirahList.currentSelectedFloor.team.faction = Faction.Enemy;
                floor.team.faction = Faction.Player;
            }
            // The unit summary is rebuilt from the full unit list so it reflects the new factions.
            BattleManagerUI.Instance.ui_unitListInfoSummary.Initialize(BattleObjectManager.instance.GetList());
            if (PhaseChecker.turnText != null)
            {
                PhaseChecker.turnText.ChangeText();
            }
            // Both info panels drop any selected card and close, and the hand's speed-dice hover
            // handler is cleared, so no selection made for the previous side carries over.
            BattleManagerUI.Instance.ui_unitInformation.ReleaseSelectedCard();
            BattleManagerUI.Instance.ui_unitInformation.CloseUnitInformation(true);
            BattleManagerUI.Instance.ui_unitInformationPlayer.ReleaseSelectedCard();
            BattleManagerUI.Instance.ui_unitInformationPlayer.CloseUnitInformation(true);
            BattleManagerUI.Instance.ui_unitCardsInHand.OnPointerOverInSpeedDice = null;
            BattleManagerUI.Instance.ui_unitCardsInHand.SetToDefault();
        }

        /// <summary>
        /// Mirror of ChangeRightAsPlayer that hands control to the originally enemy units.
        /// Unforced, it proceeds only while the right side is controlled and some unit now in the
        /// Enemy faction is controllable and not in BREAK. As in the other method, forceTrue is
        /// raised only for that check.
        /// </summary>
        public static void ChangeLeftAsPlayer(bool force)
        {
            if (BattleObjectManager.instance._unitList.Count <= 0)
            {
                return;
            }
            EnemyTeamStageManager_MomentoDePvP.forceTrue = true;
            if (!force)
            {
                if (isLeftPlayer || !BattleObjectManager.instance._unitList.Exists(x => x.faction == Faction.Enemy && x.bufListDetail.IsControlable() && x.turnState != BattleUnitTurnState.BREAK))
                {
                    EnemyTeamStageManager_MomentoDePvP.forceTrue = false;
                    return;
                }
            }
            EnemyTeamStageManager_MomentoDePvP.forceTrue = false;
            // Original enemy units join the Player faction and take the originalSephirah floor as
            // owner, so they act as the player's librarians while this side is in control.
            EnemyTeamStageManager_MomentoDePvP.originEnemyList.ForEach(x => {
                x.faction = Faction.Player;
                x.view.speedDiceSetterUI._speedDices.ForEach(y =>
                {
                    // The two info panel assignments are swapped relative to ChangeRightAsPlayer
                    // for every die on both sides.
                    y.enemyinfo = BattleManagerUI.Instance.ui_unitInformationPlayer;
                    y.playerinfo = BattleManagerUI.Instance.ui_unitInformation;
                });
                x.UnitData.unitData._ownerSephirah = ColosseumSephirahList.originalSephirah;
                if (!x.bufListDetail.HasBuf<EnemyTeamStageManager_MomentoDePvP.SubBuf>())
                {
                    x.bufListDetail.AddBuf(new EnemyTeamStageManager_MomentoDePvP.SubBuf());
                }
                if (!x.passiveDetail.HasPassive<PassiveAbility_135161769>())
                {
                    PassiveAbility_135161769 passive = new PassiveAbility_135161769();
                    x.passiveDetail.PassiveList.Add(passive);
                    passive.Init(x);
                    passive.OnCreated();
                    passive.Hide();
                }
                for (int i = 0; i < x.passiveDetail.PassiveList.Count; i++)
                {
                    PassiveAbilityBase passive = x.passiveDetail.PassiveList[i];
                    if (passive is PassiveAbility_250036)
                    {
                        x.passiveDetail.PassiveList[i] = new PassiveAbility_13516168();
                        x.passiveDetail.PassiveList[i].Init(x);
                        x.passiveDetail.PassiveList[i].OnCreated();
                    }
                    else if (passive is PassiveAbility_260001)
                    {
                        x.passiveDetail.PassiveList[i] = new PassiveAbility_13516170();
                        x.passiveDetail.PassiveList[i].Init(x);
                        x.passiveDetail.PassiveList[i].OnCreated();
                    }
					else if (passive is PassiveAbility_1300001)
					{
						x.passiveDetail.PassiveList[i] = new PassiveAbility_13516171();
						x.passiveDetail.PassiveList[i].Init(x);
						x.passiveDetail.PassiveList[i].OnCreated();
					}
				}
            });
            EnemyTeamStageManager_MomentoDePvP.originPlayerList.ForEach(x => {
                // Librarian-created units drop to the Enemy faction and take currentSephirah as
                // owner floor.
                x.faction = Faction.Enemy;
                x.view.speedDiceSetterUI._speedDices.ForEach(y =>
                {
                    y.enemyinfo = BattleManagerUI.Instance.ui_unitInformationPlayer;
                    y.playerinfo = BattleManagerUI.Instance.ui_unitInformation;
                });
                x.UnitData.unitData._ownerSephirah = ColosseumSephirahList.currentSephirah;
                if (!x.bufListDetail.HasBuf<EnemyTeamStageManager_MomentoDePvP.SubBuf>())
                {
                    x.bufListDetail.AddBuf(new EnemyTeamStageManager_MomentoDePvP.SubBuf());
                }
                if (!x.passiveDetail.HasPassive<PassiveAbility_135161769>())
                {
                    PassiveAbility_135161769 passive = new PassiveAbility_135161769();
                    x.passiveDetail.PassiveList.Add(passive);
                    passive.Init(x);
                    passive.OnCreated();
                    passive.Hide();
                }
                for (int i = 0; i < x.passiveDetail.PassiveList.Count; i++)
                {
                    PassiveAbilityBase passive = x.passiveDetail.PassiveList[i];
                    if (passive is PassiveAbility_250036)
                    {
                        x.passiveDetail.PassiveList[i] = new PassiveAbility_13516168();
                        x.passiveDetail.PassiveList[i].Init(x);
                        x.passiveDetail.PassiveList[i].OnCreated();
                    }
                    else if (passive is PassiveAbility_260001)
                    {
                        x.passiveDetail.PassiveList[i] = new PassiveAbility_13516170();
                        x.passiveDetail.PassiveList[i].Init(x);
                        x.passiveDetail.PassiveList[i].OnCreated();
                    }
					else if (passive is PassiveAbility_1300001)
					{
						x.passiveDetail.PassiveList[i] = new PassiveAbility_13516171();
						x.passiveDetail.PassiveList[i].Init(x);
						x.passiveDetail.PassiveList[i].OnCreated();
					}
				}
            });
            // The ally direction becomes LEFT, isLeftPlayer becomes true, and the modified
            // special-card list and currentSephirah become the active ones.
            Singleton<StageController>.Instance._allyFormationDirection = Direction.LEFT;
            isLeftPlayer = true;
            Singleton<SpecialCardListModel>._instance = ColosseumSephirahList.modifiedSpecialCard;
            Singleton<StageController>.Instance._currentFloor = ColosseumSephirahList.currentSephirah;
            // The selected colosseum floor now counts as the player's team and the original
            // librarian floor as the enemy's.
            ColosseumSephirahList.currentSelectedFloor.team.faction = Faction.Player;
            StageLibraryFloorModel floor = Singleton<StageController>.Instance.GetStageModel().GetAvailableFloorList().Find(x => x.Sephirah == ColosseumSephirahList.originalSephirah);
            floor.team.faction = Faction.Enemy;
            if (floor.team.faction == ColosseumSephirahList.currentSelectedFloor.team.faction)
            {
                ColosseumSephirahList.currentSelectedFloor.team.faction = Faction.Player;
                floor.team.faction = Faction.Enemy;
            }
            BattleManagerUI.Instance.ui_unitListInfoSummary.Initialize(BattleObjectManager.instance.GetList());
            if (PhaseChecker.turnText != null)
            {
                PhaseChecker.turnText.ChangeText();
            }
            BattleManagerUI.Instance.ui_unitInformation.ReleaseSelectedCard();
            BattleManagerUI.Instance.ui_unitInformation.CloseUnitInformation(true);
            BattleManagerUI.Instance.ui_unitInformationPlayer.ReleaseSelectedCard();
            BattleManagerUI.Instance.ui_unitInformationPlayer.CloseUnitInformation(true);
            BattleManagerUI.Instance.ui_unitCardsInHand.OnPointerOverInSpeedDice = null;
            BattleManagerUI.Instance.ui_unitCardsInHand.SetToDefault();
        }

		/// <summary>
		/// Recolours one speed die. Whatever the faction, the frame sprites come from the enemy
		/// set, tinted cyan (0.5, 1, 1) when factionForDiceColor is Player and red otherwise, while
		/// the number, range and roulette images take textColor. Returns without change when the
		/// die is null.
		/// </summary>
		public static void UI_ChangeSpeedDiceColor(SpeedDiceUI speedDiceUI, Color textColor, Faction factionForDiceColor)
		{
			if (speedDiceUI == null)
			{
				return;
			}
			speedDiceUI.img_normalFrame.sprite = speedDiceUI.Refs.ref_normalFrame_enemy;
			speedDiceUI.img_normalFrame.color = ((factionForDiceColor == Faction.Player) ? new Color(0.5f, 1f, 1f) : new Color(1f, 0f, 0f));
			speedDiceUI.img_lightFrame.sprite = speedDiceUI.Refs.ref_lightFrame_enemy;
			speedDiceUI.img_lightFrame.color = ((factionForDiceColor == Faction.Player) ? new Color(0.5f, 1f, 1f) : new Color(1f, 0f, 0f));
			speedDiceUI.img_highlightFrame.sprite = speedDiceUI.Refs.ref_linearDodgeFrame_enemy;
			speedDiceUI.img_highlightFrame.color = ((factionForDiceColor == Faction.Player) ? new Color(0.5f, 1f, 1f) : new Color(1f, 0f, 0f));
			// Both panel fields end up pointing to the panel of the unit's current faction: a
			// Player unit gets the player panel for playerinfo and enemyinfo, and an Enemy unit
			// gets the enemy panel for both.
			speedDiceUI.playerinfo = ((speedDiceUI.view.model.faction == Faction.Player) ? BattleManagerUI.Instance.ui_unitInformationPlayer : BattleManagerUI.Instance.ui_unitInformation);
			speedDiceUI.enemyinfo = ((speedDiceUI.view.model.faction == Faction.Enemy) ? BattleManagerUI.Instance.ui_unitInformation : BattleManagerUI.Instance.ui_unitInformationPlayer);
			speedDiceUI._txtSpeedRange.color = textColor;
			speedDiceUI._rouletteImg.color = textColor;
			speedDiceUI._txtSpeedMax.color = textColor;
			speedDiceUI.img_tensNum.color = textColor;
			speedDiceUI.img_unitsNum.color = textColor;
			// Color is a struct passed by value, so this changes only the local copy. With the
			// alpha of 1 passed by the Init patch, the broken and locked images get 0.4.
			textColor.a -= 0.6f;
			speedDiceUI.img_breakedFrame.color = textColor;
			speedDiceUI.img_breakedLinearDodge.color = textColor;
			speedDiceUI.img_lockedFrame.color = textColor;
			speedDiceUI.img_lockedIcon.color = textColor;
		}


		/// <summary>
		/// Returns the folder holding this assembly, or its parent when that folder is named
		/// exactly "Assemblies". For example, a DLL in "ModRoot/Assemblies" resolves to "ModRoot",
		/// while a DLL directly in "ModRoot" also resolves to "ModRoot".
		/// </summary>
		internal static DirectoryInfo LoadModFolder()
        {
            DirectoryInfo currentfolder = Directory.GetParent(Assembly.GetExecutingAssembly().Location);
            if (currentfolder.Name == "Assemblies")
            {
                return currentfolder.Parent;
            }
            return currentfolder;
        }

        /// <summary>
        /// Holds the Harmony patches. A prefix that returns false skips the original method, and a
        /// postfix with a ref __result replaces the value the original returned.
        /// </summary>
        public class PatchList
        {
            /// <summary>
            /// For the Gaebulsae menu entry, the item is disabled and hidden while clear count 2 is
            /// zero. Otherwise, when Start_EndContents is 1, the item stays visible but cannot be
            /// interacted with and its origin is deactivated; in any other case only its trigger is
            /// re-enabled. This patch applies on every stage.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(UI.UIMenuItem), "CheckLock")]
            public static void UIMenuItem_CheckLock(UIMenuItem __instance)
            {
                if (__instance.TapState == UIMainMenuTap.Gaebulsae)
                {
                    if (LibraryModel.Instance.ClearInfo.GetClearCount(2) == 0)
                    {
                        __instance.SetDisabled();
                        __instance.SetTargetHide();
                    }
                    else
                    {
                        if (LibraryModel.Instance.PlayHistory.Start_EndContents == 1)
                        {
                            __instance.selectable.interactable = false;
                            __instance.selectable.trigger.enabled = false;
                            __instance.SetActiveOrigin(false);
                        }
                        else
                        {
                            __instance.selectable.trigger.enabled = true;
                        }
                    }
                }
            }

            /// <summary>
            /// After vanilla auto-fills cards for non-controllable player units, this postfix does
            /// the same for living Enemy-faction units that are actionable but not controllable.
            /// For every speed die that is not broken and has an empty slot, it sets cardOrder to
            /// that die and applies a card automatically. For example, with three dice where die 1
            /// is broken and die 2 already holds a card, only die 0 is filled.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(StageController), "SetAutoCardForNonControlablePlayer")]
            public static void StageController_SetAutoCardForNonControlablePlayer(StageController __instance)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    EnemyTeamStageManager_MomentoDePvP.forceTrue = true;
                    List<BattleUnitModel> list = BattleObjectManager.instance.GetAliveList(Faction.Enemy).FindAll(x => x.passiveDetail.IsActionable() && x.bufListDetail.IsActionable());
                    if (list != null && list.Count > 0)
                    {
                        foreach (BattleUnitModel battleUnitModel in list)
                        {
                            if (!battleUnitModel.bufListDetail.IsControlable())
                            {
                                for (int i = 0; i < battleUnitModel.speedDiceResult.Count; i++)
                                {
                                    if (!battleUnitModel.speedDiceResult[i].breaked && battleUnitModel.cardSlotDetail.cardAry[i] == null)
                                    {
                                        battleUnitModel.cardOrder = i;
                                        __instance.ApplyPlayerCardAuto(battleUnitModel, i);
                                    }
                                }
                            }
                        }
                        // The target arrows and hand UI are refreshed only when at least one unit
                        // was considered, and forceTrue is cleared afterwards on either path.
                        BattleManagerUI.Instance.ui_TargetArrow.UpdateTargetList();
                        BattleManagerUI.Instance.ui_unitInformation.ReleaseSelectedCard();
                        BattleManagerUI.Instance.ui_unitInformation.CloseUnitInformation(true);
                        BattleManagerUI.Instance.ui_unitCardsInHand.OnPointerOverInSpeedDice = null;
                        BattleManagerUI.Instance.ui_unitCardsInHand.SetToDefault();
                    }
                    EnemyTeamStageManager_MomentoDePvP.forceTrue = false;
                }
            }

            /// <summary>
            /// On the mode's stage, this replaces floor loading with a colosseum map tagged with
            /// the requested sephirah and returns false, so the vanilla floor map is never built.
            /// </summary>
            [HarmonyPrefix, HarmonyPatch(typeof(BattleSceneRoot), "LoadFloor")]
            public static bool BattleSceneRoot_LoadFloor(BattleSceneRoot __instance, SephirahType sephirah)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    MapManager map = ColosseumMapManager.CreateMap();
                    map.sephirahType = sephirah;
                    __instance.mapList.Add(map);
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Whenever either colosseum map prefab is loaded under the battle scene root, the
            /// loaded object is destroyed and the mode's generated map is returned instead. There
            /// is no stage check here.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(Util), "LoadPrefab", new Type[] { typeof(string), typeof(Transform) })]
            static void LoadPrefab(string path, Transform parent, ref GameObject __result)
            {
                if (parent == SingletonBehavior<BattleSceneRoot>.Instance.transform)
                {
                    if (path == "CreatureMaps/CreatureMap_Colosseum" || path == "InvitationMaps/InvitationMap_Colosseum")
                    {
                        if (__result != null)
                        {
                            UnityEngine.Object.Destroy(__result);
                        }
                        __result = ColosseumMapManager.CreateMap().gameObject;
                    }
                }
            }
            /// <summary>
            /// On the mode's stage, when a unit outside the Player faction changes stance, its dice
            /// selections are cleared and its base deck is rebuilt from battle deck 0, keeping the
            /// current hand size. The penetrate, hit and defense patches below use decks 1, 2 and
            /// 3.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(PassiveAbility_250127), "ChangeStance_slash")]
            static void ChangeStance_slash(PassiveAbility_250127 __instance)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    if (__instance.owner.faction != Faction.Player)
                    {
                        __instance.owner.view.speedDiceSetterUI.DeselectAll();
                        __instance.owner.ChangeBaseDeck(__instance.owner.UnitData.unitData.GetDeckForBattle(0), __instance.owner.allyCardDetail.GetHand().Count);
                    }
                }
            }

            /// <summary>
            /// Same as the slash case, using battle deck index 1.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(PassiveAbility_250127), "ChangeStance_penetrate")]
            static void ChangeStance_penetrate(PassiveAbility_250127 __instance)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    if (__instance.owner.faction != Faction.Player)
                    {
                        __instance.owner.view.speedDiceSetterUI.DeselectAll();
                        __instance.owner.ChangeBaseDeck(__instance.owner.UnitData.unitData.GetDeckForBattle(1), __instance.owner.allyCardDetail.GetHand().Count);
                    }
                }
            }

            /// <summary>
            /// Same as the slash case, using battle deck index 2.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(PassiveAbility_250127), "ChangeStance_hit")]
            static void ChangeStance_hit(PassiveAbility_250127 __instance)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    if (__instance.owner.faction != Faction.Player)
                    {
                        __instance.owner.view.speedDiceSetterUI.DeselectAll();
                        __instance.owner.ChangeBaseDeck(__instance.owner.UnitData.unitData.GetDeckForBattle(2), __instance.owner.allyCardDetail.GetHand().Count);
                    }
                }
            }

            /// <summary>
            /// Same as the slash case, using battle deck index 3.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(PassiveAbility_250127), "ChangeStance_defense")]
            static void ChangeStance_defense(PassiveAbility_250127 __instance)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    if (__instance.owner.faction != Faction.Player)
                    {
                        __instance.owner.view.speedDiceSetterUI.DeselectAll();
                        __instance.owner.ChangeBaseDeck(__instance.owner.UnitData.unitData.GetDeckForBattle(3), __instance.owner.allyCardDetail.GetHand().Count);
                    }
                }
            }
            /// <summary>
            /// On the mode's stage, this skips the input controller's whole update on any frame
            /// where the left-stick button is pressed.
            /// </summary>
            [HarmonyPrefix, HarmonyPatch(typeof(BattleUIInputController), "Update")]
            static bool Update(BattleUIInputController __instance)
            {
                if (Input.GetButtonDown("Button_LeftStick") && Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// On the mode's stage, this skips the hand UI's whole update on any frame where Tab is
            /// pressed.
            /// </summary>
            [HarmonyPrefix, HarmonyPatch(typeof(BattleUnitCardsInHandUI), "Update")]
            static bool Update()
            {
                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    if (Singleton<StageController>.Instance.GetStageModel()?.ClassInfo.id == pvpStage)
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Skips random emotion-card picking on the mode's stage and lets it run everywhere
            /// else.
            /// </summary>
            [HarmonyPrefix, HarmonyPatch(typeof(StageWaveModel), "PickRandomEmotionCard")]
            static bool PickRandomEmotionCard()
            {
                return Singleton<StageController>.Instance.GetStageModel().ClassInfo.id != pvpStage;
            }

            /// <summary>
            /// A void prefix, so the original click handling always runs afterwards. If the left
            /// side is controlled and the button is interactable with the pointer inside it,
            /// control is first forced back to the right side and the turn text and skip button are
            /// hidden.
            /// </summary>
            [HarmonyPrefix, HarmonyPatch(typeof(BattleEmotionInfo_CenterBtn), "OnPointerUp")]
            static void OnPointerUp(BattleEmotionInfo_CenterBtn __instance)
            {
                if (isLeftPlayer)
                {
                    if (__instance._bInteractable && __instance._bEntered)
                    {
                        ChangeRightAsPlayer(true);
                        if (PhaseChecker.turnText != null && PhaseChecker.turnText.gameObject.activeSelf)
                        {
                            PhaseChecker.turnText.gameObject.SetActive(false);
                        }
                        if (phaseChecker.skipButtonOb != null && phaseChecker.skipButtonOb.gameObject.activeSelf)
                        {
                            phaseChecker.skipButtonOb.gameObject.SetActive(false);
                        }
                    }
                }
            }

            /// <summary>
            /// Priority 100 makes this postfix run after postfixes with default priority, so its
            /// colours are the last ones applied. Checked case by case, colour follows the side a
            /// unit was created on, not who currently controls it. Librarian-created units are
            /// Player when right is controlled and Enemy when left is, and both branches give them
            /// blue text with cyan frames; the other side always gets red.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(SpeedDiceUI), "Init"), HarmonyPriority(100)]
            static void Init(SpeedDiceUI __instance)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    if (isLeftPlayer && __instance.view.model.faction == Faction.Player)
                    {
                        UI_ChangeSpeedDiceColor(__instance, new Color(0.9f, 0.4f, 0.4f, 1), Faction.Enemy);
                    }
                    else if (!isLeftPlayer && __instance.view.model.faction == Faction.Player)
                    {
                        UI_ChangeSpeedDiceColor(__instance, new Color(0.5f, 0.6f, 0.9f, 1), Faction.Player);
                    }
                    else if (isLeftPlayer && __instance.view.model.faction == Faction.Enemy)
                    {
                        UI_ChangeSpeedDiceColor(__instance, new Color(0.5f, 0.6f, 0.9f, 1), Faction.Player);
                    }
                    else if (!isLeftPlayer && __instance.view.model.faction == Faction.Enemy)
                    {
                        UI_ChangeSpeedDiceColor(__instance, new Color(0.9f, 0.4f, 0.4f, 1), Faction.Enemy);
                    }
                }
            }

            /// <summary>
            /// While the left side is controlled, every caller asking for the current floor gets
            /// the selected colosseum floor, which also changes what
            /// RoundEndPhase_ChoiceEmotionCard compares against.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(StageController), nameof(StageController.GetCurrentStageFloorModel))]
            static void GetCurrentStageFloorModel(ref StageLibraryFloorModel __result)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    if (isLeftPlayer && ColosseumSephirahList.currentSelectedFloor != null)
                    {
                        __result = ColosseumSephirahList.currentSelectedFloor;
                    }
                }
            }

            /// <summary>
            /// On the mode's stage, the vanilla result is discarded: targetability is computed from
            /// the unit currently selected in the hand, and it is false when no unit is selected.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(BattleDiceCardUI), "CheckTargetable")]
            static void CheckTargetable(BattleDiceCardUI __instance, BattleUnitModel target, ref bool __result)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    BattleUnitModel selected = BattleManagerUI.Instance.ui_unitCardsInHand.SelectedModel;
                    if (selected == null)
                    {
                        __result = false;
                    }
                    else
                    {
                        __result = BattleUnitModel.IsTargetableUnit(__instance.CardModel, selected, target, -1);
                    }
                }
            }

            /// <summary>
            /// Further restricts availability on the mode's stage: CardRange.Instance cards also
            /// need cost ≤ PlayPoint − ReservedPlayPoint. For example, with 5 light and 3 reserved,
            /// a cost-3 instant card fails because 3 &gt; 2, while non-instant cards keep the
            /// vanilla result.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(BattleUnitModel), "CheckCardAvailable")]
            static void CheckCardAvailable(BattleUnitModel __instance, BattleDiceCardModel card, ref bool __result)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    __result &= (card.GetSpec().Ranged != CardRange.Instance || card.GetCost() <= __instance.PlayPoint - __instance.cardSlotDetail.ReservedPlayPoint);
                }
            }

            /// <summary>
            /// Skips the stage controller's per-frame update entirely on the mode's stage.
            /// </summary>
            [HarmonyPrefix, HarmonyPatch(typeof(StageController), "OnUpdate")]
            static bool OnUpdate(StageController __instance)
            {
                return __instance.GetStageModel().ClassInfo.id != pvpStage;
            }

            /// <summary>
            /// Acts only when vanilla returned true. An open level-up UI forces false. If the
            /// current floor is not the selected colosseum floor and that floor has skill points,
            /// control moves left and the patched method is called again. Because isLeftPlayer is
            /// then true, GetCurrentStageFloorModel reports the selected floor, so the first branch
            /// cannot match a second time. Once the selected floor is current and out of skill
            /// points, control is forced back right.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(StageController), "RoundEndPhase_ChoiceEmotionCard")]
            static void RoundEndPhase_ChoiceEmotionCard(StageController __instance, ref bool __result)
            {
                if (__instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    if (__result)
                    {
                        if (BattleManagerUI.Instance.ui_levelup.IsEnabled)
                        {
                            __result = false;
                        }
                        else
                        {
                            if (__instance.GetCurrentStageFloorModel() != ColosseumSephirahList.currentSelectedFloor && ColosseumSephirahList.currentSelectedFloor.HasSkillPoint())
                            {
                                ChangeLeftAsPlayer(true);
                                __result = __instance.RoundEndPhase_ChoiceEmotionCard();
                            }
                            else if (__instance.GetCurrentStageFloorModel() == ColosseumSephirahList.currentSelectedFloor && !ColosseumSephirahList.currentSelectedFloor.HasSkillPoint())
                            {
                                ChangeRightAsPlayer(true);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// After a card is placed, this tries an unforced swap to the other side. It does
            /// nothing when the card was CardRange.Instance, so placing one does not pass the turn.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(BattleUnitCardsInHandUI), "ApplySelectedCard")]
            static void ApplySelectedCard()
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    if (isOnplay)
                    {
                        return;
                    }
                    if (isLeftPlayer)
                    {
                        ChangeRightAsPlayer(false);
                    }
                    else
                    {
                        ChangeLeftAsPlayer(false);
                    }
                }
            }

            /// <summary>
            /// Runs before the original method so the selected card's range, the unit and its
            /// cardOrder are captured from the hand UI for the postfix above.
            /// </summary>
            [HarmonyPrefix, HarmonyPatch(typeof(BattleUnitCardsInHandUI), "ApplySelectedCard")]
            static void ApplySelectedCard(BattleUnitCardsInHandUI __instance)
            {
                if (Singleton<StageController>.Instance.GetStageModel().ClassInfo.id == pvpStage)
                {
                    isOnplay = __instance._selectedCard.CardModel.GetSpec().Ranged == CardRange.Instance;
                    selectedUnit = __instance._selectedUnit;
                    cardOrder = __instance._selectedUnit.cardOrder;
                }
            }

            /// <summary>
            /// Sets up each librarian unit created on the mode's stage: the buff is added, listed
            /// passives are replaced, the hidden PassiveAbility_135161769 is appended, and the unit
            /// is recorded in originPlayerList for later swaps. Its owner floor is left as created.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(StageController), "CreateLibrarianUnit", new Type[] { typeof(SephirahType), typeof(UnitBattleDataModel), typeof(int) })]
            static void CreateLibrarianUnit(StageController __instance, ref BattleUnitModel __result)
            {
                if (__instance.GetStageModel().ClassInfo.id == pvpStage && __result != null)
                {
                    __result.bufListDetail.AddBuf(new EnemyTeamStageManager_MomentoDePvP.SubBuf());
                    for (int i = 0; i < __result.passiveDetail.PassiveList.Count; i++)
                    {
                        PassiveAbilityBase passive = __result.passiveDetail.PassiveList[i];
                        if (passive is PassiveAbility_250036)
                        {
                            __result.passiveDetail.PassiveList[i] = new PassiveAbility_13516168();
                            __result.passiveDetail.PassiveList[i].Init(__result);
                            __result.passiveDetail.PassiveList[i].OnCreated();
                        }
                        else if (passive is PassiveAbility_260001)
                        {
                            __result.passiveDetail.PassiveList[i] = new PassiveAbility_13516170();
                            __result.passiveDetail.PassiveList[i].Init(__result);
                            __result.passiveDetail.PassiveList[i].OnCreated();
                        }
						else if (passive is PassiveAbility_1300001)
						{
							__result.passiveDetail.PassiveList[i] = new PassiveAbility_13516171();
							__result.passiveDetail.PassiveList[i].Init(__result);
							__result.passiveDetail.PassiveList[i].OnCreated();
						}
					}
                    // The hidden passive is appended after the replacement loop, so that loop
                    // never reaches it.
                    PassiveAbility_135161769 passive2 = new PassiveAbility_135161769();
                    __result.passiveDetail.PassiveList.Add(passive2);
                    passive2.Init(__result);
                    passive2.OnCreated();
                    passive2.Hide();
                    EnemyTeamStageManager_MomentoDePvP.originPlayerList.Add(__result);
                }
            }

            /// <summary>
            /// Does the same setup for enemy units and also sets their owner to currentSephirah.
            /// These units are recorded in originEnemyList, the list both swap methods use to find
            /// the originally enemy side.
            /// </summary>
            [HarmonyPostfix, HarmonyPatch(typeof(StageController), "CreateEnemyUnit")]
            static void CreateEnemyUnit(StageController __instance, ref BattleUnitModel __result)
            {
                if (__instance.GetStageModel().ClassInfo.id == pvpStage && __result != null)
                {
                    __result.bufListDetail.AddBuf(new EnemyTeamStageManager_MomentoDePvP.SubBuf());
                    for (int i = 0; i < __result.passiveDetail.PassiveList.Count; i++)
                    {
                        PassiveAbilityBase passive = __result.passiveDetail.PassiveList[i];
                        if (passive is PassiveAbility_250036)
                        {
                            __result.passiveDetail.PassiveList[i] = new PassiveAbility_13516168();
                            __result.passiveDetail.PassiveList[i].Init(__result);
                            __result.passiveDetail.PassiveList[i].OnCreated();
                        }
                        else if (passive is PassiveAbility_260001)
                        {
                            __result.passiveDetail.PassiveList[i] = new PassiveAbility_13516170();
                            __result.passiveDetail.PassiveList[i].Init(__result);
                            __result.passiveDetail.PassiveList[i].OnCreated();
                        }
						else if (passive is PassiveAbility_1300001)
						{
							__result.passiveDetail.PassiveList[i] = new PassiveAbility_13516171();
							__result.passiveDetail.PassiveList[i].Init(__result);
							__result.passiveDetail.PassiveList[i].OnCreated();
						}
					}
                    PassiveAbility_135161769 passive2 = new PassiveAbility_135161769();
                    __result.passiveDetail.PassiveList.Add(passive2);
                    passive2.Init(__result);
                    passive2.OnCreated();
                    passive2.Hide();
                    __result.UnitData.unitData._ownerSephirah = ColosseumSephirahList.currentSephirah;
                    EnemyTeamStageManager_MomentoDePvP.originEnemyList.Add(__result);
                }
            }
        }
    }
}
