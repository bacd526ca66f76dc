// The game's part and no more: a small library, the built mod folder through the game's loader, then the
// Colosseum from the main menu to the end of a round, printing what the mod did at each step.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LOR_DiceSystem;
using Mod;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// Builds just enough game state for the mod to act on, then drives the mod the way a player would.
// It finds the built mod folder and fills the game's data lists and library, then loads the mod.
// After that it clicks through the menu item, the floor choice, an enemy slot, page placement and
// the turn skip, in that order. Each step reads the shared singletons that the previous step left
// behind. MonoBehaviour.Step runs a frame of Update calls between phases.
string modFolder = AppContext.BaseDirectory;
// Starts at the executable's directory and climbs one parent at a time until a directory holding
// build/EvmeTro is found; the assignment after the loop then points at that folder itself.
while (!Directory.Exists(Path.Combine(modFolder, "build", "EvmeTro")))
{
    modFolder = Path.GetDirectoryName(modFolder);
}
modFolder = Path.Combine(modFolder, "build", "EvmeTro");

// Game data the mod reads, and the library: Malkuth and Yesod opened, Hod not.
foreach (int id in new[] { 250036, 250136, 260001, 1300001 })
{
    // Each passive id gets Unique rarity and a placeholder name such as "Passive 250036" with an
    // empty description.
    Singleton<PassiveXmlList>.Instance.list.Add(new PassiveXmlInfo { id = id, rare = Rarity.Unique });
    Singleton<PassiveDescXmlList>.Instance.descs[id] = ("Passive " + id, "");
}
// Three pages: id 1 is Near with cost 1, id 2 is Far with cost 2, and id 3 is Instance with cost
// 0. Every librarian's deck holds all three.
var cards = new[] { (1, CardRange.Near, 1), (2, CardRange.Far, 2), (3, CardRange.Instance, 0) }
    .Select(c => new DiceCardXmlInfo { id = c.Item1, Spec = new DiceCardSpec { Ranged = c.Item2, Cost = c.Item3 } }).ToList();
ItemXmlDataList.instance.cardList.AddRange(cards);
int bookId = 100;
// Book ids start at 101 and rise by one per librarian, so each unit gets its own BookXmlInfo
// registered in BookXmlList; the given passive ids become the book's activated passives.
UnitDataModel Librarian(SephirahType floor, string name, params int[] passives)
{
    var info = new BookXmlInfo { id = ++bookId };
    Singleton<BookXmlList>.Instance.list.Add(info);
    var book = new BookModel { _classInfo = info, _activatedAllPassives = passives.Select(p => new PassiveModel { id = p }).ToList() };
    // The deck gets its own copy of the shared card list, and that single deck is then made the
    // current one.
    book._deckList.Add(new DeckModel { _deck = new List<DiceCardXmlInfo>(cards) });
    book._deck = book._deckList[0];
    var unit = new UnitDataModel(info.id, floor) { _name = name };
    unit.EquipBook(book);
    return unit;
}
LibraryModel.Instance.ClearInfo.clearCounts[2] = 1;
LibraryModel.Instance._floorList.Add(new LibraryFloorModel { Sephirah = SephirahType.Malkuth, _unitDataList = { Librarian(SephirahType.Malkuth, "Olivier", 250036), Librarian(SephirahType.Malkuth, "Elena", 260001) } });
LibraryModel.Instance._floorList.Add(new LibraryFloorModel { Sephirah = SephirahType.Yesod, _unitDataList = { Librarian(SephirahType.Yesod, "Zena", 1300001), Librarian(SephirahType.Yesod, "Baral"), Librarian(SephirahType.Yesod, "Hana") } });
LibraryModel.Instance._floorList.Add(new LibraryFloorModel { Sephirah = SephirahType.Hod, isOpened = false, _unitDataList = { Librarian(SephirahType.Hod, "Pluto") } });

ModContentManager.Instance.LoadMod(modFolder);
Console.WriteLine($"Loaded the mod from {modFolder}; error logs: {ModContentManager.Instance.GetErrorLogs().Count}");

SceneManager.LoadScene("Stage_Hod_New");
var menu = (UIControlButtonPanel)UIController.Instance.GetUIPanel(UIPanelType.ControlButtons);
// Takes the last menu entry, relying on the mod's item having been appended after the game's own.
UIMenuItem item = menu.menuItems.Last();
Console.WriteLine($"Menu item added: {item.text.text} in the {item.TapState} tab, icon {item.icon.sprite?.name}");

// Fires the click entries of the EventTrigger on the item's fourth child, as a mouse click would.
item.transform.GetChild(3).GetComponent<EventTrigger>().OnPointerClick(new BaseEventData(InputType.Mouse));
var stage = Singleton<StageController>.Instance;
Console.WriteLine($"Clicked it: stage {stage.GetStageModel().ClassInfo.id} invited, UI phase {UIController.Instance.CurrentUIPhase}");

// Runs one frame of Update calls and end-of-frame cleanup before the librarian panel is read.
MonoBehaviour.Step();
Transform librarianPanel = UIController.Instance.GetUIPanel(UIPanelType.LibrarianCharacterList).transform;
// The panel's last child holds one UISephirahSelectionButton per floor; inactive buttons are
// printed as unavailable.
var floorButtons = librarianPanel.GetChild(librarianPanel.childCount - 1).Cast<Transform>().Select(t => t.GetComponent<UISephirahSelectionButton>()).ToList();
Console.WriteLine("Floors offered: " + string.Join(", ", floorButtons.Select(b => b.Sephirah + (b.gameObject.activeSelf ? "" : " (unavailable)") + (b.highlighted ? " (highlighted)" : ""))));
string Wave() => string.Join(", ", stage.GetCurrentWaveModel().UnitList.Select(u => u.unitData.name));
Console.WriteLine("Enemy wave: " + Wave());

floorButtons.First(b => b.Sephirah == SephirahType.Yesod).GetComponent<EventTrigger>().OnPointerClick(new BaseEventData(InputType.Mouse));
Console.WriteLine("Picked Yesod; enemy wave: " + Wave());
var enemyList = (UIEnemyCharacterListPanel)UIController.Instance.GetUIPanel(UIPanelType.EnemyCharacterList);
// Index 2 is the third enemy slot; clicking the same trigger twice takes that enemy out of the
// wave and then puts it back.
EventTrigger slot = enemyList.CharacterList.slotList[2].toggleRoot.transform.GetChild(0).GetComponent<EventTrigger>();
slot.OnPointerClick(new BaseEventData(InputType.Mouse));
Console.WriteLine("Took the third out; enemy wave: " + Wave());
slot.OnPointerClick(new BaseEventData(InputType.Mouse));
Console.WriteLine("Took it back; enemy wave: " + Wave());

stage.StartBattle();
MonoBehaviour.Step();
MapManager map = SingletonBehavior<BattleSceneRoot>.Instance.mapList.Last();
Console.WriteLine($"Battle started on {map.GetType().Name} ({map.mapSize}), music {string.Join(", ", map.mapBgm.Select(c => c?.name))}");
foreach (BattleUnitModel unit in BattleObjectManager.instance._unitList)
{
    Console.WriteLine($"  {unit.UnitData.unitData.name}: {unit.faction}, owner {unit.UnitData.unitData._ownerSephirah}, passives {string.Join(" ", unit.passiveDetail.PassiveList.Select(p => p.GetType().Name.Replace("PassiveAbility_", "") + (p.isHide ? "(hidden)" : "")))}");
}
string Turn() => $"{stage.CurrentFloor} ({stage.AllyFormationDirection})";
Console.WriteLine("Current turn: " + Turn());

void PlacePage()
{
    // Picks the first player unit whose first card slot is still empty, so the two calls fill
    // slots for two different librarians. The page placed is the first non-Instance page in hand.
    BattleUnitModel unit = BattleObjectManager.instance._unitList.First(u => u.faction == Faction.Player && u.cardSlotDetail.cardAry[0] == null);
    var hand = BattleManagerUI.Instance.ui_unitCardsInHand;
    unit.cardOrder = 0;
    hand._selectedUnit = unit;
    hand._selectedCard = new BattleDiceCardUI { CardModel = unit.allyCardDetail.GetHand().First(c => c.GetSpec().Ranged != CardRange.Instance) };
    hand.ApplySelectedCard();
    Console.WriteLine($"{unit.UnitData.unitData.name} placed a page; current turn: {Turn()}");
}
PlacePage();
PlacePage();

MonoBehaviour.Step();
// Searches the third child of the battle UI for the object named PVP_SkipTurnObject, after one
// more frame has run.
Transform skip = BattleManagerUI.Instance.transform.GetChild(2).Cast<Transform>().First(t => t.name == "PVP_SkipTurnObject");
skip.GetComponent<EventTrigger>().OnPointerClick(new BaseEventData(InputType.Mouse));
Console.WriteLine($"Pressed {skip.name}; current turn: {Turn()}");

// Ending the round prints every unit's faction again, so any side change the mod made shows up
// next to the turn.
stage.EndRound();
Console.WriteLine("Round ended; sides: " + string.Join(", ", BattleObjectManager.instance._unitList.Select(u => $"{u.UnitData.unitData.name} {u.faction}")) + "; current turn: " + Turn());
