// Stand-in for Library of Ruina's game assembly: ids, singletons, game data lists, the library, books and
// librarians, and the game's mod loader. Not the game: plain bodies that let the mod's code run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LOR_DiceSystem;
using LOR_XML;
using UnityEngine;
using Workshop;

/// <summary>
/// Holds the data a battle starts from. ModContentManager.LoadMod reads a mod folder's artwork and
/// StageInfo files into the Singleton lists, then loads its assemblies and calls OnInitializeMod on
/// every ModInitializer subclass in the assemblies it loaded. LibraryModel.Instance holds the
/// floors and librarians that StageModel reads. LorId keys the lookups and matches on both package
/// and number.
/// </summary>
public enum Faction { Enemy, Player }
public enum SephirahType { None, Malkuth, Yesod, Hod, Netzach, Tiphereth, Gebura, Chesed, Binah, Hokma, Keter, ETC }
public enum Gender { F, M, N }
public enum Rarity { Common, Uncommon, Rare, Unique }
public enum InputType { Mouse, KeyBoard, Joystick }
public enum FontType { DEFAULT }

public class LorId
{
    public string packageId;
    public int id;

    public LorId(string packageId, int id)
    {
        this.packageId = packageId ?? "";
        this.id = id;
    }

    public LorId(int id) : this("", id) { }

    public static LorId None => new LorId(-1);
    public static implicit operator LorId(int id) => new LorId(id);
    public static bool operator ==(LorId a, LorId b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.packageId == b.packageId && a.id == b.id);
    public static bool operator !=(LorId a, LorId b) => !(a == b);
    public override bool Equals(object obj) => obj is LorId other && this == other;
    public override int GetHashCode() => HashCode.Combine(packageId, id);
    public override string ToString() => packageId == "" ? id.ToString() : packageId + ":" + id;
}

public class Singleton<T> where T : class, new()
{
    public static T _instance;
    public static T Instance => _instance ??= new T();
}

public class SingletonBehavior<T> : MonoBehaviour where T : MonoBehaviour, new()
{
    static T _instance;
    public static T Instance => _instance ? _instance : (_instance = new GameObject(typeof(T).Name).AddComponent<T>());
}

public class ModInitializer
{
    public virtual void OnInitializeMod() { }
}

public static class RandomUtil
{
    static readonly System.Random random = new System.Random();
    public static int Range(int min, int max) => random.Next(min, max + 1);
    public static T SelectOne<T>(List<T> list) => list[random.Next(list.Count)];
}

public class PassiveXmlInfo
{
    public LorId id;
    public Rarity rare;
    public int InnerTypeId;
    public bool isNegative;
}

public class PassiveXmlList
{
    public List<PassiveXmlInfo> list = new List<PassiveXmlInfo>();
    public PassiveXmlInfo GetData(LorId id) => list.Find(x => x.id == id);
}

public class PassiveDescXmlList
{
    public Dictionary<int, (string name, string desc)> descs = new Dictionary<int, (string name, string desc)>();
    public string GetName(int id) => descs.TryGetValue(id, out var d) ? d.name : "";
    public string GetDesc(int id) => descs.TryGetValue(id, out var d) ? d.desc : "";
}

public class BookXmlInfo
{
    public LorId id;
    public BookEquipEffect EquipEffect = new BookEquipEffect();
    public List<string> CharacterSkin = new List<string>();
}

public class BookXmlList
{
    public List<BookXmlInfo> list = new List<BookXmlInfo>();
    public BookXmlInfo GetData(LorId id, bool errNull = false) => list.Find(x => x.id == id);
}

public class ItemXmlDataList
{
    public static ItemXmlDataList instance = new ItemXmlDataList();
    public List<DiceCardXmlInfo> cardList = new List<DiceCardXmlInfo>();
    public DiceCardXmlInfo GetCardItem(LorId id, bool errNull = false) => cardList.Find(x => x.id == id);
}

public class StageWaveInfo
{
    public string managerScript;
}

public class StageClassInfo
{
    public LorId id;
    public List<StageWaveInfo> waveList = new List<StageWaveInfo>();
    public string mapInfo;
}

public class StageClassInfoList
{
    public List<StageClassInfo> list = new List<StageClassInfo>();
    public StageClassInfo GetData(LorId id) => list.Find(x => x.id == id);

    // Reads a StageInfo file: <Stage id=".."> with <Wave><ManagerScript/></Wave> and <MapInfo/>.
    public void LoadStageInfo(string packageId, string path)
    {
        foreach (XElement stage in XDocument.Load(path).Root.Elements("Stage"))
        {
            list.Add(new StageClassInfo
            {
                id = new LorId(packageId, (int)stage.Attribute("id")),
                waveList = stage.Elements("Wave").Select(w => new StageWaveInfo { managerScript = (string)w.Element("ManagerScript") }).ToList(),
                mapInfo = (string)stage.Element("MapInfo")
            });
        }
    }
}

public class CustomizingCardArtworkLoader
{
    readonly Dictionary<(string, string), Sprite> sprites = new Dictionary<(string, string), Sprite>();
    public void AddSprite(string packageId, string name, Sprite sprite) => sprites[(packageId, name)] = sprite;
    public Sprite GetSpecificArtworkSprite(string packageId, string name) => sprites.TryGetValue((packageId, name), out Sprite s) ? s : null;
}

public class SpecialCardListModel
{
    public List<BattleDiceCardModel> cards;
    public void Init() => cards = new List<BattleDiceCardModel>();
}

public class PassiveModel
{
    public LorId id;
}

public class DeckModel
{
    public List<DiceCardXmlInfo> _deck = new List<DiceCardXmlInfo>();
}

public class BookModel
{
    public BookXmlInfo _classInfo;
    public List<DiceCardXmlInfo> _onlyCards = new List<DiceCardXmlInfo>();
    public List<PassiveModel> _activatedAllPassives = new List<PassiveModel>();
    public List<DeckModel> _deckList = new List<DeckModel>();
    public DeckModel _deck;
    public string _selectedOriginalSkin;
    public string _characterSkin;
    public UnitDataModel owner;

    public LorId BookId => _classInfo.id;
    /// <summary>
    /// These resets have empty bodies in this stub, whereas the game sets the book's resistances,
    /// speed, light and stats back from its data.
    /// </summary>
    public void SetOriginalResists() { }
    public void SetOriginalSpeed() { }
    public void SetOriginalSpeedNum() { }
    public void SetOriginalPlayPoint() { }
    public void SetOriginalStat() { }
    public void SetBasicBookOwner(UnitDataModel owner) => this.owner = owner;
}

public class GiftInventory { }

public class UnitDataModel
{
    public string _name;
    string _tempName;
    public LorId _enemyUnitId;
    public SephirahType _ownerSephirah;
    public Gender gender;
    public Gender appearanceType;
    public bool isUnknownBattleSetting;
    public UnitCustomizingData _customizeData = new UnitCustomizingData();
    public GiftInventory giftInventory = new GiftInventory();
    public BookModel bookItem;
    public BookModel _defaultBook;
    public BookModel CustomBookItem;
    public LorId battleDialogBookId;

    public UnitDataModel(LorId defaultBook, SephirahType sephirah, bool isEnemySetting = false) => _ownerSephirah = sephirah;

    public string name => _tempName ?? _name;
    public UnitCustomizingData customizeData => _customizeData;
    public void SetTempName(string name) => _tempName = name;
    public void EquipBook(BookModel book, bool isEnemySetting = false, bool force = false) => bookItem = book;
    public void EquipCustomCoreBook(BookModel book) => CustomBookItem = book;
    public void InitBattleDialogByDefaultBook(LorId bookId) => battleDialogBookId = bookId;
    public List<DiceCardXmlInfo> GetDeckForBattle(int index) => bookItem._deckList[index]._deck;
}

public class UnitBattleDataModel
{
    public UnitDataModel unitData;
    public StageModel stageModel;
    public bool isInit;

    public UnitBattleDataModel(StageModel stageModel, UnitDataModel unitData)
    {
        this.stageModel = stageModel;
        this.unitData = unitData;
    }

    public void Init() => isInit = true;
}

public class LibraryFloorModel
{
    public SephirahType Sephirah;
    public bool isOpened = true;
    public List<UnitDataModel> _unitDataList = new List<UnitDataModel>();
}

public class LibraryModel
{
    public static LibraryModel Instance { get; } = new LibraryModel();
    public List<LibraryFloorModel> _floorList = new List<LibraryFloorModel>();
    public PlayHistoryModel PlayHistory = new PlayHistoryModel();
    public ClearInfoModel ClearInfo = new ClearInfoModel();
    public LibraryFloorModel GetFloor(SephirahType sephirah) => _floorList.Find(x => x.Sephirah == sephirah);

    public class PlayHistoryModel
    {
        public int Start_EndContents;
    }

    public class ClearInfoModel
    {
        public Dictionary<int, int> clearCounts = new Dictionary<int, int>();
        public int GetClearCount(int chapter) => clearCounts.TryGetValue(chapter, out int n) ? n : 0;
    }
}

namespace Workshop
{
    public class UnitCustomizingData
    {
        public int height = 175;
    }
}

namespace LOR_XML
{
    public class BookEquipEffect
    {
        public List<int> OnlyCard = new List<int>();
    }
}

namespace LOR_DiceSystem
{
    public enum CardRange { Near, Far, Instance }
    public enum BehaviourDetail { Slash, Penetrate, Hit, Guard, Evasion }

    public class DiceCardSpec
    {
        public CardRange Ranged;
        public int Cost;
    }

    public class DiceCardXmlInfo
    {
        public LorId id;
        public DiceCardSpec Spec = new DiceCardSpec();
    }
}

namespace Mod
{
    // The game's mod loader: artwork, stage data, then assemblies and their initializers.
    public class ModContentManager
    {
        public static ModContentManager Instance { get; } = new ModContentManager();
        readonly List<string> _logs = new List<string>();
        public List<string> GetErrorLogs() => _logs;
        public void AddErrorLog(string msg) => _logs.Add(msg);

        public void LoadMod(string modFolder)
        {
            string packageId = new DirectoryInfo(modFolder).Name;
            foreach (string png in Directory.GetFiles(Path.Combine(modFolder, "ArtWork"), "*.png"))
            {
                Singleton<CustomizingCardArtworkLoader>.Instance.AddSprite(packageId, Path.GetFileName(png), new Sprite(Path.GetFileNameWithoutExtension(png)));
            }
            foreach (string xml in Directory.GetFiles(Path.Combine(modFolder, "Data", "StageInfo"), "*.xml"))
            {
                Singleton<StageClassInfoList>.Instance.LoadStageInfo(packageId, xml);
            }
            var loaded = new List<Assembly>();
            foreach (string dll in Directory.GetFiles(Path.Combine(modFolder, "Assemblies"), "*.dll"))
            {
                string name = AssemblyName.GetAssemblyName(dll).Name;
                if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name))
                {
                    AddErrorLog(dll + " : The same assembly name already exists.");
                    continue;
                }
                loaded.Add(Assembly.LoadFrom(dll));
            }
            foreach (Type type in loaded.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(ModInitializer))))
            {
                ((ModInitializer)Activator.CreateInstance(type)).OnInitializeMod();
            }
        }
    }
}
