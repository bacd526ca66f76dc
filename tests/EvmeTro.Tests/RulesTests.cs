/*
 * Checks the battle rules the mod's patches impose on its Colosseum stage, and that they stay off
 * on any other stage. Each fact starts a battle with Game.Battle and takes player units as the
 * right side and enemy units as the left side. Behaviour before and after InitStageByInvitation
 * switches to Game.OtherStage is compared. The static isLeftPlayer flag marks which side acts and
 * is changed by emotion-card choice, ChangeLeftAsPlayer and some tests directly, so tests that set
 * it also reset it.
 */
using System.Linq;
using LOR_BattleUnit_UI;
using UnityEngine;
using Xunit;

namespace EvmeTro.Tests
{
    public class RulesTests
    {
        public RulesTests() => Game.Load();

        [Fact]
        public void OnPlayPagesNeedTheLightLeftTargetsNeedASelectedUnitAndTheLeftPlaysTheChosenFloor()
        {
            Game.Battle();
            BattleUnitModel unit = Game.Units(Faction.Player)[0];
            BattleUnitModel enemy = Game.Units(Faction.Enemy)[0];
            // With 2 light reserved, an on-play page is refused although a near page is allowed.
            // Lowering the reservation to 1 lets the on-play page through.
            unit.cardSlotDetail.ReservedPlayPoint = 2;
            Assert.True(unit.CheckCardAvailable(Game.Card(unit, Game.Near)));
            Assert.False(unit.CheckCardAvailable(Game.Card(unit, Game.OnPlay)));
            unit.cardSlotDetail.ReservedPlayPoint = 1;
            Assert.True(unit.CheckCardAvailable(Game.Card(unit, Game.OnPlay)));

            var page = new BattleDiceCardUI { CardModel = Game.Card(unit, Game.Near) };
            // A page can target an enemy only while a unit is selected in the hand UI.
            BattleManagerUI.Instance.ui_unitCardsInHand._selectedUnit = null;
            Assert.False(page.CheckTargetable(enemy));
            BattleManagerUI.Instance.ui_unitCardsInHand._selectedUnit = unit;
            Assert.True(page.CheckTargetable(enemy));

            // On the Colosseum stage a frame step leaves updateCount unchanged, and picking a
            // random emotion card picks none.
            int updates = Game.Stage.updateCount;
            MonoBehaviour.Step();
            Game.Stage.GetCurrentWaveModel().PickRandomEmotionCard();
            Assert.Equal(updates, Game.Stage.updateCount);
            Assert.Equal(0, Game.Stage.GetCurrentWaveModel().pickedRandomEmotionCards);

            // The current floor starts as Malkuth. After a page is placed, the current floor is
            // the one held in ColosseumSephirahList.
            Assert.Equal(SephirahType.Malkuth, Game.Stage.GetCurrentStageFloorModel().Sephirah);
            Game.PlacePage(unit, Game.Near);
            Assert.Same(ColosseumSephirahList.currentSelectedFloor, Game.Stage.GetCurrentStageFloorModel());
        }

        [Fact]
        public void EachSideChoosesItsOwnEmotionCards()
        {
            Game.Battle();
            LevelUpUI levelUp = BattleManagerUI.Instance.ui_levelup;
            // With one emotion point on the chosen floor, the choice phase does not finish and
            // opens the level-up UI for the left. A second call while the UI is open still returns
            // false.
            ColosseumSephirahList.currentSelectedFloor.emotionSkillPoint = 1;
            Assert.False(Game.Stage.RoundEndPhase_ChoiceEmotionCard());
            Assert.True(EvmeTro_Initializer.isLeftPlayer && levelUp.IsEnabled);
            Assert.False(Game.Stage.RoundEndPhase_ChoiceEmotionCard());
            // Once the UI is closed and the points are spent, the phase completes and control goes
            // back to the right.
            levelUp.IsEnabled = false;
            ColosseumSephirahList.currentSelectedFloor.emotionSkillPoint = 0;
            Assert.True(Game.Stage.RoundEndPhase_ChoiceEmotionCard());
            Assert.False(EvmeTro_Initializer.isLeftPlayer);
        }

        [Fact]
        public void TabAndTheLeftStickAreSwallowedOnTheColosseumStageOnly()
        {
            Game.Battle();
            BattleUnitCardsInHandUI hand = BattleManagerUI.Instance.ui_unitCardsInHand;
            BattleUIInputController input = BattleManagerUI.Instance.GetComponent<BattleUIInputController>();
            // These counters record the Tab and left-stick presses that reach the hand UI and the
            // input controller.
            hand.tabPresses = input.leftStickPresses = 0;
            Input.PressKey(KeyCode.Tab);
            Input.PressButton("Button_LeftStick");
            MonoBehaviour.Step();
            // On the Colosseum stage neither press gets through. After switching to another stage,
            // each press counts once.
            Assert.Equal((0, 0), (hand.tabPresses, input.leftStickPresses));
            Game.Stage.InitStageByInvitation(Game.OtherStage, null);
            Input.PressKey(KeyCode.Tab);
            Input.PressButton("Button_LeftStick");
            MonoBehaviour.Step();
            Assert.Equal((1, 1), (hand.tabPresses, input.leftStickPresses));
        }

        [Fact]
        public void ThePatchesLeaveOtherStagesUntouched()
        {
            Game.Battle();
            BattleUnitModel unit = Game.Units(Faction.Player)[0];
            BattleUnitModel enemy = Game.Units(Faction.Enemy)[0];
            // The unit data is saved before the switch so it can be reused below to create units
            // on the other stage.
            UnitBattleDataModel data = unit.UnitData;
            Game.Stage.InitStageByInvitation(Game.OtherStage, null);
            // On another stage the light, targeting and random emotion card rules behave as the
            // base game does, and OnUpdate advances updateCount by one.
            unit.cardSlotDetail.ReservedPlayPoint = 2;
            Assert.True(unit.CheckCardAvailable(Game.Card(unit, Game.OnPlay)));
            BattleManagerUI.Instance.ui_unitCardsInHand._selectedUnit = null;
            Assert.True(new BattleDiceCardUI { CardModel = Game.Card(unit, Game.Near) }.CheckTargetable(enemy));
            Game.Stage.GetCurrentWaveModel().PickRandomEmotionCard();
            Assert.Equal(1, Game.Stage.GetCurrentWaveModel().pickedRandomEmotionCards);
            int updates = Game.Stage.updateCount;
            Game.Stage.OnUpdate();
            Assert.Equal(updates + 1, Game.Stage.updateCount);
            // Even with isLeftPlayer forced on, the current floor stays Malkuth.
            EvmeTro_Initializer.isLeftPlayer = true;
            Assert.Equal(SephirahType.Malkuth, Game.Stage.GetCurrentStageFloorModel().Sephirah);
            EvmeTro_Initializer.isLeftPlayer = false;

            // New librarians get no SubBuf, and a new enemy unit built from the same data has only
            // PassiveAbility_250036.
            Assert.False(Game.Stage.CreateLibrarianUnit(SephirahType.Malkuth, data, 0).bufListDetail.HasBuf<EnemyTeamStageManager_MomentoDePvP.SubBuf>());
            BattleUnitModel other = Game.Stage.CreateEnemyUnit(data, 0);
            Assert.Equal(new[] { typeof(PassiveAbility_250036) }, other.passiveDetail.PassiveList.Select(p => p.GetType()));
            // Speed dice keep a white frame here instead of the side colours.
            other.RollSpeedDice();
            Assert.Equal(Color.white, other.view.speedDiceSetterUI._speedDices[0].img_normalFrame.color);
            // On this stage the hit stance gives the unit a first deck page with id 10, where the
            // Colosseum gives 12.
            var stance = new PassiveAbility_250127();
            stance.Init(other);
            stance.ChangeStance_hit();
            Assert.Equal(10, other.allyCardDetail.deck[0].id.id);

            // The Malkuth floor map and the Colosseum invitation prefab do not use
            // ColosseumMapManager off the Colosseum stage.
            SingletonBehavior<BattleSceneRoot>.Instance.LoadFloor(SephirahType.Malkuth);
            Assert.IsNotType<ColosseumMapManager>(SingletonBehavior<BattleSceneRoot>.Instance.mapList.Last());
            Assert.IsNotType<ColosseumMapManager>(Util.LoadPrefab("InvitationMaps/InvitationMap_Colosseum", null).GetComponent<MapManager>());

            // The choice phase finishes at once despite a spare emotion point, and placing a page
            // does not hand the turn to the left.
            ColosseumSephirahList.currentSelectedFloor.emotionSkillPoint = 1;
            Assert.True(Game.Stage.RoundEndPhase_ChoiceEmotionCard());
            Game.PlacePage(unit, Game.Near);
            Assert.False(EvmeTro_Initializer.isLeftPlayer);
            // An enemy carrying Game.Stunned is given no cards in any slot by the auto-card step.
            enemy.bufListDetail.AddBuf(new Game.Stunned());
            Game.Stage.SetAutoCardForNonControlablePlayer();
            Assert.All(enemy.cardSlotDetail.cardAry, Assert.Null);
        }

        [Fact]
        public void TheLibrarysOwnSideHasBlueDiceAndTheOtherRed()
        {
            Game.Battle();
            SpeedDiceUI right = Game.Units(Faction.Player)[0].view.speedDiceSetterUI._speedDices[0];
            BattleUnitModel leftUnit = Game.Units(Faction.Enemy)[0];
            SpeedDiceUI left = leftUnit.view.speedDiceSetterUI._speedDices[0];
            // Player units on the right get blue speed text, a cyan light frame, the enemy
            // normal-frame sprite and the player info panel. The left gets red text, a pure red
            // highlight and the enemy info panel.
            Color blue = new Color(0.5f, 0.6f, 0.9f);
            Color red = new Color(0.9f, 0.4f, 0.4f);
            Assert.Equal(blue, right._txtSpeedRange.color);
            Assert.Equal(new Color(0.5f, 1f, 1f), right.img_lightFrame.color);
            Assert.Same(right.Refs.ref_normalFrame_enemy, right.img_normalFrame.sprite);
            // Color with three arguments has alpha 1, so the locked icon's alpha is 1 - 0.6 = 0.4.
            Assert.Equal(blue with { a = blue.a - 0.6f }, right.img_lockedIcon.color);
            Assert.Same(BattleManagerUI.Instance.ui_unitInformationPlayer, right.playerinfo);
            Assert.Equal(red, left._txtSpeedRange.color);
            Assert.Equal(new Color(1f, 0f, 0f), left.img_highlightFrame.color);
            Assert.Same(BattleManagerUI.Instance.ui_unitInformation, left.playerinfo);

            // Making the left the player and rerolling keeps its dice red, so the colour follows
            // the side rather than who is acting.
            EvmeTro_Initializer.ChangeLeftAsPlayer(true);
            leftUnit.RollSpeedDice();
            Assert.Equal(red, left._txtSpeedRange.color);
        }

        [Fact]
        public void ABlackSilenceStanceGivesANonPlayerOwnerItsStanceDeck()
        {
            Game.Battle();
            BattleUnitModel enemy = Game.Units(Faction.Enemy)[0];
            var stance = new PassiveAbility_250127();
            // For a non-player owner each stance puts its own page first in the deck: hit 12,
            // defense 13, penetrate 11, slash 10. The hit change also deselects the owner's speed
            // dice.
            stance.Init(enemy);
            stance.ChangeStance_hit();
            Assert.Equal(12, enemy.allyCardDetail.deck[0].id.id);
            Assert.True(enemy.view.speedDiceSetterUI.deselected);
            stance.ChangeStance_defense();
            Assert.Equal(13, enemy.allyCardDetail.deck[0].id.id);
            stance.ChangeStance_penetrate();
            Assert.Equal(11, enemy.allyCardDetail.deck[0].id.id);
            stance.ChangeStance_slash();
            Assert.Equal(10, enemy.allyCardDetail.deck[0].id.id);

            BattleUnitModel player = Game.Units(Faction.Player)[0];
            // For a player owner the defense stance gives a first page id of 10, not 13.
            stance.Init(player);
            stance.ChangeStance_defense();
            Assert.Equal(10, player.allyCardDetail.deck[0].id.id);
        }
    }
}
