/*
 * Drives the mod's passive abilities directly on units of a started battle and checks their
 * effects. Passive<T> returns a unit's single passive of one type, or null. EgoHand lists the ids
 * of the personal EGO pages in hand, in order, so each test can watch passives being swapped and
 * pages being added. Each fact calls Game.Battle after the constructor's Game.Load and takes units
 * by faction and index.
 */
using System.Linq;
using LOR_DiceSystem;
using UnityEngine;
using Xunit;

namespace EvmeTro.Tests
{
    public class PassiveTests
    {
        public PassiveTests() => Game.Load();

        /// <summary>
        /// SingleOrDefault throws if a unit holds two passives of the same type, so a duplicate add
        /// also fails the test.
        /// </summary>
        static T Passive<T>(BattleUnitModel unit) => unit.passiveDetail.PassiveList.OfType<T>().SingleOrDefault();
        static int[] EgoHand(BattleUnitModel unit) => unit.personalEgoDetail.GetHand().Select(c => c.GetID().id).ToArray();

        [Fact]
        public void XiaosPassivesGrowAtEmotionLevelsTwoAndFour()
        {
            Game.Battle();
            BattleUnitModel xiao = Game.Units(Faction.Player)[0];
            var first = Passive<PassiveAbility_13516168>(xiao);
            // At emotion level 1 the round-end hook keeps the first passive. At level 2 it
            // replaces PassiveAbility_13516168 with PassiveAbility_13516169 and adds
            // PassiveAbility_250336.
            xiao.emotionDetail.EmotionLevel = 1;
            first.OnRoundEndTheLast();
            Assert.Null(Passive<PassiveAbility_13516169>(xiao));
            xiao.emotionDetail.EmotionLevel = 2;
            first.OnRoundEndTheLast();
            Assert.Null(Passive<PassiveAbility_13516168>(xiao));
            Assert.NotNull(Passive<PassiveAbility_250336>(xiao));
            var second = Passive<PassiveAbility_13516169>(xiao);
            Assert.Equal("Name250136", second.name);

            // The first OnRoundStart sets the XiaoDistort alt skin. After the skin is cleared by
            // hand, a second call leaves it null, so the skin is applied once only.
            second.OnRoundStart();
            Assert.Equal("XiaoDistort", xiao.view.altSkin);
            xiao.view.altSkin = null;
            second.OnRoundStart();
            Assert.Null(xiao.view.altSkin);
            var slash = new BattleDiceBehavior { Detail = BehaviourDetail.Slash };
            var guard = new BattleDiceBehavior { Detail = BehaviourDetail.Guard };
            // A slash die gains 1 power while a guard die gains none.
            second.BeforeRollDice(slash);
            second.BeforeRollDice(guard);
            Assert.Equal((1, 0), (slash.power, guard.power));

            // Level 3 adds no EGO pages. Level 4 adds 610001, 610021 and 610022 in that order and
            // swaps the second passive for PassiveAbility_250236.
            xiao.emotionDetail.EmotionLevel = 3;
            second.OnRoundEndTheLast();
            Assert.Empty(EgoHand(xiao));
            xiao.emotionDetail.EmotionLevel = 4;
            second.OnRoundEndTheLast();
            Assert.Equal(new[] { 610001, 610021, 610022 }, EgoHand(xiao));
            Assert.Null(Passive<PassiveAbility_13516169>(xiao));
            Assert.NotNull(Passive<PassiveAbility_250236>(xiao));
        }

        [Fact]
        public void TheEgoHandPassiveAddsItsPagesOnlyWhenNoneOfThemIsInHand()
        {
            Game.Battle();
            BattleUnitModel elena = Game.Units(Faction.Player)[1];
            var passive = Passive<PassiveAbility_13516170>(elena);
            // The second player unit starts the battle with these four pages in hand.
            Assert.Equal(new[] { 701021, 701022, 701023, 701024 }, EgoHand(elena));
            // With one of the four still in hand, OnRoundStart adds nothing and only 701024
            // remains.
            elena.personalEgoDetail.GetHand().RemoveRange(0, 3);
            passive.OnRoundStart();
            Assert.Equal(new[] { 701024 }, EgoHand(elena));
            // Once the hand is empty, all four pages come back in their first order.
            elena.personalEgoDetail.GetHand().Clear();
            passive.OnRoundStart();
            Assert.Equal(new[] { 701021, 701022, 701023, 701024 }, EgoHand(elena));
        }

        [Fact]
        public void TheDamageReductionPassiveReducesDamageAndStaggerByOneToTwo()
        {
            Game.Battle();
            BattleUnitModel zena = Game.Units(Faction.Enemy)[0];
            // Alternates 100 damage-reduction and 100 stagger-reduction calls on the first enemy
            // unit. The distinct values must be exactly 1 and 2, so across the samples both ends
            // of the range must occur and nothing outside it.
            var reductions = Enumerable.Range(0, 200).Select(i => i % 2 == 0 ? zena.passiveDetail.GetDamageReduction(null) : zena.passiveDetail.GetBreakDamageReduction(null));
            Assert.Equal(new[] { 1, 2 }, reductions.Distinct().OrderBy(r => r));
        }

        [Fact]
        public void TheTurnPassesOnceARoundWhenNoPlayerUnitCanActAndTheRightPlaysAgainAtBattleStart()
        {
            Game.Battle();
            var right = Game.Units(Faction.Player);
            var left = Game.Units(Faction.Enemy);
            // With every player unit broken, a single step hands the turn to the left side.
            right.ForEach(u => u.turnState = BattleUnitTurnState.BREAK);
            MonoBehaviour.Step();
            Assert.True(EvmeTro_Initializer.isLeftPlayer);

            var passive = Passive<PassiveAbility_135161769>(right[0]);
            // Now the left is broken and the right can act, yet the wait-phase update does not
            // switch back within the same round. Only after OnRoundEndTheLast does the next update
            // pass the turn, giving one switch per round.
            right.ForEach(u => u.turnState = BattleUnitTurnState.WAIT_CARD);
            left.ForEach(u => u.turnState = BattleUnitTurnState.BREAK);
            passive.OnFixedUpdateInWaitPhase(0f);
            Assert.True(EvmeTro_Initializer.isLeftPlayer);
            passive.OnRoundEndTheLast();
            passive.OnFixedUpdateInWaitPhase(0f);
            Assert.False(EvmeTro_Initializer.isLeftPlayer);

            // OnStartBattle gives control back to the right and hides the turn text, even when the
            // left was the player.
            EvmeTro_Initializer.ChangeLeftAsPlayer(true);
            PhaseChecker.turnText.gameObject.SetActive(true);
            passive.OnStartBattle();
            Assert.False(EvmeTro_Initializer.isLeftPlayer || PhaseChecker.turnText.gameObject.activeSelf);
        }
    }
}
