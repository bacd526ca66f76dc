// Stand-in for Library of Ruina's game assembly: the stage, its floors and waves, battle units with their
// passives and bufs, the battle UI and the map. Not the game: plain bodies that let the mod's code run; each
// method the mod patches keeps [NoInlining] and a body whose effect can be seen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Battle;
using LOR_BattleUnit_UI;
using LOR_DiceSystem;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Carries a battle from StartBattle to EndRound. StartBattle builds the floor's map and the
/// invitation map, makes a unit for each librarian of the current floor and for each enemy of the
/// wave, and looks up the wave's manager by name. StartRound rolls speed dice and gives automatic
/// pages to player units that cannot be controlled. EndRound runs the round-end hooks and may open
/// the emotion card choice. While a battle runs, BattleSceneRoot.Update calls OnUpdate and
/// OnFixedUpdate once per frame. Units live in BattleObjectManager.instance's list, which is
/// cleared when a battle starts and when it ends.
/// </summary>
public enum BattleUnitTurnState { WAIT_CARD, BREAK }
public enum Direction { LEFT, RIGHT }
public enum MapSize { Small, Normal, Large, Giant }

public class DiceStatBonus
{
    public int power;
}

public class BattleDiceBehavior
{
    public BehaviourDetail Detail;
    public int power;
    public void ApplyDiceStatBonus(DiceStatBonus bonus) => power += bonus.power;
}

public class BattleDiceCardModel
{
    readonly DiceCardXmlInfo _xmlData;
    public BattleDiceCardModel(DiceCardXmlInfo xmlData) => _xmlData = xmlData;
    public LorId GetID() => _xmlData.id;
    public DiceCardSpec GetSpec() => _xmlData.Spec;
    public int GetCost() => _xmlData.Spec.Cost;
}

public class BattleUnitBuf
{
    public BattleUnitModel _owner;
    public virtual bool IsControllable => true;
}

public class BattleUnitBufListDetail
{
    readonly BattleUnitModel owner;
    public List<BattleUnitBuf> _bufList = new List<BattleUnitBuf>();
    public BattleUnitBufListDetail(BattleUnitModel owner) => this.owner = owner;

    public void AddBuf(BattleUnitBuf buf)
    {
        buf._owner = owner;
        _bufList.Add(buf);
    }

    public bool HasBuf<T>() => _bufList.Exists(b => b is T);
    public bool IsControlable() => _bufList.TrueForAll(b => b.IsControllable);
    public bool IsActionable() => owner.turnState != BattleUnitTurnState.BREAK;
}

public class PassiveAbilityBase
{
    public BattleUnitModel owner;
    public string name;
    public string desc;
    public Rarity rare;
    public int InnerTypeId;
    public bool isNegative;
    public bool isHide;

    public void Init(BattleUnitModel owner) => this.owner = owner;
    public void Hide() => isHide = true;
    public bool IsAttackDice(BehaviourDetail detail) => detail == BehaviourDetail.Slash || detail == BehaviourDetail.Penetrate || detail == BehaviourDetail.Hit;
    public virtual void OnCreated() { }
    public virtual void OnRoundStart() { }
    public virtual void OnRoundEndTheLast() { }
    public virtual void OnStartBattle() { }
    public virtual void OnFixedUpdateInWaitPhase(float delta) { }
    public virtual void BeforeRollDice(BattleDiceBehavior behavior) { }
    public virtual int GetDamageReduction(BattleDiceBehavior behavior) => 0;
    public virtual int GetBreakDamageReduction(BattleDiceBehavior behavior) => 0;
}

// The game's own passives that the mod swaps or adds.
public class PassiveAbility_250036 : PassiveAbilityBase { }
public class PassiveAbility_260001 : PassiveAbilityBase { }
public class PassiveAbility_1300001 : PassiveAbilityBase { }
public class PassiveAbility_250336 : PassiveAbilityBase { }
public class PassiveAbility_250236 : PassiveAbilityBase { }

public class PassiveAbility_250127 : PassiveAbilityBase
{
    public int stance = -1;
    [MethodImpl(MethodImplOptions.NoInlining)] public void ChangeStance_slash() => stance = 0;
    [MethodImpl(MethodImplOptions.NoInlining)] public void ChangeStance_penetrate() => stance = 1;
    [MethodImpl(MethodImplOptions.NoInlining)] public void ChangeStance_hit() => stance = 2;
    [MethodImpl(MethodImplOptions.NoInlining)] public void ChangeStance_defense() => stance = 3;
}

public class BattleUnitPassiveDetail
{
    readonly BattleUnitModel owner;
    public List<PassiveAbilityBase> PassiveList = new List<PassiveAbilityBase>();
    public BattleUnitPassiveDetail(BattleUnitModel owner) => this.owner = owner;

    public void AddPassive(PassiveAbilityBase passive)
    {
        PassiveList.Add(passive);
        passive.Init(owner);
        passive.OnCreated();
    }

    public void DestroyPassive(PassiveAbilityBase passive) => PassiveList.Remove(passive);
    public bool HasPassive<T>() => PassiveList.Exists(p => p is T);
    public bool IsActionable() => true;
    public void ForEach(Action<PassiveAbilityBase> call) => PassiveList.ToList().ForEach(call);
    public int GetDamageReduction(BattleDiceBehavior behavior) => PassiveList.Sum(p => p.GetDamageReduction(behavior));
    public int GetBreakDamageReduction(BattleDiceBehavior behavior) => PassiveList.Sum(p => p.GetBreakDamageReduction(behavior));
}

public class SpeedDice
{
    public bool breaked;
}

public class BattlePlayingCardDataInUnitModel
{
    public BattleDiceCardModel card;
}

public class BattlePlayingCardSlotDetail
{
    public List<BattlePlayingCardDataInUnitModel> cardAry = new List<BattlePlayingCardDataInUnitModel>();
    public int ReservedPlayPoint;
}

public class BattleAllyCardDetail
{
    public List<DiceCardXmlInfo> deck = new List<DiceCardXmlInfo>();
    public List<BattleDiceCardModel> hand = new List<BattleDiceCardModel>();
    public List<BattleDiceCardModel> GetHand() => hand;
}

public class BattlePersonalEgoCardDetail
{
    readonly List<BattleDiceCardModel> hand = new List<BattleDiceCardModel>();
    public void AddCard(LorId id) => hand.Add(new BattleDiceCardModel(ItemXmlDataList.instance.GetCardItem(id) ?? new DiceCardXmlInfo { id = id }));
    public List<BattleDiceCardModel> GetHand() => hand;
}

public class BattleUnitEmotionDetail
{
    public int EmotionLevel;
}

public class BattleUnitView
{
    public BattleUnitModel model;
    public SpeedDiceSetter speedDiceSetterUI = new SpeedDiceSetter();
    public string altSkin;
    public void SetAltSkin(string skinName) => altSkin = skinName;
}

public class BattleUnitModel
{
    /// <summary>
    /// Every unit gets exactly two speed dice and two UI dice here, whereas in the game the number
    /// of speed dice differs from unit to unit.
    /// </summary>
    public const int SpeedDiceCount = 2;
    public Faction faction;
    public BattleUnitTurnState turnState;
    public int cardOrder;
    public int PlayPoint = 3;
    public UnitBattleDataModel UnitData;
    public BattleUnitView view = new BattleUnitView();
    public BattleUnitBufListDetail bufListDetail;
    public BattleUnitPassiveDetail passiveDetail;
    public BattlePlayingCardSlotDetail cardSlotDetail = new BattlePlayingCardSlotDetail();
    public BattleAllyCardDetail allyCardDetail = new BattleAllyCardDetail();
    public BattleUnitEmotionDetail emotionDetail = new BattleUnitEmotionDetail();
    public BattlePersonalEgoCardDetail personalEgoDetail = new BattlePersonalEgoCardDetail();
    public List<SpeedDice> speedDiceResult = new List<SpeedDice>();

    public BattleUnitModel(UnitBattleDataModel unitData, Faction faction)
    {
        UnitData = unitData;
        this.faction = faction;
        view.model = this;
        bufListDetail = new BattleUnitBufListDetail(this);
        passiveDetail = new BattleUnitPassiveDetail(this);
        view.speedDiceSetterUI._speedDices = Enumerable.Range(0, SpeedDiceCount).Select(_ => new GameObject("SpeedDice").AddComponent<SpeedDiceUI>()).ToList();
        BookModel book = unitData.unitData.bookItem;
        ChangeBaseDeck(book._deck?._deck ?? new List<DiceCardXmlInfo>(), book._deck?._deck.Count ?? 0);
        foreach (PassiveModel passive in book._activatedAllPassives)
        {
            Type type = StageController.FindType("PassiveAbility_" + passive.id.id);
            if (type != null)
            {
                passiveDetail.AddPassive((PassiveAbilityBase)Activator.CreateInstance(type));
            }
        }
    }

    // Rolls the speed dice of a new round: empty slots, no light reserved, dice set up by SpeedDiceUI.Init.
    public void RollSpeedDice()
    {
        // No speed value is rolled here, since a SpeedDice holds only its breaked flag, whereas
        // the game rolls a speed for each die.
        speedDiceResult = Enumerable.Range(0, SpeedDiceCount).Select(_ => new SpeedDice()).ToList();
        cardSlotDetail.cardAry = new List<BattlePlayingCardDataInUnitModel>(new BattlePlayingCardDataInUnitModel[SpeedDiceCount]);
        cardSlotDetail.ReservedPlayPoint = 0;
        foreach (SpeedDiceUI die in view.speedDiceSetterUI._speedDices)
        {
            die.CardInDice = null;
            die.Init(view);
        }
    }

    // Puts a page on a die: the slot holds it, the die shows it, its light is reserved.
    public void PlaceCard(int slot, BattleDiceCardModel card)
    {
        cardSlotDetail.cardAry[slot] = new BattlePlayingCardDataInUnitModel { card = card };
        view.speedDiceSetterUI._speedDices[slot].CardInDice = card;
        cardSlotDetail.ReservedPlayPoint += card.GetCost();
        allyCardDetail.hand.Remove(card);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckCardAvailable(BattleDiceCardModel card) => card.GetCost() <= PlayPoint;

    public void ChangeBaseDeck(List<DiceCardXmlInfo> deck, int handCount)
    {
        allyCardDetail.deck = new List<DiceCardXmlInfo>(deck);
        allyCardDetail.hand = deck.Take(handCount).Select(c => new BattleDiceCardModel(c)).ToList();
    }

    public static bool IsTargetableUnit(BattleDiceCardModel card, BattleUnitModel owner, BattleUnitModel target, int targetSlot) => target != null && owner.faction != target.faction;
}

public class BattleObjectManager
{
    public static BattleObjectManager instance = new BattleObjectManager();
    public List<BattleUnitModel> _unitList = new List<BattleUnitModel>();
    public List<BattleUnitModel> GetList() => new List<BattleUnitModel>(_unitList);
    public List<BattleUnitModel> GetAliveList(Faction faction) => _unitList.FindAll(u => u.faction == faction);
}

public class BattleTeamModel
{
    public Faction faction;
    public List<UnitBattleDataModel> unitList = new List<UnitBattleDataModel>();

    public void Init(List<UnitBattleDataModel> unitList, Faction faction, StageClassInfo stageInfo)
    {
        this.unitList = new List<UnitBattleDataModel>(unitList);
        this.faction = faction;
    }
}

public class StageLibraryFloorModel
{
    public LibraryFloorModel _floorModel;
    public List<UnitBattleDataModel> _unitList = new List<UnitBattleDataModel>();
    public BattleTeamModel team = new BattleTeamModel();
    public int emotionSkillPoint;
    public SephirahType Sephirah => _floorModel.Sephirah;
    public bool HasSkillPoint() => emotionSkillPoint > 0;
}

public class StageWaveModel
{
    public List<UnitBattleDataModel> _unitList = new List<UnitBattleDataModel>();
    public BattleTeamModel team = new BattleTeamModel { faction = Faction.Enemy };
    public string managerScript;
    public int pickedRandomEmotionCards;
    public List<UnitBattleDataModel> UnitList => _unitList;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PickRandomEmotionCard() => pickedRandomEmotionCards++;
}

public class StageModel
{
    public StageClassInfo ClassInfo;
    public List<StageWaveModel> _waveList;
    readonly List<StageLibraryFloorModel> _floorList = new List<StageLibraryFloorModel>();

    // The stage from its data: its waves, and the library's opened floors with their librarians.
    public StageModel(StageClassInfo classInfo)
    {
        ClassInfo = classInfo;
        _waveList = classInfo.waveList.Select(w => new StageWaveModel { managerScript = w.managerScript }).ToList();
        foreach (LibraryFloorModel floor in LibraryModel.Instance._floorList.Where(f => f.isOpened))
        {
            var stageFloor = new StageLibraryFloorModel { _floorModel = floor, team = new BattleTeamModel { faction = Faction.Player } };
            foreach (UnitDataModel unit in floor._unitDataList)
            {
                var data = new UnitBattleDataModel(this, unit);
                data.Init();
                stageFloor._unitList.Add(data);
            }
            _floorList.Add(stageFloor);
        }
    }

    public List<StageLibraryFloorModel> GetAvailableFloorList() => _floorList;
}

public class EnemyTeamStageManager
{
    public virtual void OnWaveStart() { }
    public virtual void OnRoundStart_After() { }
    public virtual void OnAllEnemyEquipCard() { }
    public virtual void OnRoundEndTheLast() { }
}

public class StageController
{
    public enum StageState { None, Battle }
    public enum StagePhase { WaitStartBattle, PlayerDrawPhase, EnemySetPhase, RoundEndPhase }

    StageModel _stageModel;
    public StageState State;
    public StagePhase phase;
    public SephirahType _currentFloor;
    public Direction _allyFormationDirection = Direction.RIGHT;
    public EnemyTeamStageManager enemyStageManager;
    public int updateCount;

    public StagePhase Phase => phase;
    public SephirahType CurrentFloor => _currentFloor;
    public Direction AllyFormationDirection => _allyFormationDirection;
    public StageModel GetStageModel() => _stageModel;
    public StageWaveModel GetCurrentWaveModel() => _stageModel?._waveList[0];
    public void SetCurrentSephirah(SephirahType sephirah) => _currentFloor = sephirah;

    public void InitStageByInvitation(StageClassInfo stage, List<LorId> books)
    {
        _stageModel = new StageModel(stage);
        _allyFormationDirection = Direction.RIGHT;
        State = StageState.None;
        phase = StagePhase.WaitStartBattle;
    }

    internal static Type FindType(string name) => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
    {
        try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
    }).FirstOrDefault(t => t.Name == name);

    void ForEachPassive(Action<PassiveAbilityBase> call) => BattleObjectManager.instance.GetList().ForEach(u => u.passiveDetail.ForEach(call));

    // Leaves preparation and starts the battle: map, units, the wave's manager and its wave start, the first round.
    public void StartBattle()
    {
        UIController.Instance.CurrentUIPhase = UIPhase.Main;
        State = StageState.Battle;
        BattleObjectManager.instance._unitList.Clear();
        BattleSceneRoot root = SingletonBehavior<BattleSceneRoot>.Instance;
        root.mapList.Clear();
        root.LoadFloor(_currentFloor);
        root.mapList.Add(Util.LoadPrefab("InvitationMaps/InvitationMap_" + _stageModel.ClassInfo.mapInfo, root.transform).GetComponent<MapManager>());
        List<UnitBattleDataModel> librarians = GetCurrentStageFloorModel()._unitList;
        for (int i = 0; i < librarians.Count; i++)
        {
            CreateLibrarianUnit(_currentFloor, librarians[i], i);
        }
        for (int i = 0; i < GetCurrentWaveModel()._unitList.Count; i++)
        {
            CreateEnemyUnit(GetCurrentWaveModel()._unitList[i], i);
        }
        Type manager = FindType("EnemyTeamStageManager_" + GetCurrentWaveModel().managerScript);
        enemyStageManager = manager == null ? new EnemyTeamStageManager() : (EnemyTeamStageManager)Activator.CreateInstance(manager);
        enemyStageManager.OnWaveStart();
        StartRound();
    }

    // Round start: passives, the manager, speed dice; then the enemy set phase: auto pages, all enemies equipped.
    public void StartRound()
    {
        phase = StagePhase.PlayerDrawPhase;
        ForEachPassive(p => p.OnRoundStart());
        enemyStageManager.OnRoundStart_After();
        BattleObjectManager.instance.GetList().ForEach(u => u.RollSpeedDice());
        phase = StagePhase.EnemySetPhase;
        SetAutoCardForNonControlablePlayer();
        enemyStageManager.OnAllEnemyEquipCard();
    }

    // A step of the wait phase, in which the sides place their pages.
    public void OnFixedUpdate(float delta)
    {
        if (State == StageState.Battle && phase == StagePhase.EnemySetPhase)
        {
            ForEachPassive(p => p.OnFixedUpdateInWaitPhase(delta));
        }
    }

    // Combat start, then round end: passives, the manager, the wave's and the floors' emotion cards.
    public void EndRound()
    {
        ForEachPassive(p => p.OnStartBattle());
        phase = StagePhase.RoundEndPhase;
        ForEachPassive(p => p.OnRoundEndTheLast());
        enemyStageManager.OnRoundEndTheLast();
        GetCurrentWaveModel().PickRandomEmotionCard();
        RoundEndPhase_ChoiceEmotionCard();
    }

    public void EndBattle()
    {
        State = StageState.None;
        BattleObjectManager.instance._unitList.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public StageLibraryFloorModel GetCurrentStageFloorModel() => _stageModel.GetAvailableFloorList().Find(f => f.Sephirah == _currentFloor);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnUpdate() => updateCount++;

    // Opens the emotion card choice while the current floor has points to spend; true when there is nothing to choose.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RoundEndPhase_ChoiceEmotionCard()
    {
        if (GetCurrentStageFloorModel().HasSkillPoint())
        {
            BattleManagerUI.Instance.ui_levelup.IsEnabled = true;
            return false;
        }
        return true;
    }

    BattleUnitModel CreateUnit(UnitBattleDataModel unitBattleData, Faction faction)
    {
        var unit = new BattleUnitModel(unitBattleData, faction);
        BattleObjectManager.instance._unitList.Add(unit);
        return unit;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BattleUnitModel CreateLibrarianUnit(SephirahType sephirah, UnitBattleDataModel unitBattleData, int index) => CreateUnit(unitBattleData, Faction.Player);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BattleUnitModel CreateEnemyUnit(UnitBattleDataModel unitBattleData, int index) => CreateUnit(unitBattleData, Faction.Enemy);

    // Player units that cannot be controlled get automatic pages.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetAutoCardForNonControlablePlayer()
    {
        foreach (BattleUnitModel unit in BattleObjectManager.instance.GetAliveList(Faction.Player).FindAll(u => !u.bufListDetail.IsControlable()))
        {
            for (int i = 0; i < unit.speedDiceResult.Count; i++)
            {
                if (unit.cardSlotDetail.cardAry[i] == null)
                {
                    ApplyPlayerCardAuto(unit, i);
                }
            }
        }
    }

    public void ApplyPlayerCardAuto(BattleUnitModel unit, int diceSlot)
    {
        BattleDiceCardModel card = unit.allyCardDetail.GetHand().Find(c => unit.CheckCardAvailable(c));
        if (card != null)
        {
            unit.PlaceCard(diceSlot, card);
        }
    }
}

public class MapManager : MonoBehaviour
{
    public GameObject[] wallCratersPrefabs;
    public GameObject[] _roots;
    public GameObject borderFrame;
    public GameObject backgroundRoot;
    public GameObject[] scratchPrefabs;
    public List<GameObject> _scratchList = new List<GameObject>();
    public AudioClip[] mapBgm;
    public MapSize mapSize;
    public SephirahType sephirahType;
    public Color sephirahColor;
    /// <summary>
    /// Always gives null in this stub, whereas the game's map makes a scratch object for the level
    /// under the parent.
    /// </summary>
    public virtual GameObject GetScratch(int lv, Transform parent) => null;
}

public static class Util
{
    // Instantiates the prefab at the path: a map object of that name under the parent.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GameObject LoadPrefab(string path, Transform parent)
    {
        GameObject prefab = new GameObject(path);
        prefab.AddComponent<MapManager>();
        prefab.transform.SetParent(parent);
        return prefab;
    }
}

public class BattleSceneRoot : SingletonBehavior<BattleSceneRoot>
{
    public List<MapManager> mapList = new List<MapManager>();

    // Loads the floor's own map.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadFloor(SephirahType sephirah)
    {
        MapManager map = new GameObject("Map_" + sephirah).AddComponent<MapManager>();
        map.sephirahType = sephirah;
        map.transform.SetParent(transform);
        mapList.Add(map);
    }

    void Update()
    {
        if (Singleton<StageController>.Instance.State == StageController.StageState.Battle)
        {
            Singleton<StageController>.Instance.OnUpdate();
            Singleton<StageController>.Instance.OnFixedUpdate(0.02f);
        }
    }
}

public class TitleScene
{
    public GameObject ruin_Root;
}

public class GameSceneManager : SingletonBehavior<GameSceneManager>
{
    public TitleScene titleScene = new TitleScene();

    // The title scene's ruin, whose third child is the smoke: a root holding the particle system and its sparks.
    void Awake()
    {
        titleScene.ruin_Root = new GameObject("Ruin");
        for (int i = 0; i < 3; i++)
        {
            new GameObject("Ruin" + i).transform.SetParent(titleScene.ruin_Root.transform);
        }
        GameObject smokeRoot = new GameObject("SmokeRoot");
        smokeRoot.transform.SetParent(titleScene.ruin_Root.transform.GetChild(2));
        for (int i = 0; i < 3; i++)
        {
            GameObject part = new GameObject("Smoke" + i);
            part.transform.SetParent(smokeRoot.transform);
        }
        smokeRoot.transform.GetChild(0).gameObject.AddComponent<ParticleSystem>();
    }
}

public class BattleSoundManager : SingletonBehavior<BattleSoundManager>
{
    public AudioClip[] enemyTheme;
    public void SetEnemyTheme(AudioClip[] theme) => enemyTheme = theme;
}

public class LocalizedFontSetter : SingletonBehavior<LocalizedFontSetter>
{
    /// <summary>
    /// Does nothing in this stub, whereas the game sets the text's font for the current language.
    /// </summary>
    public void SetLocalizedFont(TextMeshProUGUI text, FontType fontType) { }
}

public class BattleUnitInformationUI
{
    public bool _isShowPanel;
    public bool hasSelectedCard;
    public void ReleaseSelectedCard() => hasSelectedCard = false;
    public void CloseUnitInformation(bool force) => _isShowPanel = false;
}

public class BattleUnitInfoSummaryUI
{
    public List<BattleUnitModel> units;
    public void Initialize(List<BattleUnitModel> list) => units = list;
}

public class BattleDiceCardUI
{
    public BattleDiceCardModel CardModel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckTargetable(BattleUnitModel target) => target != null;
}

public class BattleUnitCardsInHandUI : MonoBehaviour
{
    public BattleDiceCardUI _selectedCard;
    public BattleUnitModel _selectedUnit;
    public Action<SpeedDiceUI> OnPointerOverInSpeedDice;
    public int tabPresses;
    public BattleUnitModel SelectedModel => _selectedUnit;

    public void SetToDefault()
    {
        _selectedCard = null;
        _selectedUnit = null;
    }

    // Puts the selected page on the selected unit's current die.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplySelectedCard() => _selectedUnit.PlaceCard(_selectedUnit.cardOrder, _selectedCard.CardModel);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            tabPresses++;
        }
    }
}

public class BattleUIInputController : MonoBehaviour
{
    public int leftStickPresses;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (Input.GetButtonDown("Button_LeftStick"))
        {
            leftStickPresses++;
        }
    }
}

public class BattleEmotionInfo_CenterBtn
{
    public bool _bInteractable;
    public bool _bEntered;
    public int pressed;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPointerUp(BaseEventData eventData)
    {
        if (_bInteractable && _bEntered)
        {
            pressed++;
        }
    }
}

public class BattleButton
{
    public bool active = true;
    public void SetActivate(bool on) => active = on;
}

public class BattleEmotionInfoBar
{
    public BattleButton autoCardButton = new BattleButton();
    public BattleButton unequipcardallButton = new BattleButton();
}

public class LevelUpUI
{
    public bool IsEnabled;
}

public class TargetArrowUI
{
    public int updates;
    public void UpdateTargetList() => updates++;
}

public class BattleManagerUI : SingletonBehavior<BattleManagerUI>
{
    public BattleUnitInformationUI ui_unitInformation = new BattleUnitInformationUI();
    public BattleUnitInformationUI ui_unitInformationPlayer = new BattleUnitInformationUI();
    public BattleUnitInfoSummaryUI ui_unitListInfoSummary = new BattleUnitInfoSummaryUI();
    public BattleUnitCardsInHandUI ui_unitCardsInHand;
    public TargetArrowUI ui_TargetArrow = new TargetArrowUI();
    public LevelUpUI ui_levelup = new LevelUpUI();
    public BattleEmotionInfoBar ui_emotionInfoBar = new BattleEmotionInfoBar();
    public SpeedDiceUI selectedAllyDice;
    public SpeedDiceUI selectedEnemyDice;

    // Its third child is the canvas that the mod's battle widgets go in; the hand and the input controller
    // are behaviours on its own object, updated each frame.
    void Awake()
    {
        ui_unitCardsInHand = gameObject.AddComponent<BattleUnitCardsInHandUI>();
        gameObject.AddComponent<BattleUIInputController>();
        foreach (string name in new[] { "Units", "Arrows", "Canvas" })
        {
            new GameObject(name).transform.SetParent(transform);
        }
    }
}

namespace Battle
{
    public class SpeedDiceSetter
    {
        public List<SpeedDiceUI> _speedDices = new List<SpeedDiceUI>();
        public bool deselected;
        public void DeselectAll() => deselected = true;
    }
}

namespace LOR_BattleUnit_UI
{
    public class SpeedDiceUIRefs
    {
        public Sprite ref_normalFrame = new Sprite("normalFrame");
        public Sprite ref_normalFrame_enemy = new Sprite("normalFrame_enemy");
        public Sprite ref_lightFrame_enemy = new Sprite("lightFrame_enemy");
        public Sprite ref_linearDodgeFrame_enemy = new Sprite("linearDodgeFrame_enemy");
    }

    public class SpeedDiceUI : MonoBehaviour
    {
        public BattleUnitView view;
        public BattleUnitInformationUI enemyinfo;
        public BattleUnitInformationUI playerinfo;
        public BattleDiceCardModel CardInDice;
        public SpeedDiceUIRefs Refs = new SpeedDiceUIRefs();
        public Image img_normalFrame, img_lightFrame, img_highlightFrame, _rouletteImg, img_tensNum, img_unitsNum;
        public Image img_breakedFrame, img_breakedLinearDodge, img_lockedFrame, img_lockedIcon;
        public TextMeshProUGUI _txtSpeedRange, _txtSpeedMax;

        void Awake()
        {
            foreach (System.Reflection.FieldInfo field in GetType().GetFields().Where(f => typeof(Graphic).IsAssignableFrom(f.FieldType)))
            {
                GameObject child = new GameObject(field.Name);
                child.transform.SetParent(transform);
                field.SetValue(this, field.FieldType == typeof(Image) ? child.AddComponent<Image>() : (Graphic)child.AddComponent<TextMeshProUGUI>());
            }
        }

        // Sets the die up for its unit, in the library's own colours.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init(BattleUnitView view)
        {
            this.view = view;
            img_normalFrame.sprite = Refs.ref_normalFrame;
            img_normalFrame.color = Color.white;
            playerinfo = BattleManagerUI.Instance.ui_unitInformationPlayer;
            enemyinfo = BattleManagerUI.Instance.ui_unitInformation;
        }
    }
}
