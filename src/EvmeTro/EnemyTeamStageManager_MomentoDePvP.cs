/*
 * Runs a battle stage where control of the two sides can be handed back and forth. At wave start
 * it saves the current floor, the special card list and both unit-information panels. After each
 * round start it records every unit under the faction it first shows, gives it SubBuf and a hidden
 * PassiveAbility_135161769, and swaps three passive types for replacements. At the last round end
 * it restores those factions and snapshots, and resets the formation direction and the floors'
 * team factions. CurrentTurnText shows the active floor and direction. SkipButtonObject passes the
 * turn during EnemySetPhase, and its destruction clears the shared static state.
 */
using System;
using System.Collections.Generic;
using LOR_BattleUnit_UI;
using UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine.Events;

namespace EvmeTro
{
    public class EnemyTeamStageManager_MomentoDePvP : EnemyTeamStageManager
    {
        /// <summary>
        /// Reset to false at wave start. While true, SubBuf.IsControllable returns true for every
        /// unit, skipping its dice and faction checks.
        /// </summary>
        public static bool forceTrue;
        /// <summary>
        /// A unit is added under the faction it has when first seen and never moved between the two
        /// lists, so later faction changes don't alter membership. Both lists are static and are
        /// emptied only when the SkipButtonObject is destroyed.
        /// </summary>
        internal static List<BattleUnitModel> originEnemyList = new List<BattleUnitModel>();
        internal static List<BattleUnitModel> originPlayerList = new List<BattleUnitModel>();
		/// <summary>
		/// Takes the snapshots that OnRoundEndTheLast and SkipButtonObject.OnDestroy later write
		/// back, so it has to run before anything swaps the floor, card list or panels.
		/// </summary>
		public override void OnWaveStart()
		{
			forceTrue = false;
			// Every slot of the theme array gets the same clip.
			SingletonBehavior<BattleSoundManager>.Instance.SetEnemyTheme(new AudioClip[]
			{
				EvmeTro_Initializer.mapSound,
				EvmeTro_Initializer.mapSound,
				EvmeTro_Initializer.mapSound
			});
			// The floor active at wave start counts as the original one. Player-side units get it
			// back as their owner sephirah, and _currentFloor is reset to it.
			ColosseumSephirahList.originalSephirah = Singleton<StageController>.Instance.CurrentFloor;
			ColosseumSephirahList.originalSpecialCard = Singleton<SpecialCardListModel>.Instance;
			EvmeTro_Initializer.ui_unitInformationPlayer = SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformationPlayer;
            EvmeTro_Initializer.ui_unitInformation = SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformation;
		}
		public override void OnRoundStart_After()
        {
			CheckUnregisteredUnit();
        }
		/// <summary>
		/// For each unit in _unitList, it records the unit once and adds SubBuf and the hidden
		/// passive only when they are missing. It also replaces the three passive types in place.
		/// The Contains, HasBuf and HasPassive guards, plus the fact that replaced passives no
		/// longer match, mean repeated calls add nothing for units already processed.
		/// </summary>
		public void CheckUnregisteredUnit()
		{
			foreach (var item in BattleObjectManager.instance._unitList)
			{
				// A unit of any other faction goes in neither list but still gets the buf and the
				// passive below.
				if (item.faction == Faction.Player && !originPlayerList.Contains(item))
				{
					originPlayerList.Add(item);
				}
				else if (item.faction == Faction.Enemy && !originEnemyList.Contains(item))
				{
					originEnemyList.Add(item);
				}
				if (!item.bufListDetail.HasBuf<SubBuf>())
				{
					item.bufListDetail.AddBuf(new SubBuf());
				}
				if (!item.passiveDetail.HasPassive<PassiveAbility_135161769>())
				{
					var passive = new PassiveAbility_135161769();
					// The passive is appended straight to PassiveList and then initialised,
					// created and hidden in that order.
					item.passiveDetail.PassiveList.Add(passive);
					passive.Init(item);
					passive.OnCreated();
					passive.Hide();
				}
				// An index loop is used because assigning to a List<T> slot during a foreach makes
				// the enumerator throw. It also keeps each replacement at the position of the
				// passive it replaces.
				for (int i = 0; i < item.passiveDetail.PassiveList.Count; i++)
                {
					var passive = item.passiveDetail.PassiveList[i];
					// The else-if chain replaces a slot at most once. Only the new passive gets
					// Init and OnCreated, while the old object is simply dropped from the list.
					if (passive is PassiveAbility_250036)
                    {
						item.passiveDetail.PassiveList[i] = new PassiveAbility_13516168();
						item.passiveDetail.PassiveList[i].Init(item);
						item.passiveDetail.PassiveList[i].OnCreated();
					}
					else if (passive is PassiveAbility_260001)
                    {
						item.passiveDetail.PassiveList[i] = new PassiveAbility_13516170();
						item.passiveDetail.PassiveList[i].Init(item);
						item.passiveDetail.PassiveList[i].OnCreated();
					}
					else if (passive is PassiveAbility_1300001)
                    {
						item.passiveDetail.PassiveList[i] = new PassiveAbility_13516171();
						item.passiveDetail.PassiveList[i].Init(item);
						item.passiveDetail.PassiveList[i].OnCreated();
					}
				}
			}
		}
		public override void OnRoundEndTheLast()
		{
			// Registering newcomers first means units that appeared this round also have their
			// factions restored below.
			CheckUnregisteredUnit();
			originEnemyList.ForEach(x =>
			{
				// Enemy-list units are tied to ColosseumSephirahList.currentSephirah and
				// player-list units to originalSephirah.
				x.faction = Faction.Enemy;
				// Rebinds each speed die to the panels BattleManagerUI holds at this moment.
				x.view.speedDiceSetterUI._speedDices.ForEach(y =>
				{
					y.enemyinfo = SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformation;
					y.playerinfo = SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformationPlayer;
				});
				x.UnitData.unitData._ownerSephirah = ColosseumSephirahList.currentSephirah;
				// For units CheckUnregisteredUnit just handled, these guards and type checks find
				// nothing to change. They act on recorded units that are no longer in _unitList.
				if (!x.bufListDetail.HasBuf<SubBuf>())
				{
					x.bufListDetail.AddBuf(new SubBuf());
				}
				if (!x.passiveDetail.HasPassive<PassiveAbility_135161769>())
				{
					var passive = new PassiveAbility_135161769();
					x.passiveDetail.PassiveList.Add(passive);
					passive.Init(x);
					passive.OnCreated();
					passive.Hide();
				}
				for (int i = 0; i < x.passiveDetail.PassiveList.Count; i++)
				{
					var passive = x.passiveDetail.PassiveList[i];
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
			originPlayerList.ForEach(x =>
			{
				x.faction = Faction.Player;
				x.view.speedDiceSetterUI._speedDices.ForEach(y =>
				{
					y.enemyinfo = SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformation;
					y.playerinfo = SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformationPlayer;
				});
				x.UnitData.unitData._ownerSephirah = ColosseumSephirahList.originalSephirah;
				if (!x.bufListDetail.HasBuf<SubBuf>())
				{
					x.bufListDetail.AddBuf(new SubBuf());
				}
				if (!x.passiveDetail.HasPassive<PassiveAbility_135161769>())
				{
					var passive = new PassiveAbility_135161769();
					x.passiveDetail.PassiveList.Add(passive);
					passive.Init(x);
					passive.OnCreated();
					passive.Hide();
				}
				for (int i = 0; i < x.passiveDetail.PassiveList.Count; i++)
				{
					var passive = x.passiveDetail.PassiveList[i];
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
			// With RIGHT and isLeftPlayer false, the sides go back to their default arrangement.
			Singleton<StageController>.Instance._allyFormationDirection = Direction.RIGHT;
            EvmeTro_Initializer.isLeftPlayer = false;
            // The card list and floor are written again at the end of the method, so those later
            // writes are the values left when it returns.
            Singleton<SpecialCardListModel>._instance = ColosseumSephirahList.originalSpecialCard;
            Singleton<StageController>.Instance._currentFloor = ColosseumSephirahList.originalSephirah;
            ColosseumSephirahList.currentSelectedFloor.team.faction = Faction.Enemy;
            // Find returns null if no available floor has the original sephirah. In that case the
            // next line throws NullReferenceException.
            StageLibraryFloorModel floor = Singleton<StageController>.Instance.GetStageModel().GetAvailableFloorList().Find((StageLibraryFloorModel x) => x.Sephirah == ColosseumSephirahList.originalSephirah);
            floor.team.faction = Faction.Player;
            // If currentSelectedFloor is the same floor, the two writes above leave its team at
            // Player, so the check is true. The block then writes Enemy and Player again and still
            // ends at Player.
            if (floor.team.faction == ColosseumSephirahList.currentSelectedFloor.team.faction)
            { 
				ColosseumSephirahList.currentSelectedFloor.team.faction = Faction.Enemy;
				floor.team.faction = Faction.Player;
			}
			// Rebuilt from the current unit list so the summary reflects the restored factions.
			SingletonBehavior<BattleManagerUI>.Instance.ui_unitListInfoSummary.Initialize(BattleObjectManager.instance.GetList());
			if (PhaseChecker.turnText != null)
			{
				PhaseChecker.turnText.ChangeText();
			}
			SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformationPlayer = EvmeTro_Initializer.ui_unitInformationPlayer;
			SingletonBehavior<BattleManagerUI>.Instance.ui_unitInformation = EvmeTro_Initializer.ui_unitInformation;
            Singleton<SpecialCardListModel>._instance = ColosseumSephirahList.originalSpecialCard;
            Singleton<StageController>.Instance._currentFloor = ColosseumSephirahList.originalSephirah;
        }
		/// <summary>
		/// Runs each time enemies equip cards. It turns off the auto-card and unequip-all buttons
		/// and shows the turn text and skip button again if they were hidden.
		/// </summary>
		public override void OnAllEnemyEquipCard()
		{
			SingletonBehavior<BattleManagerUI>.Instance.ui_emotionInfoBar.autoCardButton.SetActivate(false);
			SingletonBehavior<BattleManagerUI>.Instance.ui_emotionInfoBar.unequipcardallButton.SetActivate(false);
			if (PhaseChecker.turnText != null && !PhaseChecker.turnText.gameObject.activeSelf)
			{
				PhaseChecker.turnText.gameObject.SetActive(true);
			}
            if (EvmeTro_Initializer.phaseChecker.skipButtonOb != null && !EvmeTro_Initializer.phaseChecker.skipButtonOb.gameObject.activeSelf)
            {
                EvmeTro_Initializer.phaseChecker.skipButtonOb.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// IsControllable tests conditions in order: forceTrue, then whether the die at the unit's
        /// cardOrder already holds a card, then faction. For example, a Player unit whose die at
        /// cardOrder 1 already holds a card returns false.
        /// </summary>
        public class SubBuf : BattleUnitBuf
        {
            public override bool IsControllable
            {
                get
                {
                    if (forceTrue)
                        return true;
                    // This assumes cardOrder is below the dice count. A cardOrder of 2 with two
                    // dice throws ArgumentOutOfRangeException.
                    if (_owner.cardOrder >= 0 && _owner.view.speedDiceSetterUI._speedDices.Count > 0
                        && _owner.view.speedDiceSetterUI._speedDices[_owner.cardOrder].CardInDice != null)
                        return false;
                    if (_owner.faction == Faction.Player)
                        return true;
                    return false;
                }
            }
        }
    }
    /// <summary>
    /// Builds two labels on layer 5, Unity's UI layer. They are siblings of this object, placed
    /// under its parent. The shadow is created first, so the coloured text, as a later sibling,
    /// draws over it. The shadow's slightly larger scale and 30% black make a soft outline.
    /// </summary>
    internal class CurrentTurnText : MonoBehaviour
    {
		private void Awake()
		{
			this.textShadow = new GameObject("CurrentTurnShadowText").AddComponent<TextMeshProUGUI>();
			this.textShadow.transform.SetParent(base.transform.parent);
			this.textShadow.transform.localPosition = new Vector3(0f, 320f, 0f);
			this.textShadow.transform.localScale = new Vector3(1.32f, 1.45f, 0f);
			this.textShadow.transform.localRotation = Quaternion.identity;
			this.textShadow.gameObject.layer = 5;
			this.textShadow.alignment = TextAlignmentOptions.CenterGeoAligned;
			SingletonBehavior<LocalizedFontSetter>.Instance.SetLocalizedFont(this.textShadow, FontType.DEFAULT);
			this.textShadow.fontSize = 30f;
			this.textShadow.color = new Color(0f, 0f, 0f, 0.3f);
			// The text has three lines: "Current Turn:", the current floor's name, and the
			// formation direction in brackets.
			this.textShadow.text = "Current Turn:" + System.Environment.NewLine + Singleton<StageController>.Instance.CurrentFloor.ToString() + System.Environment.NewLine + "(" + Singleton<StageController>.Instance.AllyFormationDirection.ToString() + ")";
			this.text = new GameObject("CurrentTurnText").AddComponent<TextMeshProUGUI>();
			this.text.transform.SetParent(base.transform.parent);
			this.text.transform.localPosition = new Vector3(0f, 320f, 0f);
			this.text.transform.localScale = new Vector3(1.3f, 1.3f, 0f);
			this.text.transform.localRotation = Quaternion.identity;
			this.text.gameObject.layer = 5;
			this.text.alignment = TextAlignmentOptions.CenterGeoAligned;
			SingletonBehavior<LocalizedFontSetter>.Instance.SetLocalizedFont(this.text, FontType.DEFAULT);
			this.text.fontSize = 30f;
			this.text.color = new Color(0.9373f, 0.5f, 0.5059f, 1f);
			this.text.text = "Current Turn:" + System.Environment.NewLine + Singleton<StageController>.Instance.CurrentFloor.ToString() + System.Environment.NewLine + "(" + Singleton<StageController>.Instance.AllyFormationDirection.ToString() + ")";
		}
		/// <summary>
		/// Reads StageController again, so it has to be called after the floor or direction
		/// changes, as OnRoundEndTheLast does.
		/// </summary>
		public void ChangeText()
        {
			this.textShadow.text = "Current Turn:" + System.Environment.NewLine + Singleton<StageController>.Instance.CurrentFloor.ToString() + System.Environment.NewLine + "(" + Singleton<StageController>.Instance.AllyFormationDirection.ToString() + ")";
			this.text.text = "Current Turn:" + System.Environment.NewLine + Singleton<StageController>.Instance.CurrentFloor.ToString() + System.Environment.NewLine + "(" + Singleton<StageController>.Instance.AllyFormationDirection.ToString() + ")";
		}
		/// <summary>
		/// The labels hang under the parent, not this object, so Unity won't destroy them along
		/// with it. They are destroyed here explicitly.
		/// </summary>
		private void OnDestroy()
		{
			UnityEngine.Object.Destroy(this.text.gameObject);
			UnityEngine.Object.Destroy(this.textShadow.gameObject);
		}
		/// <summary>
		/// Attaches under BattleManagerUI's third child. Awake runs when the component is added if
		/// the object is active in the hierarchy, so the labels exist once this returns.
		/// </summary>
		internal static CurrentTurnText CreateText()
		{
			GameObject gameObject = new GameObject("CurrentTurnTextParent");
			gameObject.transform.SetParent(SingletonBehavior<BattleManagerUI>.Instance.transform.GetChild(2));
			return gameObject.AddComponent<CurrentTurnText>();
		}
		private TextMeshProUGUI text;
		private TextMeshProUGUI textShadow;
	}
    internal class SkipButtonObject : MonoBehaviour
    {
        private void OnDestroy()
        {
            // Destroying the button is the reset point for the PvP session. It clears the turn
            // state and both origin lists.
            EvmeTro_Initializer.cardOrder = 0;
            EvmeTro_Initializer.selectedUnit = null;
            EvmeTro_Initializer.isOnplay = false;
            EvmeTro_Initializer.isLeftPlayer = false;
            EnemyTeamStageManager_MomentoDePvP.originEnemyList.Clear();
            EnemyTeamStageManager_MomentoDePvP.originPlayerList.Clear();
			// The saved card list is restored once and then nulled, so a later destroy won't write
			// a stale reference.
			if (ColosseumSephirahList.originalSpecialCard != null)
            {
                Singleton<SpecialCardListModel>._instance = ColosseumSephirahList.originalSpecialCard;
                ColosseumSephirahList.originalSpecialCard = null;
			}
        }
        /// <summary>
        /// Stacks the clicked, highlighted and normal images at the same spot. Only one is shown at
        /// a time, and the others are hidden by setting their colour to Color.clear. The label is
        /// added last so it draws on top. The EventTrigger sits on the parent object, so pointer
        /// events anywhere on its children drive the visuals.
        /// </summary>
        internal static SkipButtonObject CreateButton()
        {
            GameObject gameObject = new GameObject("PVP_SkipTurnObject");
            gameObject.transform.SetParent(SingletonBehavior<BattleManagerUI>.Instance.transform.GetChild(2));
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localScale = new Vector3(0.9f, 1f);
            gameObject.transform.localRotation = Quaternion.identity;
            gameObject.layer = 5;
            SkipButtonObject skipButtonObject = gameObject.AddComponent<SkipButtonObject>();
            Image buttonClicked = new GameObject("PVP_ButtonClicked").AddComponent<Image>();
            buttonClicked.transform.SetParent(gameObject.transform);
            buttonClicked.transform.localPosition = new Vector3(0f, -500f);
            buttonClicked.transform.localScale = new Vector3(0.6f, 0.5f);
            buttonClicked.transform.localRotation = Quaternion.identity;
            buttonClicked.gameObject.layer = 5;
            buttonClicked.sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "PVP_ButtonClicked.png");
            buttonClicked.SetNativeSize();
            buttonClicked.color = Color.clear;
            Image buttonHighlighted = new GameObject("PVP_ButtonHighlighted").AddComponent<Image>();
            buttonHighlighted.transform.SetParent(gameObject.transform);
            buttonHighlighted.transform.localPosition = new Vector3(0f, -500f);
            buttonHighlighted.transform.localScale = new Vector3(0.6f, 0.5f);
            buttonHighlighted.transform.localRotation = Quaternion.identity;
            buttonHighlighted.gameObject.layer = 5;
            buttonHighlighted.sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "PVP_ButtonHighlighted.png");
            buttonHighlighted.SetNativeSize();
            buttonHighlighted.color = Color.clear;
            Image button = new GameObject("PVP_Button").AddComponent<Image>();
            button.transform.SetParent(gameObject.transform);
            button.transform.localPosition = new Vector3(0f, -500f);
            button.transform.localScale = new Vector3(0.6f, 0.5f);
            button.transform.localRotation = Quaternion.identity;
            button.gameObject.layer = 5;
            button.sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "PVP_Button.png");
            button.SetNativeSize();
            TextMeshProUGUI text = new GameObject("PVP_Text").AddComponent<TextMeshProUGUI>();
            text.transform.SetParent(gameObject.transform);
            text.transform.localPosition = new Vector3(90f, -520f);
            text.transform.localScale = new Vector3(2.2f, 2.2f);
            text.transform.localRotation = Quaternion.identity;
            text.gameObject.layer = 5;
            SingletonBehavior<LocalizedFontSetter>.Instance.SetLocalizedFont(text, FontType.DEFAULT);
            text.fontSize = 30f;
            Color originalColor = new Color(0.9373f, 0.7608f, 0.5059f, 1f);
            text.color = originalColor;
            text.text = "Skip Turn";
            EventTrigger eventTrigger = gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry componentUp = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.PointerClick
            };
            componentUp.callback.AddListener(delegate (BaseEventData @base)
            {
                // Clicks that come from the keyboard are ignored.
                if (UIControlManager.GetInpuTypeOf(@base) != InputType.KeyBoard)
                {
                    buttonHighlighted.color = Color.clear;
                    buttonClicked.color = Color.white;
                    button.color = Color.clear;
                    text.color = Color.cyan;
                    // During EnemySetPhase, the side that is not currently in control is handed
                    // control, based on isLeftPlayer. Outside that phase a click only changes the
                    // visuals and plays the sound.
                    if (EvmeTro_Initializer.isLeftPlayer
                        && Singleton<StageController>.Instance.Phase == StageController.StagePhase.EnemySetPhase)
                    {
                        EvmeTro_Initializer.ChangeRightAsPlayer(false);
                    }
                    else if (Singleton<StageController>.Instance.Phase == StageController.StagePhase.EnemySetPhase)
                    {
                        EvmeTro_Initializer.ChangeLeftAsPlayer(false);
                    }
                    UISoundManager.instance.PlayEffectSound(UISoundType.Ui_Click_Add);
                }
            });
            EventTrigger.Entry componentEnter = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.PointerEnter
            };
            componentEnter.callback.AddListener(delegate (BaseEventData @base)
            {
                buttonHighlighted.color = Color.white;
                button.color = Color.clear;
            });
            EventTrigger.Entry componentDown = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.PointerExit
            };
            // Bound to PointerExit. It puts every part back to the idle look, including the text's
            // original colour.
            componentDown.callback.AddListener(delegate (BaseEventData @base)
            {
                buttonHighlighted.color = Color.clear;
                buttonClicked.color = Color.clear;
                button.color = Color.white;
                text.color = originalColor;
            });
            // Replaces the whole trigger list, so these three entries are the only pointer
            // handlers on the object.
            eventTrigger.triggers = new List<EventTrigger.Entry>() { componentUp, componentEnter, componentDown };
            return skipButtonObject;
        }
    }
}
