/*
 * Exercises the mod's Colosseum battle from the outside: the constructor makes sure the game world
 * and the mod are loaded, and each test then calls Game.Battle, which ends any earlier battle and
 * starts Yesod against Malkuth with the right side (Malkuth) as the player. The tests drive the
 * battle only through the game's own entry points: placing pages through the hand UI, ending and
 * starting rounds, clicking event triggers and stepping behaviours. They then check the mod's
 * static state, such as which side plays, the saved unit lists, the saved floor and the swapped
 * special cards, together with units, maps and UI.
 */
using System.Linq;
using LOR_BattleUnit_UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace EvmeTro.Tests
{
    public class BattleTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one, but Game.Load
        /// returns at once after its first call.
        /// </summary>
        public BattleTests() => Game.Load();

        /// <summary>
        /// True while the left side (Yesod at the start of a battle) is the one being played as
        /// Player.
        /// </summary>
        static bool IsLeft => EvmeTro_Initializer.isLeftPlayer;
        /// <summary>
        /// Walks the whole battle UI tree and reads the first transform named CurrentTurnText;
        /// First throws if the mod has not added that text.
        /// </summary>
        static string TurnText => Game.Tree(BattleManagerUI.Instance.transform).First(x => x.name == "CurrentTurnText").GetComponent<TMPro.TextMeshProUGUI>().text;

        [Fact]
        public void TheColosseumMapHasTheModsArtworkMusicAndSmoke()
        {
            // Every assertion here reads state left by Game.Battle alone; no page is played.
            Game.Battle();
            var maps = SingletonBehavior<BattleSceneRoot>.Instance.mapList;
            // Two maps are expected, and both must be the Colosseum map type; the last one is
            // taken as the battle's map.
            Assert.Equal(2, maps.Count);
            Assert.All(maps, m => Assert.IsType<ColosseumMapManager>(m));
            MapManager map = maps.Last();
            Assert.Equal(MapSize.Giant, map.mapSize);
            // All three background music entries of the map are the mod's single sound.
            Assert.Equal(new[] { EvmeTro_Initializer.mapSound, EvmeTro_Initializer.mapSound, EvmeTro_Initializer.mapSound }, map.mapBgm);
            // Collects the sprite name of every SpriteRenderer anywhere under the map, including
            // the map's own transform.
            var sprites = Game.Tree(map.transform).Select(t => t.GetComponent<SpriteRenderer>()).Where(r => r != null).Select(r => r.sprite.name).ToList();
            // Sorted by name so the check does not depend on tree order: one background, four
            // borders, one floor and one frame.
            Assert.Equal(new[] { "Colosseum_Background", "Colosseum_Border", "Colosseum_Border", "Colosseum_Border", "Colosseum_Border", "Colosseum_Floor", "Colosseum_Frame" }, sprites.OrderBy(n => n));
            // The smoke is found by position: the first child of the map's first child, which must
            // hold exactly one particle system.
            Transform smoke = map.transform.GetChild(0).GetChild(0);
            Assert.Equal(1, smoke.childCount);
            Assert.Equal(10f, smoke.GetChild(0).GetComponent<ParticleSystem>().emission.rateOverTime.constant);
            // The title scene is checked too: the first child of the ruin root's third child must
            // have three children.
            Assert.Equal(3, GameSceneManager.Instance.titleScene.ruin_Root.transform.GetChild(2).GetChild(0).childCount);
        }

        [Fact]
        public void GetScratchClampsTheLevelAndKeepsAtMost31Scratches()
        {
            Game.Battle();
            MapManager map = SingletonBehavior<BattleSceneRoot>.Instance.mapList.Last();
            // Level 7 yields the sprite named Colosseum_Scratch2, so a level above the range is
            // expected to be clamped down to the highest scratch sprite.
            GameObject scratch = map.GetScratch(7, null);
            Assert.Equal("Colosseum_Scratch2", scratch.GetComponent<SpriteRenderer>().sprite.name);
            Assert.True(scratch.activeSelf);
            for (int i = 0; i < 40; i++)
            {
                // Level 0 is used here only to add more scratches; 1 + 40 = 41 are made in all.
                map.GetScratch(0, null);
            }
            // Only 31 remain after 41 calls, so the 10 oldest, the level 7 one among them, are
            // gone.
            Assert.Equal(31, map._scratchList.Count);
            // Compared with == rather than Assert.Null because a destroyed Unity object equals
            // null through Unity's overloaded operator while the C# reference itself is still set.
            Assert.True(scratch == null);
        }

        [Fact]
        public void TheStageManagerSavesTheFloorRegistersUnitsAndRestoresTheSidesAtRoundEnd()
        {
            Game.Battle();
            // Right after Game.Battle: the enemy theme is replaced by the mod's sound, the floor
            // and special card list as they were before the battle are saved, and the auto-card
            // and unequip-all buttons are hidden.
            Assert.Equal(new[] { EvmeTro_Initializer.mapSound, EvmeTro_Initializer.mapSound, EvmeTro_Initializer.mapSound }, BattleSoundManager.Instance.enemyTheme);
            Assert.Equal(SephirahType.Malkuth, ColosseumSephirahList.originalSephirah);
            Assert.Same(Singleton<SpecialCardListModel>.Instance, ColosseumSephirahList.originalSpecialCard);
            Assert.False(BattleManagerUI.Instance.ui_emotionInfoBar.autoCardButton.active || BattleManagerUI.Instance.ui_emotionInfoBar.unequipcardallButton.active);

            // An extra enemy built from the wave's first unit data is slipped straight into the
            // unit list after the battle has started, so no mod code runs for it at that point.
            var late = new BattleUnitModel(Game.Stage.GetCurrentWaveModel().UnitList[0], Faction.Enemy);
            BattleObjectManager.instance._unitList.Add(late);
            // Playing a Near page on the right side hands the turn to the left; the round end must
            // then hand it back.
            Game.PlacePage(Game.Units(Faction.Player)[0], Game.Near);
            Assert.True(IsLeft);
            // At round end the right side plays again: direction RIGHT, floor Malkuth, and Player
            // faction on Olivier and Elena once more.
            Game.Stage.EndRound();
            Assert.False(IsLeft);
            Assert.Equal(Direction.RIGHT, Game.Stage.AllyFormationDirection);
            Assert.Equal(SephirahType.Malkuth, Game.Stage.CurrentFloor);
            Assert.Equal(new[] { "Olivier", "Elena" }, Game.Units(Faction.Player).Select(u => u.UnitData.unitData.name));
            // The late unit must be in the saved enemy list, so the round end gathers enemies that
            // joined after the battle began.
            Assert.Contains(late, EnemyTeamStageManager_MomentoDePvP.originEnemyList);

            MonoBehaviour.Step();
            Game.Stage.StartRound();
            // At the next round start both the turn text and the skip button are shown.
            Assert.True(PhaseChecker.turnText.gameObject.activeSelf && EvmeTro_Initializer.phaseChecker.skipButtonOb.gameObject.activeSelf);
        }

        [Fact]
        public void ColosseumUnitsGetTheSubBufTheSwappedPassivesAndTheirSidesOwner()
        {
            Game.Battle();
            var units = BattleObjectManager.instance._unitList;
            // Every unit on both sides gets the mod's SubBuf and exactly one hidden instance of
            // the passive type checked next.
            Assert.All(units, u => Assert.True(u.bufListDetail.HasBuf<EnemyTeamStageManager_MomentoDePvP.SubBuf>()));
            Assert.All(units, u => Assert.True(u.passiveDetail.PassiveList.OfType<PassiveAbility_135161769>().Single().isHide));
            // Units whose first passive is the hidden one are filtered out, which leaves exactly
            // three swapped passive types, in unit order.
            Assert.Equal(new[] { typeof(PassiveAbility_13516168), typeof(PassiveAbility_13516170), typeof(PassiveAbility_13516171) },
                units.Select(u => u.passiveDetail.PassiveList[0].GetType()).Where(t => t != typeof(PassiveAbility_135161769)));
            // The name Name250036 is the one Game.Load registered for passive id 250036, so the
            // first unit's swapped passive still shows the name of the passive it replaced.
            Assert.Equal("Name250036", units[0].passiveDetail.PassiveList[0].name);
            // The saved player and enemy lists match the alive units of each faction at battle
            // start.
            Assert.Equal(Game.Units(Faction.Player), EnemyTeamStageManager_MomentoDePvP.originPlayerList);
            Assert.Equal(Game.Units(Faction.Enemy), EnemyTeamStageManager_MomentoDePvP.originEnemyList);
            // Enemy units are owned by Yesod, the opponent's floor, even before any turn change.
            Assert.All(Game.Units(Faction.Enemy), u => Assert.Equal(SephirahType.Yesod, u.UnitData.unitData._ownerSephirah));
        }

        [Fact]
        public void PlacingAPageHandsTheTurnToTheOtherSide()
        {
            Game.Battle();
            // Named by where the units stand, taken while the right side plays as Player.
            var right = Game.Units(Faction.Player);
            var left = Game.Units(Faction.Enemy);
            var ui = BattleManagerUI.Instance;
            // Malkuth's first librarian plays a Near page, which passes the turn to the left side.
            Game.PlacePage(right[0], Game.Near);
            Assert.True(IsLeft);
            // The factions are swapped, so the left side's units now come back as Player.
            Assert.Equal(left, Game.Units(Faction.Player));
            // The speed dice of each side are pointed at the other side's information panels, and
            // the owner floors are swapped as well: left units now belong to Malkuth, right units
            // to Yesod.
            Assert.All(left, u => Assert.Same(ui.ui_unitInformationPlayer, u.view.speedDiceSetterUI._speedDices[0].enemyinfo));
            Assert.All(right, u => Assert.Same(ui.ui_unitInformation, u.view.speedDiceSetterUI._speedDices[0].playerinfo));
            Assert.All(left, u => Assert.Equal(SephirahType.Malkuth, u.UnitData.unitData._ownerSephirah));
            Assert.All(right, u => Assert.Equal(SephirahType.Yesod, u.UnitData.unitData._ownerSephirah));
            Assert.Equal(Direction.LEFT, Game.Stage.AllyFormationDirection);
            Assert.Equal(SephirahType.Yesod, Game.Stage.CurrentFloor);
            // The special card singleton is swapped for the mod's modified list while the left
            // side plays.
            Assert.Same(ColosseumSephirahList.modifiedSpecialCard, Singleton<SpecialCardListModel>.Instance);
            Assert.Equal(Faction.Player, ColosseumSephirahList.currentSelectedFloor.team.faction);
            Assert.Equal(Faction.Enemy, Game.Stage.GetStageModel().GetAvailableFloorList()[0].team.faction);
            // The turn text has three lines: a heading, the playing floor's name and the side in
            // parentheses.
            Assert.Equal("Current Turn:" + System.Environment.NewLine + "Yesod" + System.Environment.NewLine + "(LEFT)", TurnText);

            // A page with Instance range (cost 2) leaves the turn with the left side; the Near
            // page that follows hands it back.
            Game.PlacePage(left[0], Game.OnPlay);
            Assert.True(IsLeft);
            Game.PlacePage(left[1], Game.Near);
            Assert.False(IsLeft);
            Assert.Equal(right, Game.Units(Faction.Player));
            // Once the right side plays again, the special card singleton is the saved original
            // again.
            Assert.Same(ColosseumSephirahList.originalSpecialCard, Singleton<SpecialCardListModel>.Instance);
        }

        [Fact]
        public void ATurnChangeIsRefusedWhenThatSidePlaysOrNoEnemyCanActUnlessForced()
        {
            Game.Battle();
            // Asking the right side to play while it already plays leaves the formation facing
            // RIGHT.
            EvmeTro_Initializer.ChangeRightAsPlayer(false);
            Assert.Equal(Direction.RIGHT, Game.Stage.AllyFormationDirection);
            // With every enemy broken, a normal request to let the left side play is refused;
            // passing true forces it through.
            Game.Units(Faction.Enemy).ForEach(u => u.turnState = BattleUnitTurnState.BREAK);
            EvmeTro_Initializer.ChangeLeftAsPlayer(false);
            Assert.False(IsLeft);
            EvmeTro_Initializer.ChangeLeftAsPlayer(true);
            Assert.True(IsLeft);
            // The left side already plays, so this unforced request leaves it playing.
            EvmeTro_Initializer.ChangeLeftAsPlayer(false);
            Assert.True(IsLeft);

            // Marked as interactable and entered so that a mouse pointer-up counts as a press of
            // the centre button.
            var centre = new BattleEmotionInfo_CenterBtn { _bInteractable = true, _bEntered = true };
            centre.OnPointerUp(Game.Mouse);
            // The press passes the turn back to the right and is counted exactly once.
            Assert.False(IsLeft);
            Assert.Equal(1, centre.pressed);
        }

        [Fact]
        public void OnlyThePlayingSideWithAnEmptyCurrentDieIsControllable()
        {
            Game.Battle();
            BattleUnitModel player = Game.Units(Faction.Player)[0];
            BattleUnitModel enemy = Game.Units(Faction.Enemy)[0];
            // Only units of the playing (Player) faction are controllable, unless forceTrue is
            // set.
            Assert.True(player.bufListDetail.IsControlable());
            Assert.False(enemy.bufListDetail.IsControlable());
            EnemyTeamStageManager_MomentoDePvP.forceTrue = true;
            Assert.True(enemy.bufListDetail.IsControlable());
            EnemyTeamStageManager_MomentoDePvP.forceTrue = false;
            // A page placed on die 0 while cardOrder points at die 0 fills the current die, so
            // even a playing unit stops being controllable.
            player.PlaceCard(0, player.allyCardDetail.GetHand()[0]);
            player.cardOrder = 0;
            Assert.False(player.bufListDetail.IsControlable());
        }

        [Fact]
        public void WaitingUnitsThatCannotBeControlledGetAutomaticPagesOnEmptyUnbrokenDice()
        {
            Game.Battle();
            BattleUnitModel enemy = Game.Units(Faction.Enemy)[0];
            BattleUnitModel other = Game.Units(Faction.Enemy)[1];
            // Only this enemy is stunned; its second speed die is also broken.
            enemy.bufListDetail.AddBuf(new Game.Stunned());
            enemy.speedDiceResult[1].breaked = true;
            // Only the stunned unit gets a page, and only on its unbroken die 0; die 1 and every
            // die of the other enemy stay empty.
            Game.Stage.SetAutoCardForNonControlablePlayer();
            Assert.NotNull(enemy.cardSlotDetail.cardAry[0]);
            Assert.Null(enemy.cardSlotDetail.cardAry[1]);
            Assert.All(other.cardSlotDetail.cardAry, Assert.Null);
            // forceTrue must be false again once automatic pages have been handed out.
            Assert.False(EnemyTeamStageManager_MomentoDePvP.forceTrue);
        }

        [Fact]
        public void TheSkipButtonFollowsPhaseAndPanelsPassesTheTurnOnAClickAndLeavesWithTheBattle()
        {
            Game.Battle();
            SkipButtonObject skip = EvmeTro_Initializer.phaseChecker.skipButtonOb;
            // The button is checked after each step: it shows in the player draw phase and hides
            // while the unit information panel is open.
            Game.Stage.phase = StageController.StagePhase.PlayerDrawPhase;
            MonoBehaviour.Step();
            Assert.True(skip.gameObject.activeSelf);
            BattleManagerUI.Instance.ui_unitInformation._isShowPanel = true;
            MonoBehaviour.Step();
            Assert.False(skip.gameObject.activeSelf);
            BattleManagerUI.Instance.ui_unitInformation._isShowPanel = false;

            EventTrigger trigger = skip.GetComponent<EventTrigger>();
            // The click goes to the EventTrigger the mod puts on the skip button itself.
            trigger.OnPointerClick(Game.Mouse);
            Game.Stage.phase = StageController.StagePhase.EnemySetPhase;
            MonoBehaviour.Step();
            Assert.True(skip.gameObject.activeSelf);
            // A keyboard click does not pass the turn; only the mouse click after it hands the
            // turn to the left.
            trigger.OnPointerClick(new BaseEventData(InputType.KeyBoard));
            Assert.False(IsLeft);
            trigger.OnPointerClick(Game.Mouse);
            Assert.True(IsLeft);

            // After the battle ends and a step runs, the skip button is destroyed, the turn text
            // is cleared and removed from the UI, the right side plays, and the saved enemy list
            // is empty.
            Game.Stage.EndBattle();
            MonoBehaviour.Step();
            Assert.True(skip == null);
            Assert.Null(PhaseChecker.turnText);
            Assert.DoesNotContain(Game.Tree(BattleManagerUI.Instance.transform), t => t.name == "CurrentTurnText");
            Assert.False(IsLeft);
            Assert.Empty(EnemyTeamStageManager_MomentoDePvP.originEnemyList);
        }
    }
}
