/*
 * Exercises the floor picker and enemy slot list that the mod adds to battle preparation. Clicking
 * a floor button rebuilds the current wave from copies of that floor's librarians. Clicking an
 * enemy slot takes that unit out of the wave or puts it back, and Game.Wave reports the names in
 * the wave after each step. Moving to the main phase and stepping one frame destroys the floor
 * buttons and shows the enemy title icons again.
 */
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace EvmeTro.Tests
{
    public class PreparationTests
    {
        public PreparationTests() => Game.Load();

        [Fact]
        public void PickingAFloorMakesTheEnemyWaveCopiesOfItsLibrarians()
        {
            Game.Prepare();
            var buttons = Game.FloorButtons;
            // Ten buttons exist, but only Yesod and Malkuth are shown. Malkuth is highlighted, and
            // its librarians Olivier and Elena form the starting wave.
            Assert.Equal(10, buttons.Count);
            Assert.Equal(new[] { SephirahType.Yesod, SephirahType.Malkuth }, buttons.Where(b => b.gameObject.activeSelf).Select(b => b.Sephirah));
            Assert.Equal(new[] { SephirahType.Malkuth }, buttons.Where(b => b.highlighted).Select(b => b.Sephirah));
            Assert.Equal(new[] { "Olivier", "Elena" }, Game.Wave);

            buttons.Find(b => b.Sephirah == SephirahType.Yesod).GetComponent<EventTrigger>().OnPointerClick(Game.Mouse);
            Assert.Equal(new[] { "Zena", "Baral", "Hana" }, Game.Wave);
            UnitDataModel zena = LibraryModel.Instance.GetFloor(SephirahType.Yesod)._unitDataList[0];
            UnitDataModel copy = Game.Stage.GetCurrentWaveModel().UnitList[0].unitData;
            // The wave's unit data is a new object rather than the floor's own, yet it carries the
            // same book, deck lists, custom book and owner floor. Its height is set to 190.
            Assert.NotSame(zena, copy);
            Assert.Equal(zena.bookItem.BookId, copy.bookItem.BookId);
            Assert.Equal(zena.bookItem._deckList.Select(d => d._deck), copy.bookItem._deckList.Select(d => d._deck));
            Assert.Equal(zena.CustomBookItem.BookId, copy.CustomBookItem.BookId);
            Assert.Equal(190, copy.customizeData.height);
            Assert.Equal(SephirahType.Yesod, copy._ownerSephirah);
            Assert.Equal(3, Game.Stage.GetCurrentWaveModel().team.unitList.Count);
            var enemyList = Game.Panel<UIEnemyCharacterListPanel>(UIPanelType.EnemyCharacterList);
            // The enemy list panel takes the picked floor's colour, and the picked button stays
            // highlighted.
            Assert.Equal(UIColorManager.Manager.GetSephirahColor(SephirahType.Yesod), enemyList.color);
            Assert.True(buttons.Find(b => b.Sephirah == SephirahType.Yesod).highlighted);

            UIController.Instance.CurrentUIPhase = UIPhase.Main;
            MonoBehaviour.Step();
            // Unity's overloaded == reports destroyed objects as null, so this checks that every
            // button was destroyed on leaving preparation.
            Assert.All(buttons, b => Assert.True(b == null));
        }

        [Fact]
        public void AnEnemySlotLeavesTheWaveAndComesBackAtItsPlaceButTheLastCannotLeave()
        {
            Game.Prepare();
            Game.FloorButtons.Find(b => b.Sephirah == SephirahType.Yesod).GetComponent<EventTrigger>().OnPointerClick(Game.Mouse);
            // Clicking slot 0 removes Zena. Clicking it again brings Zena back at her old first
            // place, not at the end.
            Game.SlotTrigger(0).OnPointerClick(Game.Mouse);
            Assert.Equal(new[] { "Baral", "Hana" }, Game.Wave);
            Game.SlotTrigger(0).OnPointerClick(Game.Mouse);
            Assert.Equal(new[] { "Zena", "Baral", "Hana" }, Game.Wave);

            // After slots 0 and 1 leave, only Hana remains. A click on slot 2 cannot empty the
            // wave, so the slot vibrates and stays toggled instead.
            Game.SlotTrigger(0).OnPointerClick(Game.Mouse);
            Game.SlotTrigger(1).OnPointerClick(Game.Mouse);
            Game.SlotTrigger(2).OnPointerClick(Game.Mouse);
            Assert.Equal(new[] { "Hana" }, Game.Wave);
            var slot = Game.Panel<UIEnemyCharacterListPanel>(UIPanelType.EnemyCharacterList).CharacterList.slotList[2];
            Assert.True(slot.isVibrating && slot.isToggled);

            var settings = Game.Panel<UIBattleSettingPanel>(UIPanelType.BattleSetting);
            // The enemy title icon stays hidden while the wave is being edited.
            Assert.False(settings.img_enemyTitleIcon.gameObject.activeSelf);
            UIController.Instance.CurrentUIPhase = UIPhase.Main;
            MonoBehaviour.Step();
            // After the phase change, a click no longer changes the wave, the slot is no longer
            // toggled, and the title icon and its background are shown again.
            Game.SlotTrigger(2).OnPointerClick(Game.Mouse);
            Assert.Equal(new[] { "Hana" }, Game.Wave);
            Assert.False(slot.isToggled);
            Assert.True(settings.img_enemyTitleIcon.gameObject.activeSelf && settings.img_enemyTitleIconBg.gameObject.activeSelf);
        }
    }
}
