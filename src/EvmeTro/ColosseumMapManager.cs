/*
 * Builds a custom battle map entirely in code and later spawns floor scratches on it. CreateMap
 * assembles a hierarchy under the battle scene root: background, ground and frame roots, four
 * border sprites and a main frame, and a smoke effect cloned from the title scene. It also makes
 * three hidden scratch templates and sets the BGM and map metadata, returning the result as a
 * MapManager. Sprites are fetched by file name from CustomizingCardArtworkLoader under
 * EvmeTro_Initializer.MyUniqueID. GetScratch depends on the GroundRoot and scratchPrefabs that
 * CreateMap stores, so it must only run on a manager built by CreateMap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTro
{
    public class ColosseumMapManager : MapManager
    {
        /// <summary>
        /// Cached smoke template shared by every instance. It is looked up only while still null,
        /// so a failed lookup is retried on the next CreateMap call.
        /// </summary>
        private static GameObject originalSmoke = null;

        private SpriteRenderer pvpBG;
        private SpriteRenderer pvpFloor;
        private SpriteRenderer[] ScratchList;
        private SpriteRenderer Frame;
        /// <summary>
        /// Parent of the floor sprite and of every scratch GetScratch creates. It is set only in
        /// CreateMap.
        /// </summary>
        private Transform GroundRoot;

        internal static MapManager CreateMap()
        {
            if (originalSmoke == null)
            {
                // Takes the child at index 2 of the title scene's ruin root as the smoke source.
                originalSmoke = GameSceneManager.Instance.titleScene.ruin_Root.transform.GetChild(2)?.gameObject;
            }
            GameObject obj = new GameObject("ColosseumMapManager");
            ColosseumMapManager mapManager = obj.AddComponent<ColosseumMapManager>();
            // Given an empty array rather than left null, since this map defines no wall craters.
            mapManager.wallCratersPrefabs = new GameObject[0];

            obj.transform.SetParent(SingletonBehavior<BattleSceneRoot>.Instance.transform);
            if (originalSmoke != null)
            {
               // The clone is trimmed to one particle system. It moves to the border layer, emits
               // 10 particles per second, and its other children are deleted.
               GameObject smokeObj = Object.Instantiate(originalSmoke, obj.transform);
               Transform smokeChild = smokeObj.transform.GetChild(0).GetChild(0);
               smokeChild.gameObject.layer = LayerMask.NameToLayer("WORLD_MAP_BORDER");
               var emission = smokeChild.GetComponent<ParticleSystem>().emission;
               emission.rateOverTime = new ParticleSystem.MinMaxCurve(10f);
               // Starts at 1 to keep child 0. Object.Destroy is deferred to the end of the frame,
               // so childCount does not shrink while this loop runs and each index stays valid.
               for (int i = 1; i < smokeObj.transform.GetChild(0).childCount; i++)
               {
                   Object.Destroy(smokeObj.transform.GetChild(0).GetChild(i).gameObject);
               }
            }
            GameObject BackgroundRoot = new GameObject("Colosseum_BackgroundRoot");
            GameObject GroundRoot = new GameObject("Colosseum_GroundRoot");
            GameObject FrameRoot = new GameObject("Colosseum_FrameRoot");
            FrameRoot.transform.SetParent(obj.transform);
            GroundRoot.transform.SetParent(obj.transform);
            BackgroundRoot.transform.SetParent(obj.transform);
            // The local variable shadows the field of the same name. The field is what GetScratch
            // later parents clones to.
            mapManager.GroundRoot = GroundRoot.transform;

            // SetParent keeps world position by default, so each local transform is assigned after
            // parenting to get exact offsets from the manager.
            BackgroundRoot.transform.localPosition = new Vector3(0f, -43.0281f, 175.9657f);
            BackgroundRoot.transform.localRotation = Quaternion.Euler(new Vector3(16.4293f, 0, 0));
            BackgroundRoot.transform.localScale = new Vector3(7.1892f, 7.1892f, 1.1059f);
            GroundRoot.transform.localScale = Vector3.one;
            GroundRoot.transform.localPosition = new Vector3(0f, 0f, 41f);
            GroundRoot.transform.localRotation = Quaternion.identity;

            GameObject newBorder = new GameObject("Colosseum_MainFrame");
            GameObject topBorder = new GameObject("Colosseum_BorderTop");
            GameObject bottomBorder = new GameObject("Colosseum_BorderBottom");
            GameObject leftBorder = new GameObject("Colosseum_BorderLeft");
            GameObject rightBorder = new GameObject("Colosseum_BorderRight");
            newBorder.transform.SetParent(FrameRoot.transform);
            topBorder.transform.SetParent(FrameRoot.transform);
            bottomBorder.transform.SetParent(FrameRoot.transform);
            leftBorder.transform.SetParent(FrameRoot.transform);
            rightBorder.transform.SetParent(FrameRoot.transform);

            newBorder.layer = LayerMask.NameToLayer("WORLD_MAP_BORDER");
            topBorder.layer = LayerMask.NameToLayer("WORLD_MAP_BORDER");
            bottomBorder.layer = LayerMask.NameToLayer("WORLD_MAP_BORDER");
            leftBorder.layer = LayerMask.NameToLayer("WORLD_MAP_BORDER");
            rightBorder.layer = LayerMask.NameToLayer("WORLD_MAP_BORDER");

            // The four borders form a box around the frame root. Top and bottom sit at y ±60 and
            // left and right at x ±105.24, mirrored about the origin, all using the same border
            // sprite.
            topBorder.transform.localPosition = new Vector3(-0.24f, 60f, 0f);
            topBorder.transform.localRotation = Quaternion.identity;
            topBorder.transform.localScale = new Vector3(220f, 70.02f ,1f);

            bottomBorder.transform.localPosition = new Vector3(-0.24f, -60f, 0f);
            bottomBorder.transform.localRotation = Quaternion.identity;
            bottomBorder.transform.localScale = new Vector3(220f, 70.02f ,1f);

            leftBorder.transform.localPosition = new Vector3(-105.24f, 0f, 0f);
            leftBorder.transform.localRotation = Quaternion.identity;
            leftBorder.transform.localScale = new Vector3(120.02f, 500f ,1f);

            rightBorder.transform.localPosition = new Vector3(105.24f, 0f, 0f);
            rightBorder.transform.localRotation = Quaternion.identity;
            rightBorder.transform.localScale = new Vector3(120.02f, 500f ,1f);

            topBorder.AddComponent<SpriteRenderer>().sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "Colosseum_Border.png");
            bottomBorder.AddComponent<SpriteRenderer>().sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "Colosseum_Border.png");
            leftBorder.AddComponent<SpriteRenderer>().sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "Colosseum_Border.png");
            rightBorder.AddComponent<SpriteRenderer>().sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "Colosseum_Border.png");

            newBorder.transform.localScale = new Vector3(7.3f, 7.2f, 1f);
            // Root order is background, ground, frame.
            mapManager._roots = new[] { BackgroundRoot, GroundRoot, FrameRoot};
            mapManager.Frame = newBorder.AddComponent<SpriteRenderer>();
            mapManager.Frame.sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "Colosseum_Frame.png");
            mapManager.borderFrame = FrameRoot;

            GameObject myBackground = new GameObject("Colosseum_Background");
            GameObject newGround = new GameObject("Colosseum_Floor");
            mapManager.backgroundRoot = BackgroundRoot;
            myBackground.transform.SetParent(BackgroundRoot.transform);
            newGround.transform.SetParent(GroundRoot.transform);

            newGround.transform.localScale = new Vector3(11.1f, 29.808f, 6.5008f);
            newGround.transform.localRotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
            newGround.transform.localPosition = new Vector3(0f, 1f, -0.6f);
            myBackground.transform.localRotation = Quaternion.identity;
            myBackground.transform.localScale = Vector3.one;
            myBackground.transform.localPosition = new Vector3(0f, 0.6f, 2f);
            myBackground.layer = LayerMask.NameToLayer("Background_Back");

            mapManager.pvpBG = myBackground.AddComponent<SpriteRenderer>();
            mapManager.pvpBG.sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "Colosseum_Background.png");
            mapManager.pvpFloor = newGround.AddComponent<SpriteRenderer>();
            mapManager.pvpFloor.sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "Colosseum_Floor.png");

            // Three templates named Colosseum_Scratch0 to Colosseum_Scratch2, each loading the
            // matching .png. They have no parent, are hidden in the hierarchy and inactive, so
            // they never render themselves. GetScratch activates only the clones.
            GameObject[] _scratchPrefabs = new GameObject[3];
            mapManager.ScratchList = new SpriteRenderer[_scratchPrefabs.Length];
            for (int i = 0; i < _scratchPrefabs.Length; i++)
            {
                _scratchPrefabs[i] = new GameObject("Colosseum_Scratch" + i);
                _scratchPrefabs[i].transform.localScale = new Vector3(1.5f, 1.5f, 1f);
                _scratchPrefabs[i].transform.localPosition = new Vector3(0f, 0f, 0.3f);
                _scratchPrefabs[i].hideFlags = HideFlags.HideInHierarchy;
                _scratchPrefabs[i].SetActive(false);
                mapManager.ScratchList[i] = _scratchPrefabs[i].AddComponent<SpriteRenderer>();
                mapManager.ScratchList[i].sprite = Singleton<CustomizingCardArtworkLoader>.Instance.GetSpecificArtworkSprite(EvmeTro_Initializer.MyUniqueID, "Colosseum_Scratch" + i.ToString() + ".png");
            }
            mapManager.scratchPrefabs = _scratchPrefabs;

            // The same clip fills all three BGM slots.
            mapManager.mapBgm = new AudioClip[]
            {
                EvmeTro_Initializer.mapSound,
                EvmeTro_Initializer.mapSound,
                EvmeTro_Initializer.mapSound
            };
            mapManager.mapSize = MapSize.Giant;
            mapManager.sephirahType = SephirahType.ETC;
            mapManager.sephirahColor = new Color32(175, 128, 87, 255);
            return mapManager;
        }

        /// <summary>
        /// The parent argument is ignored: clones always go under GroundRoot. Levels at or past the
        /// template count use the last template; with three templates, lv 5 picks index 2.
        /// </summary>
        public override GameObject GetScratch(int lv, Transform parent)
        {
            if (this.scratchPrefabs is null || this.scratchPrefabs.Length == 0)
            {
                return null;
            }

            GameObject scratch;
            if (lv >= this.scratchPrefabs.Length)
            {
                scratch = Object.Instantiate(this.scratchPrefabs[this.scratchPrefabs.Length - 1], GroundRoot);
            }
            else
            {
                scratch = Object.Instantiate(this.scratchPrefabs[lv], GroundRoot);
            }
            // Before adding, the oldest scratch is destroyed once more than 30 are tracked.
            // Through this method the list grows to 31 and then stays there: at 31 one is removed
            // to 30, then one is added back to 31.
            if (this._scratchList.Count > 30)
            {
                GameObject oldestScratch = this._scratchList[0];
                Object.Destroy(oldestScratch);
                this._scratchList.Remove(oldestScratch);
            }
            scratch.SetActive(true);
            this._scratchList.Add(scratch);
            return scratch;
        }
    }
}
