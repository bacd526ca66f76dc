/*
 * Builds the world the battle tests run in and reaches the mod only through the game's own entry
 * points. Load fills the game's singletons (passives, a stage, librarians on three floors) and
 * loads the built mod once per process. Prepare goes from the main menu to the Colosseum's
 * preparation by clicking the mod's menu item, and Battle then clicks Yesod's floor button and
 * starts the battle. PlacePage plays a page the way the hand UI would. The UI helpers find objects
 * by child position, so they rely on the order in which the stubs and the mod create children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using LOR_DiceSystem;
using Mod;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvmeTro.Tests
{
    // The game's part: Harmony already loaded, another mod's log, game data and a library of three floors
    // (Malkuth and Yesod opened, Hod not), then the built mod folder through the game's loader, once per
    // test run (the mod keeps static state and patches once per process).
    public static class Game
    {
        public const string OtherModLog = "Mods/Other/Assemblies/0Harmony.dll : The same assembly name already exists.";
        /// <summary>
        /// Evaluated once, when the class is first used, by searching upward from the test
        /// binaries.
        /// </summary>
        public static readonly string ModFolder = FindModFolder();
        public static readonly StageClassInfo OtherStage = new StageClassInfo { id = new LorId("Other", 1), waveList = { new StageWaveInfo() } };
        /// <summary>
        /// Every librarian's decks hold both pages, so PlacePage can find them in a hand by id:
        /// Near costs 1 and OnPlay has Instance range and costs 2.
        /// </summary>
        public static readonly DiceCardXmlInfo Near = new DiceCardXmlInfo { id = 1, Spec = { Ranged = CardRange.Near, Cost = 1 } };
        public static readonly DiceCardXmlInfo OnPlay = new DiceCardXmlInfo { id = 2, Spec = { Ranged = CardRange.Instance, Cost = 2 } };
        static bool loaded;

        /// <summary>
        /// Goes up one directory at a time until build/EvmeTro exists below it; past the root
        /// GetDirectoryName returns null and Path.Combine throws ArgumentNullException, so a
        /// missing build fails the class's first use.
        /// </summary>
        static string FindModFolder()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "build", "EvmeTro")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "build", "EvmeTro");
        }

        public static UnitDataModel Librarian(SephirahType floor, string name, params int[] passives)
        {
            // The book id comes from the name's hash, which is stable within one process only, so
            // ids can differ between test runs.
            var info = new BookXmlInfo { id = new LorId("Test", name.GetHashCode()) };
            Singleton<BookXmlList>.Instance.list.Add(info);
            var book = new BookModel { _classInfo = info, _activatedAllPassives = passives.Select(p => new PassiveModel { id = p }).ToList() };
            // Four decks, each with one card of its own (ids 10 to 13) plus Near and OnPlay; the
            // first deck is the one equipped.
            for (int i = 0; i < 4; i++)
            {
                book._deckList.Add(new DeckModel { _deck = { new DiceCardXmlInfo { id = 10 + i }, Near, OnPlay } });
            }
            book._deck = book._deckList[0];
            var unit = new UnitDataModel(info.id, floor) { _name = name };
            unit.EquipBook(book);
            return unit;
        }

        public static void Load()
        {
            // Runs once per process, since the mod registers its patches and static state only
            // once.
            if (loaded)
            {
                return;
            }
            loaded = true;
            _ = typeof(Harmony).Assembly;
            // Each passive is registered as Unique with an inner type id equal to its id, and its
            // name is Name followed by the id, which the battle tests read back.
            foreach (int id in new[] { 250036, 250136, 260001, 1300001 })
            {
                Singleton<PassiveXmlList>.Instance.list.Add(new PassiveXmlInfo { id = id, rare = Rarity.Unique, InnerTypeId = id });
                Singleton<PassiveDescXmlList>.Instance.descs[id] = ("Name" + id, "Desc" + id);
            }
            Singleton<StageClassInfoList>.Instance.list.Add(OtherStage);
            LibraryModel.Instance.ClearInfo.clearCounts[2] = 1;
            UnitDataModel zena = Librarian(SephirahType.Yesod, "Zena", 1300001);
            zena.customizeData.height = 190;
            zena.EquipCustomCoreBook(Librarian(SephirahType.Yesod, "Core").bookItem);
            LibraryModel.Instance._floorList.Add(new LibraryFloorModel { Sephirah = SephirahType.Malkuth, _unitDataList = { Librarian(SephirahType.Malkuth, "Olivier", 250036), Librarian(SephirahType.Malkuth, "Elena", 260001) } });
            LibraryModel.Instance._floorList.Add(new LibraryFloorModel { Sephirah = SephirahType.Yesod, _unitDataList = { zena, Librarian(SephirahType.Yesod, "Baral"), Librarian(SephirahType.Yesod, "Hana") } });
            LibraryModel.Instance._floorList.Add(new LibraryFloorModel { Sephirah = SephirahType.Hod, isOpened = false, _unitDataList = { Librarian(SephirahType.Hod, "Pluto") } });
            // The other mod's error line is already in the log before the mod itself is loaded.
            ModContentManager.Instance.AddErrorLog(OtherModLog);
            ModContentManager.Instance.LoadMod(ModFolder);
        }

        public static StageController Stage => Singleton<StageController>.Instance;
        /// <summary>
        /// A new event on each read, with Mouse input, which is what the mod's mouse-only checks
        /// look for.
        /// </summary>
        public static BaseEventData Mouse => new BaseEventData(InputType.Mouse);
        public static T Panel<T>(UIPanelType type) where T : UIPanel => (T)UIController.Instance.GetUIPanel(type);
        /// <summary>
        /// Null until a menu item shows the text Colosseum.
        /// </summary>
        public static UIMenuItem ColosseumItem => Panel<UIControlButtonPanel>(UIPanelType.ControlButtons).menuItems.Find(i => i.text.text == "Colosseum");
        /// <summary>
        /// UIMenuItem.Create adds Text, Icon, Selectable and Trigger in that order, so child 3 is
        /// the trigger.
        /// </summary>
        public static EventTrigger Trigger(UIMenuItem item) => item.transform.GetChild(3).GetComponent<EventTrigger>();
        /// <summary>
        /// Child 0 of a slot's toggle root is the trigger UICharacterSlot.Create adds, which
        /// listens for click and submit.
        /// </summary>
        public static EventTrigger SlotTrigger(int i) => Panel<UIEnemyCharacterListPanel>(UIPanelType.EnemyCharacterList).CharacterList.slotList[i].toggleRoot.transform.GetChild(0).GetComponent<EventTrigger>();
        public static List<string> Wave => Stage.GetCurrentWaveModel().UnitList.Select(u => u.unitData.name).ToList();
        /// <summary>
        /// Pre-order: the transform itself, then each child's whole subtree in child order.
        /// </summary>
        public static IEnumerable<Transform> Tree(Transform t) => new[] { t }.Concat(t.Cast<Transform>().SelectMany(Tree));
        public static List<BattleUnitModel> Units(Faction faction) => BattleObjectManager.instance.GetAliveList(faction);

        // The mod's row of floor buttons: the last child of the librarian list panel.
        public static List<UISephirahSelectionButton> FloorButtons
        {
            get
            {
                Transform panel = UIController.Instance.GetUIPanel(UIPanelType.LibrarianCharacterList).transform;
                // If nothing is added after the panel's own SephirahButtons row, the last child is
                // that row instead.
                return panel.GetChild(panel.childCount - 1).Cast<Transform>().Select(t => t.GetComponent<UISephirahSelectionButton>()).ToList();
            }
        }

        // Leaves any battle and preparation, then from the main menu into the Colosseum's preparation.
        public static void Prepare()
        {
            Load();
            // Ending the battle and resetting the phase to Main puts the menu in the state the
            // Colosseum item expects.
            Stage.EndBattle();
            UIController.Instance.CurrentUIPhase = UIPhase.Main;
            MonoBehaviour.Step();
            if (ColosseumItem == null)
            {
                // The item is looked up again after the scene load; if it is still missing,
                // Trigger throws NullReferenceException.
                SceneManager.LoadScene("Stage_Hod_New");
            }
            Trigger(ColosseumItem).OnPointerClick(Mouse);
            MonoBehaviour.Step();
        }

        // Yesod's librarians against Malkuth's, in battle: the right side (Malkuth) plays.
        public static void Battle()
        {
            Prepare();
            // Find returns null and the call throws if the row has no Yesod button.
            FloorButtons.Find(b => b.Sephirah == SephirahType.Yesod).GetComponent<EventTrigger>().OnPointerClick(Mouse);
            Stage.StartBattle();
            MonoBehaviour.Step();
        }

        /// <summary>
        /// Returns the first card in hand with that id, or null if none is left.
        /// </summary>
        public static BattleDiceCardModel Card(BattleUnitModel unit, DiceCardXmlInfo card) => unit.allyCardDetail.GetHand().Find(c => c.GetID() == card.id);

        public static void PlacePage(BattleUnitModel unit, DiceCardXmlInfo card)
        {
            BattleUnitCardsInHandUI hand = BattleManagerUI.Instance.ui_unitCardsInHand;
            // cardOrder 0 puts the page on the first speed die before the hand UI applies the
            // selection.
            unit.cardOrder = 0;
            hand._selectedUnit = unit;
            hand._selectedCard = new BattleDiceCardUI { CardModel = Card(unit, card) };
            hand.ApplySelectedCard();
        }

        // A buf that keeps its unit out of the player's control.
        public class Stunned : BattleUnitBuf
        {
            /// <summary>
            /// Makes bufListDetail.IsControlable false for the unit that carries it, which is how
            /// the automatic-page test sets up its stunned enemy.
            /// </summary>
            public override bool IsControllable => false;
        }
    }
}
