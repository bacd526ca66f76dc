// Stand-in for Library of Ruina's UI: the controller, the main menu, the battle preparation panels and their
// slots and buttons, with the children the mod walks. Not the game: plain bodies that let the mod's code run.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public enum UIPhase { Main, CharacterEdit }
    public enum UIPanelType { ControlButtons, EnemyCharacterList, BattleSetting, LibrarianCharacterList }
    public enum UIMainMenuTap { Invitation, Etc, Gaebulsae }
    public enum UISoundType { Card_EX, Ui_Event_Select, Ui_Click_Add }
    public enum UIColor { Main }

    public class UIData
    {
        public StageClassInfo stage;
    }

    public class UIController : SingletonBehavior<UIController>
    {
        readonly Dictionary<UIPanelType, UIPanel> panels = new Dictionary<UIPanelType, UIPanel>();
        public UIPhase CurrentUIPhase;
        public SephirahType CurrentSephirah = SephirahType.Malkuth;
        public UIData _uiData = new UIData();

        void Awake()
        {
            panels[UIPanelType.ControlButtons] = UIPanel.Child<UIControlButtonPanel>(transform, "ControlButtons");
            panels[UIPanelType.BattleSetting] = UIPanel.Child<UIBattleSettingPanel>(transform, "BattleSetting");
            panels[UIPanelType.EnemyCharacterList] = UIPanel.Child<UIEnemyCharacterListPanel>(transform, "EnemyCharacterList");
            panels[UIPanelType.LibrarianCharacterList] = UIPanel.Child<UILibrarianCharacterListPanel>(transform, "LibrarianCharacterList");
        }

        public UIPanel GetUIPanel(UIPanelType type) => panels[type];

        // Battle preparation for the stage in _uiData: the enemy list shows its first wave.
        public void OpenBattlePrepare()
        {
            CurrentUIPhase = UIPhase.CharacterEdit;
            var enemyList = (UIEnemyCharacterListPanel)GetUIPanel(UIPanelType.EnemyCharacterList);
            enemyList.currentEnemyStageinfo = _uiData.stage;
            enemyList.currentWave = 0;
            enemyList.CharacterList.InitEnemyList(_uiData.stage, true);
        }
    }

    public class UIPanel : MonoBehaviour
    {
        internal static GameObject Child(Transform parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent);
            return child;
        }

        internal static T Child<T>(Transform parent, string name) where T : Component, new() => Child(parent, name).AddComponent<T>();
    }

    public class UICustomSelectable : MonoBehaviour
    {
        public bool interactable = true;
        public EventTrigger trigger;
        public Color specialColor;
        public Color color;
        public void SetDefault() => color = specialColor;
    }

    public class UIControlButtonPanel : UIPanel
    {
        public List<UIMenuItem> menuItems = new List<UIMenuItem>();

        void Awake()
        {
            Transform list = Child(transform, "MenuItems").transform;
            foreach (UIMainMenuTap tap in Enum.GetValues<UIMainMenuTap>())
            {
                menuItems.Add(UIMenuItem.Create(list, tap));
            }
        }
    }

    public class UIMenuItem : MonoBehaviour
    {
        public UIMainMenuTap _tapState;
        public TextMeshProUGUI text;
        public Image icon;
        public UICustomSelectable selectable;
        public bool activeOrigin = true;
        public UIMainMenuTap TapState => _tapState;

        // Text, icon, selectable, and child 3: the EventTrigger that its click and submit go through.
        internal static UIMenuItem Create(Transform parent, UIMainMenuTap tap)
        {
            UIMenuItem item = UIPanel.Child<UIMenuItem>(parent, tap.ToString());
            item._tapState = tap;
            item.text = UIPanel.Child<TextMeshProUGUI>(item.transform, "Text");
            item.text.text = tap.ToString();
            item.icon = UIPanel.Child<Image>(item.transform, "Icon");
            item.selectable = UIPanel.Child<UICustomSelectable>(item.transform, "Selectable");
            item.selectable.trigger = UIPanel.Child<EventTrigger>(item.transform, "Trigger");
            item.selectable.trigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerClick });
            item.selectable.trigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.Submit });
            return item;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckLock() => selectable.interactable = true;

        public void SetDisabled() => selectable.interactable = false;
        public void SetTargetHide() => gameObject.SetActive(false);
        public void SetActiveOrigin(bool on) => activeOrigin = on;
    }

    public class UICharacterList : MonoBehaviour
    {
        public List<UICharacterSlot> slotList = new List<UICharacterSlot>();
        public bool isSelectableList;
        public bool blockRaycast;
        public Image highlightFrame;

        public void InitEnemyList(StageClassInfo stage, bool isSelectable)
        {
            isSelectableList = isSelectable;
            List<UnitBattleDataModel> units = Singleton<StageController>.Instance.GetCurrentWaveModel().UnitList;
            for (int i = 0; i < slotList.Count; i++)
            {
                if (i < units.Count)
                {
                    slotList[i].SetBattleCharacter(units[i]);
                }
                else
                {
                    slotList[i].SetDisabledSlot();
                }
            }
        }

        public void SetBlockRaycast(bool on) => blockRaycast = on;
        public void ReleaseCurrentSlot() => slotList.ForEach(s => s.isSelected = false);
    }

    public class UICharacterSlot : MonoBehaviour
    {
        public GameObject toggleRoot;
        public UnitBattleDataModel unitBattleData;
        public bool isToggled;
        public bool toggleOn;
        public bool isSelected;
        public bool isVibrating;
        public Color frameColor;
        public Color overallColor;

        // A slot whose toggle (child 0 of toggleRoot) selects it in the battle settings on a mouse click or submit.
        internal static UICharacterSlot Create(Transform parent, int index)
        {
            UICharacterSlot slot = UIPanel.Child<UICharacterSlot>(parent, "Slot" + index);
            slot.toggleRoot = UIPanel.Child(slot.transform, "ToggleRoot");
            EventTrigger trigger = UIPanel.Child<EventTrigger>(slot.toggleRoot.transform, "Toggle");
            UnityAction<BaseEventData> toggle = x =>
            {
                if (slot.IsMouseInputValid(x))
                {
                    ((UIBattleSettingPanel)UIController.Instance.GetUIPanel(UIPanelType.BattleSetting)).SelectedToggles(slot);
                }
            };
            foreach (EventTriggerType id in new[] { EventTriggerType.PointerClick, EventTriggerType.Submit })
            {
                var entry = new EventTrigger.Entry { eventID = id };
                entry.callback.AddListener(toggle);
                trigger.triggers.Add(entry);
            }
            return slot;
        }

        public bool IsMouseInputValid(BaseEventData eventData) => UIControlManager.GetInpuTypeOf(eventData) == InputType.Mouse;
        public void StartVibe() => isVibrating = true;
        public void SetYesToggleState() => isToggled = true;
        public void SetNoToggleState() => isToggled = false;
        public void SetBattleCharacter(UnitBattleDataModel data) => unitBattleData = data;
        public void SetOriginalFrameColor(Color c) => frameColor = c;
        public void SetOverallColor(Color c) => overallColor = c;
        public void SetToggle(bool on) => toggleOn = on;
        public void SetDisabledSlot() => unitBattleData = null;
        public void OnSelect() => isSelected = true;
    }

    public class UIEnemyCharacterListPanel : UIPanel
    {
        public UICharacterList CharacterList;
        public StageClassInfo currentEnemyStageinfo;
        public int currentWave;
        public UICustomSelectable LeftStageButton;
        public UICustomSelectable RightStageButton;
        public List<UICustomSelectable> StageNumList = new List<UICustomSelectable>();
        public List<UnitBattleDataModel> renderedUnits;
        public Color color;
        public UICharacterSlot selectedSlot;

        void Awake()
        {
            CharacterList = Child<UICharacterList>(transform, "CharacterList");
            CharacterList.highlightFrame = Child<Image>(CharacterList.transform, "HighlightFrame");
            for (int i = 0; i < 5; i++)
            {
                CharacterList.slotList.Add(UICharacterSlot.Create(CharacterList.transform, i));
            }
            LeftStageButton = Child<UICustomSelectable>(transform, "LeftStageButton");
            RightStageButton = Child<UICustomSelectable>(transform, "RightStageButton");
            StageNumList.Add(Child<UICustomSelectable>(transform, "StageNum1"));
        }

        public void SetCharacterRenderer(List<UnitBattleDataModel> units, bool isEnemy) => renderedUnits = new List<UnitBattleDataModel>(units);
        public void SetColor(Color c) => color = c;
        public void OnSelect(UICharacterSlot slot) => selectedSlot = slot;
    }

    public class UIBattleSettingPanel : UIPanel
    {
        public Image img_enemyTitleIcon;
        public Image img_enemyTitleIconBg;
        public Animator anim_CenterPanel;
        public TextMeshProUGUI txt_enemyNametext;

        void Awake()
        {
            img_enemyTitleIcon = Child<Image>(transform, "EnemyTitleIcon");
            img_enemyTitleIconBg = Child<Image>(transform, "EnemyTitleIconBg");
            anim_CenterPanel = Child<Animator>(transform, "CenterPanel");
            txt_enemyNametext = Child<TextMeshProUGUI>(transform, "EnemyName");
        }

        // Toggles the slot's librarian in or out of the battle.
        public void SelectedToggles(UICharacterSlot slot)
        {
            if (slot.isToggled)
            {
                slot.SetNoToggleState();
            }
            else
            {
                slot.SetYesToggleState();
            }
        }
    }

    public class UISephirahSelectionButton : MonoBehaviour
    {
        public SephirahType Sephirah;
        public bool highlighted;

        public void InitAndActivate(SephirahType sephirah)
        {
            Sephirah = sephirah;
            gameObject.SetActive(true);
        }

        public void Deactivate() => gameObject.SetActive(false);
        public void SetHighlight() => highlighted = true;
        public void HideHighlight() => highlighted = false;
    }

    public class UILibrarianCharacterListPanel : UIPanel
    {
        public List<UISephirahSelectionButton> SephirahSelectionButtons = new List<UISephirahSelectionButton>();

        // One button for each floor of the library, in a row of their own.
        void Awake()
        {
            Transform row = Child(transform, "SephirahButtons").transform;
            for (SephirahType s = SephirahType.Malkuth; s <= SephirahType.Keter; s++)
            {
                UISephirahSelectionButton button = Child<UISephirahSelectionButton>(row, s.ToString());
                button.Sephirah = s;
                button.gameObject.AddComponent<EventTrigger>();
                SephirahSelectionButtons.Add(button);
            }
        }
    }

    public class UIIconManager
    {
        public class IconSet
        {
            public Color color;
            public Color colorGlow;
            public Sprite icon;
            public Sprite iconGlow;
            public string type;
        }
    }

    public class UISpriteDataManager
    {
        public static UISpriteDataManager instance = new UISpriteDataManager();
        public UIIconManager.IconSet[] _floorIconSet = new UIIconManager.IconSet[12];
        public List<UIIconManager.IconSet> StoryIcons = new List<UIIconManager.IconSet>();

        UISpriteDataManager()
        {
            for (int i = 0; i < _floorIconSet.Length; i++)
            {
                _floorIconSet[i] = new UIIconManager.IconSet { icon = new Sprite("FloorIcon_" + (SephirahType)i) };
            }
        }
    }

    public class UISoundManager
    {
        public static UISoundManager instance = new UISoundManager();
        public List<UISoundType> played = new List<UISoundType>();
        /// <summary>
        /// Only records the requested type in played; the game's sound manager plays the effect
        /// sound, and nothing is played here.
        /// </summary>
        public void PlayEffectSound(UISoundType type) => played.Add(type);
    }

    public class UIColorManager
    {
        public static UIColorManager Manager { get; } = new UIColorManager();
        public Color GetSephirahColor(SephirahType sephirah) => new Color((int)sephirah / 11f, 0.5f, 0.5f);
        public Color GetSephirahGlowColor(SephirahType sephirah) => new Color(1f, (int)sephirah / 11f, 0.5f);
        public Color GetUIColor(UIColor color) => Color.white;
    }

    public static class UIControlManager
    {
        public static InputType GetInpuTypeOf(BaseEventData eventData) => eventData.inputType;
    }
}
