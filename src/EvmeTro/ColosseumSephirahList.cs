/*
 * Replaces the enemy side of battle preparation for the colosseum stage with a choice among the
 * library floors the stage makes available. Awake rewires each enemy slot so clicking it takes
 * that unit out of the current wave or puts it back. It also clones the librarian sephirah buttons
 * into a new column and loads the first available floor. RefreshEnemyList fills the wave with
 * copies of the chosen floor's units, built through CreateCopyBook, then recolours the enemy panel
 * and re-inits the enemy team. OnDestroy removes the cloned buttons and gives the slots back a
 * handler that passes them to the battle settings panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using Workshop;
using UI;
using LOR_DiceSystem;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EvmeTro
{
    class ColosseumSephirahList : MonoBehaviour
    {
        /// <summary>
        /// Floor whose units were last loaded into the wave; written by RefreshEnemyList and by
        /// both floor-button handlers.
        /// </summary>
        internal static SephirahType currentSephirah = SephirahType.Malkuth;
        /// <summary>
        /// Floor buttons cloned in Awake; OnDestroy destroys each one that still exists.
        /// </summary>
        List<UISephirahSelectionButton> selection = new List<UISephirahSelectionButton>();
        /// <summary>
        /// For each unit toggled off, the index it held in the wave's unit list at that moment,
        /// used to put it back near the same place. Cleared whenever a floor is loaded, because the
        /// units are rebuilt then.
        /// </summary>
        Dictionary<UnitBattleDataModel, int> savedUnitlist = new Dictionary<UnitBattleDataModel, int>();
        internal static SpecialCardListModel modifiedSpecialCard;
        internal static SpecialCardListModel originalSpecialCard;
        /// <summary>
        /// Created in Awake; each refresh gives it the library floor model of the chosen sephirah.
        /// </summary>
        internal static StageLibraryFloorModel currentSelectedFloor;
        /// <summary>
        /// Button currently highlighted; its highlight is hidden when another floor button is
        /// clicked.
        /// </summary>
        UISephirahSelectionButton currentSelected;
        internal static SephirahType originalSephirah;
        UIBattleSettingPanel settings;
        /// <summary>
        /// Copy of the librarian panel's button container that holds the cloned floor buttons.
        /// </summary>
        GameObject transformParent;
        /// <summary>
        /// Undoes Awake: destroys the cloned buttons and their container, replaces every enemy
        /// slot's click and submit triggers, and shows the enemy title icon again.
        /// </summary>
        internal void OnDestroy()
        {
            foreach(UISephirahSelectionButton butt in selection)
            {
                // Destroyed buttons compare equal to null in Unity and are skipped.
                if (butt != null)
                {
                    Destroy(butt.gameObject);
                }
            }
            Destroy(transformParent);
            UIEnemyCharacterListPanel listPanel = (UIEnemyCharacterListPanel)UIController.Instance.GetUIPanel(UIPanelType.EnemyCharacterList);
            foreach (UICharacterSlot chars in listPanel.CharacterList.slotList)
            {
                // Removing Awake's toggle entries first leaves one click and one submit handler
                // per slot.
                List<EventTrigger.Entry> entrys = chars.toggleRoot.transform.GetChild(0).GetComponent<EventTrigger>().triggers;
                entrys.RemoveAll((x) => x.eventID == EventTriggerType.PointerClick | x.eventID == EventTriggerType.Submit);

                UnityEngine.Events.UnityAction<BaseEventData> act = delegate (BaseEventData x)
                {
                    // Input the slot rejects is ignored; valid input hands the slot to the
                    // settings panel's toggle selection.
                    if (!chars.IsMouseInputValid(x))
                    {
                        return;
                    }
                    settings.SelectedToggles(chars);
                };
                EventTrigger.Entry trig = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                trig.callback.AddListener(act);

                EventTrigger.Entry trig2 = new EventTrigger.Entry { eventID = EventTriggerType.Submit };
                trig2.callback.AddListener(act);

                entrys.Add(trig);
                entrys.Add(trig2);
            }
            settings.img_enemyTitleIcon.gameObject.SetActive(true);
            settings.img_enemyTitleIconBg.gameObject.SetActive(true);

            selection.Clear();
        }
        /// <summary>
        /// Builds a new BookModel for the same book id from the XML data rather than reusing the
        /// source object. Only-cards are looked up in the book's own package, and ids with no card
        /// are skipped. Resists, speed, play points and stats are reset to their XML values. One
        /// listed skin is picked at random, or an empty skin is used if none are listed.
        /// </summary>
        BookModel CreateCopyBook(BookModel bookToCopyFrom)
        {
            BookModel bookModel = new BookModel();
            BookXmlInfo item = Singleton<BookXmlList>.Instance.GetData(bookToCopyFrom.BookId, true);
            bookModel._classInfo = item;
            bookModel._onlyCards = new List<LOR_DiceSystem.DiceCardXmlInfo>();
            foreach (int id in bookModel._classInfo.EquipEffect.OnlyCard)
            {
                LOR_DiceSystem.DiceCardXmlInfo cardItem = ItemXmlDataList.instance.GetCardItem(new LorId(bookModel.BookId.packageId, id), false);
                if (cardItem != null)
                {
                    bookModel._onlyCards.Add(cardItem);
                }
            }
            bookModel.SetOriginalResists();
            bookModel.SetOriginalSpeed();
            bookModel.SetOriginalSpeedNum();
            bookModel.SetOriginalPlayPoint();
            bookModel.SetOriginalStat();
            if (item.CharacterSkin.Count > 0)
            {
                bookModel._selectedOriginalSkin = RandomUtil.SelectOne<string>(item.CharacterSkin);
            }
            else
            {
                bookModel._selectedOriginalSkin = "";
            }
            bookModel._characterSkin = bookModel._selectedOriginalSkin;
            // Only the list is new; it holds the same PassiveModel entries as the source book.
            bookModel._activatedAllPassives = new List<PassiveModel>(bookToCopyFrom._activatedAllPassives);
            return bookModel;
        }
        /// <summary>
        /// Loads the units of clickedSephirah's floor into the current wave as new copies, so
        /// toggling them here leaves the floor's own list untouched. It then updates the enemy list
        /// panel and selects its first slot. It also points currentSelectedFloor and the colosseum
        /// icon at this floor and re-inits the enemy team. currentSelectedFloor must already exist,
        /// which is why Awake creates it before the first call.
        /// </summary>
        void RefreshEnemyList(SephirahType clickedSephirah)
        {
            currentSephirah = clickedSephirah;
            // Saved indices belong to the units about to be replaced, so they are dropped.
            savedUnitlist.Clear();
            Singleton<StageController>.Instance.GetCurrentWaveModel()._unitList.Clear();
            // Find picks this sephirah's entry among the stage's available floors.
            foreach (UnitBattleDataModel model in Singleton<StageController>.Instance.GetStageModel().GetAvailableFloorList().Find((x) => x.Sephirah == clickedSephirah)._unitList)
            {
                // Each unit is rebuilt on a new UnitDataModel that takes its look, gift inventory,
                // name and books from the floor unit.
                UnitDataModel copy = new UnitDataModel(new LorId(1), SephirahType.None, false);
                copy._customizeData = model.unitData.customizeData;
                copy._enemyUnitId = LorId.None;
                copy.gender = model.unitData.gender;
                copy.appearanceType = model.unitData.gender;
                copy.isUnknownBattleSetting = false;
                copy.giftInventory = model.unitData.giftInventory;

                BookModel bookCopy = CreateCopyBook(model.unitData.bookItem);
                copy.EquipBook(bookCopy, true, false);

                copy._defaultBook = bookCopy;
                copy._defaultBook.SetBasicBookOwner(copy);
                // Each deck goes into a new DeckModel with its own card list, and the first
                // becomes the active deck, so the source book needs at least one deck.
                bookCopy._deckList = new List<DeckModel>();
                foreach (DeckModel deck in model.unitData.bookItem._deckList)
                {
                    bookCopy._deckList.Add(new DeckModel() { _deck = new List<LOR_DiceSystem.DiceCardXmlInfo>(deck._deck) });
                }
                bookCopy._deck = bookCopy._deckList[0];

                copy.SetTempName(model.unitData.name);
                // The copy is owned by the chosen floor.
                copy._ownerSephirah = clickedSephirah;
                copy.InitBattleDialogByDefaultBook(model.unitData.bookItem.BookId);

                copy._customizeData.height = model.unitData.customizeData.height;

                // A custom core page on the source unit gets its own copied book as well.
                if (model.unitData.CustomBookItem != null)
                {
                    copy.EquipCustomCoreBook(CreateCopyBook(model.unitData.CustomBookItem));
                }
                UnitBattleDataModel data = new UnitBattleDataModel(Singleton<StageController>.Instance.GetStageModel(), copy);
                data.Init();

                Singleton<StageController>.Instance.GetCurrentWaveModel()._unitList.Add(data);
            }
            UIEnemyCharacterListPanel listPanel = (UIEnemyCharacterListPanel)UIController.Instance.GetUIPanel(UIPanelType.EnemyCharacterList);
            // With no enemy stage info the panel fills itself; otherwise each slot is set up by
            // hand below.
            if (listPanel.currentEnemyStageinfo == null)
            {
                listPanel.CharacterList.InitEnemyList(null, false);
            }
            else
            {
                listPanel.CharacterList.SetBlockRaycast(true);
                listPanel.SetCharacterRenderer(Singleton<StageController>.Instance.GetCurrentWaveModel().UnitList, true);
                listPanel.CharacterList.isSelectableList = true;
                listPanel.CharacterList.highlightFrame.enabled = listPanel.CharacterList.isSelectableList;
                Color originalColor = UIColorManager.Manager.GetSephirahColor(clickedSephirah);
                // Keter uses its glow colour in place of its base colour for all of the
                // recolouring below.
                if (clickedSephirah == SephirahType.Keter)
                {
                    originalColor = UIColorManager.Manager.GetSephirahGlowColor(clickedSephirah);
                }
                // Slots up to the unit count show a unit and start toggled on; the rest are
                // disabled and toggled off. With 3 units and 5 slots, slots 0 to 2 get units and
                // slots 3 and 4 are disabled.
                for (int i = 0; i < listPanel.CharacterList.slotList.Count; i++)
                {
                    if (i < Singleton<StageController>.Instance.GetCurrentWaveModel().UnitList.Count)
                    {
                        listPanel.CharacterList.slotList[i].SetBattleCharacter(Singleton<StageController>.Instance.GetCurrentWaveModel().UnitList[i]);
                        listPanel.CharacterList.slotList[i].SetOriginalFrameColor(originalColor);
                        listPanel.CharacterList.slotList[i].SetOverallColor(originalColor);
                        listPanel.CharacterList.slotList[i].SetToggle(true);
                        listPanel.CharacterList.slotList[i].SetYesToggleState();
                    }

                    else
                    {
                        listPanel.CharacterList.slotList[i].SetDisabledSlot();
                        listPanel.CharacterList.slotList[i].SetOriginalFrameColor(originalColor);
                        listPanel.CharacterList.slotList[i].SetOverallColor(originalColor);
                        listPanel.CharacterList.slotList[i].SetToggle(false);
                        listPanel.CharacterList.slotList[i].SetNoToggleState();
                    }
                }
                listPanel.CharacterList.ReleaseCurrentSlot();
                listPanel.SetColor(originalColor);
                foreach (UICharacterSlot chars in listPanel.CharacterList.slotList)
                {
                    chars.SetOverallColor(originalColor);
                }
                listPanel.LeftStageButton.specialColor = originalColor;
                listPanel.LeftStageButton.SetDefault();
                listPanel.RightStageButton.specialColor = originalColor;
                listPanel.RightStageButton.SetDefault();
                // The current wave's stage number keeps the main UI colour; the others take the
                // floor colour.
                for (int i = 0; i < listPanel.StageNumList.Count; i++)
                {
                    if (i != listPanel.currentWave)
                    {
                        listPanel.StageNumList[i].specialColor = originalColor;
                    }
                    else
                    {
                        listPanel.StageNumList[i].specialColor = UIColorManager.Manager.GetUIColor(UIColor.Main);
                    }
                    listPanel.StageNumList[i].SetDefault();
                }
            }

            // Both calls index slot 0, so the list needs at least one slot.
            listPanel.OnSelect(listPanel.CharacterList.slotList[0]);
            listPanel.CharacterList.slotList[0].OnSelect();


            LibraryFloorModel floorModel = LibraryModel.Instance.GetFloor(clickedSephirah);
            // The same currentSelectedFloor object is kept; only its floor model is swapped.
            currentSelectedFloor._floorModel = floorModel;
            if(EvmeTro_Initializer.phaseChecker.colosseumIcon != null)
            {
                // The floor icon set is indexed by the sephirah's integer value, and one sprite is
                // used for both icon and glow.
                EvmeTro_Initializer.phaseChecker.colosseumIcon.icon = UISpriteDataManager.instance._floorIconSet[(int)clickedSephirah].icon;
                EvmeTro_Initializer.phaseChecker.colosseumIcon.iconGlow = UISpriteDataManager.instance._floorIconSet[(int)clickedSephirah].icon;
            }

            Singleton<StageController>.Instance.GetCurrentWaveModel().team.Init(Singleton<StageController>.Instance.GetCurrentWaveModel().UnitList, Faction.Enemy, Singleton<StageController>.Instance.GetStageModel().ClassInfo); // Requires reinitialize the enemy list or else she won't update
        }
        /// <summary>
        /// Hides the centre panel and enemy title, and replaces each enemy slot's click handler
        /// with an in-or-out toggle. Creates the special card list and floor model, builds the
        /// column of floor buttons, and loads the first available floor. The floor model has to
        /// exist before RefreshEnemyList runs, since that method writes into it.
        /// </summary>
        internal void Awake()
        {
            settings = (UIBattleSettingPanel)UIController.Instance.GetUIPanel(UIPanelType.BattleSetting);
            UIEnemyCharacterListPanel listPanel = (UIEnemyCharacterListPanel)UIController.Instance.GetUIPanel(UIPanelType.EnemyCharacterList);
            settings.anim_CenterPanel.gameObject.SetActive(false);
            foreach (UICharacterSlot chars in listPanel.CharacterList.slotList)
            {
                // The slot's existing click and submit entries are removed so only the toggle
                // below runs.
                List<EventTrigger.Entry> entrys = chars.toggleRoot.transform.GetChild(0).GetComponent<EventTrigger>().triggers;
                entrys.RemoveAll((x) => x.eventID == EventTriggerType.PointerClick | x.eventID == EventTriggerType.Submit);

                UnityEngine.Events.UnityAction<BaseEventData> act = delegate (BaseEventData x)
                {
                    if (!chars.IsMouseInputValid(x))
                    {
                        return;
                    }
                    // A slot whose unit is still in the wave is toggled off; one whose unit is not
                    // is put back.
                    if(Singleton<StageController>.Instance.GetCurrentWaveModel()._unitList.Exists((s) => s == chars.unitBattleData))
                    {
                        // The last remaining unit cannot be removed: the slot shakes, a sound
                        // plays and it stays on, so the wave is never emptied here.
                        if (Singleton<StageController>.Instance.GetCurrentWaveModel()._unitList.Count == 1)
                        {
                            chars.StartVibe();
                            UISoundManager.instance.PlayEffectSound(UISoundType.Card_EX);
                            chars.SetYesToggleState();
                            return;
                        }
                        chars.SetNoToggleState();
                        // The index is saved before removal so the unit can return to the same
                        // place. Example: from [A, B, C], removing B saves 1, then removing C
                        // saves 1 from [A, C]. Re-adding C inserts at min(1, 1) = 1, giving [A,
                        // C], and re-adding B inserts at min(1, 2) = 1, giving [A, B, C].
                        savedUnitlist[chars.unitBattleData] = Singleton<StageController>.Instance.GetCurrentWaveModel()._unitList.FindIndex((i)=>i == chars.unitBattleData);
                        Singleton<StageController>.Instance.GetCurrentWaveModel()._unitList.Remove(chars.unitBattleData);
                        Singleton<StageController>.Instance.GetCurrentWaveModel().team.Init(Singleton<StageController>.Instance.GetCurrentWaveModel().UnitList, Faction.Enemy, Singleton<StageController>.Instance.GetStageModel().ClassInfo); // Requires reinitialize the enemy list or else she won't update
                        return;
                    }
                    // Math.Min keeps the saved index within the list, since units may have been
                    // removed after this one. Example: from [A, B, C], removing C saves 2 and
                    // removing B saves 1, leaving [A]; re-adding C inserts at min(2, 1) = 1.
                    int insertIndex = Math.Min(savedUnitlist[chars.unitBattleData], Singleton<StageController>.Instance.GetCurrentWaveModel()._unitList.Count);
                    Singleton<StageController>.Instance.GetCurrentWaveModel()._unitList.Insert(insertIndex, chars.unitBattleData);
                    Singleton<StageController>.Instance.GetCurrentWaveModel().team.Init(Singleton<StageController>.Instance.GetCurrentWaveModel().UnitList, Faction.Enemy, Singleton<StageController>.Instance.GetStageModel().ClassInfo); // Requires reinitialize the enemy list or else she won't update
                    chars.SetYesToggleState();
                    UISoundManager.instance.PlayEffectSound(UISoundType.Ui_Event_Select);
                    return;
                };
                EventTrigger.Entry trig = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                trig.callback.AddListener(act);

                EventTrigger.Entry trig2 = new EventTrigger.Entry { eventID = EventTriggerType.Submit };
                trig2.callback.AddListener(act);

                entrys.Add(trig);
                entrys.Add(trig2);
            }
            // A fresh special card list is created each time the screen opens.
            modifiedSpecialCard = new SpecialCardListModel();
            modifiedSpecialCard.Init();
            currentSelectedFloor = new StageLibraryFloorModel();
            // First entry of the stage's available floor list; it is the floor loaded below.
            StageLibraryFloorModel firstFloor = Singleton<StageController>.Instance.GetStageModel().GetAvailableFloorList().First();
            currentSelectedFloor._unitList = Singleton<StageController>.Instance.GetCurrentWaveModel().UnitList;
            currentSelectedFloor.team = Singleton<StageController>.Instance.GetCurrentWaveModel().team;
            List<UISephirahSelectionButton> otherFloors = ((UILibrarianCharacterListPanel)(UIController.Instance.GetUIPanel(UIPanelType.LibrarianCharacterList))).SephirahSelectionButtons;
            // The enemy title icon and name stay hidden while floors are chosen; OnDestroy shows
            // the icon again.
            settings.img_enemyTitleIcon.gameObject.SetActive(false);
            settings.img_enemyTitleIconBg.gameObject.SetActive(false);
            settings.txt_enemyNametext.text = string.Empty;

            // The librarian panel's button container is cloned under the same parent, and the
            // children it copied are destroyed so it will hold only the new floor buttons.
            transformParent = GameObject.Instantiate<GameObject>(otherFloors[0].transform.parent.gameObject, otherFloors[0].transform.parent.parent);
            foreach(Transform trans in transformParent.transform)
            {
                Destroy(trans.gameObject);
            }

            transformParent.transform.localPosition = new Vector3(-1640, 0);
            RefreshEnemyList(firstFloor.Sephirah);
            bool enab = false;
            // Each librarian sephirah button is cloned; floors the stage does not offer are
            // deactivated, and the first offered one in this order starts highlighted as
            // currentSelected.
            foreach (UISephirahSelectionButton but in otherFloors)
            {
                UISephirahSelectionButton newButt = GameObject.Instantiate<UISephirahSelectionButton>(but, transformParent.transform);
                bool available = Singleton<StageController>.Instance.GetStageModel().GetAvailableFloorList().Exists((x) => x.Sephirah == newButt.Sephirah);
                if (available)
                {
                    newButt.InitAndActivate(but.Sephirah);
                }
                else
                {
                    newButt.Deactivate();
                }
                if (!enab & available)
                {
                    newButt.SetHighlight();
                    currentSelected = newButt;
                    enab = true;
                }
                List<EventTrigger.Entry> entrys = newButt.GetComponent<EventTrigger>().triggers;


                // The clone's copied triggers are cleared so only the handlers below run.
                entrys.Clear();

                UnityEngine.Events.UnityAction<BaseEventData> act = delegate (BaseEventData x)
                {
                    // Joystick input is ignored by this handler.
                    if (UIControlManager.GetInpuTypeOf(x) == InputType.Joystick)
                    {
                        return;
                    }
                    // Loads the floor first, then moves the highlight from the previous button to
                    // this one.
                    RefreshEnemyList(newButt.Sephirah);
                    if (currentSelected != null)
                    {
                        currentSelected.HideHighlight();
                    }
                    currentSephirah = newButt.Sephirah;
                    newButt.SetHighlight();
                    currentSelected = newButt;
                    UISoundManager.instance.PlayEffectSound(UISoundType.Ui_Event_Select);

                };
                EventTrigger.Entry trig = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                EventTrigger.Entry trig2 = new EventTrigger.Entry { eventID = EventTriggerType.Submit };
                trig.callback.AddListener(act);
                trig2.callback.AddListener(act);
                EventTrigger.Entry trig3 = new EventTrigger.Entry { eventID = EventTriggerType.Cancel };
                UnityEngine.Events.UnityAction<BaseEventData> act3 = delegate (BaseEventData x)
                {
                    // On cancel, a button for a sephirah other than currentSephirah loses its
                    // highlight, and currentSephirah is set to that button's sephirah.
                    if (newButt.Sephirah != currentSephirah)
                    {
                        newButt.HideHighlight();
                        currentSephirah = newButt.Sephirah;
                    }
                };
                trig3.callback.AddListener(act3);
                entrys.Add(trig);
                entrys.Add(trig2);
                entrys.Add(trig3);
                selection.Add(newButt);
            }
            // Button i gets sibling index selection.Count - i, so earlier buttons get higher
            // indices than later ones.
            for (int i = 0; i < selection.Count; i++)
            {
                selection[i].transform.SetSiblingIndex(selection.Count-i);
            }
            // If a button with sephirah value 12 exists, it moves to sibling index 1 and the Binah
            // button, if present, moves to first place; without it, neither is moved.
            UISephirahSelectionButton middleFloor = selection.Find((x) => x.Sephirah == (SephirahType)12);
            if(middleFloor != null)
            {
                middleFloor.transform.SetSiblingIndex(1);
                UISephirahSelectionButton top = selection.Find((x) => x.Sephirah == SephirahType.Binah);
                if (top != null)
                {
                    top.transform.SetAsFirstSibling();
                }
            }
        }
    }

}
