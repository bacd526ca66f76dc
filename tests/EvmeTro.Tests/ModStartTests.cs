/*
 * Checks what loading the mod sets up and how its added Colosseum menu entry behaves. The
 * constructor runs Game.Load before every fact, and the menu tests then call Game.Prepare to reach
 * the control-button panel and the mod's item. Some tests change shared game state, such as
 * Start_EndContents, clear counts, the menu item list or the active stage. Those tests put the
 * state back by hand so later tests start from what the load left.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Mod;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace EvmeTro.Tests
{
    public class ModStartTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each fact, so Game.Load runs before every
        /// test here.
        /// </summary>
        public ModStartTests() => Game.Load();

        [Fact]
        public void LoadingTheModAppliesEveryPatchAndFindsItsFolderAndMusic()
        {
            // Takes every PatchList method carrying a HarmonyPatch attribute, private ones
            // included, and sorts their metadata tokens so they can be compared one by one with
            // what Harmony reports.
            var declared = typeof(EvmeTro_Initializer.PatchList).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.IsDefined(typeof(HarmonyPatch))).Select(m => m.MetadataToken).OrderBy(t => t);
            // Gathers only prefixes and postfixes registered under the owner id EvmeTro. A
            // declared method applied as a transpiler or finalizer would therefore be missing from
            // this list and fail the equality below.
            var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).SelectMany(i => i.Prefixes.Concat(i.Postfixes))
                .Where(p => p.owner == "EvmeTro").Select(p => p.PatchMethod.MetadataToken).OrderBy(t => t);
            // The declared count is pinned at 22, so adding or removing a patch method means
            // changing this number too.
            Assert.Equal(22, declared.Count());
            // Both sequences are sorted, so equality means each declared patch was applied exactly
            // once. A patch applied twice would add a second copy of its token and make the
            // lengths differ.
            Assert.Equal(declared, applied);
            // its own duplicate-assembly log (Harmony, already loaded) is dropped, the other mod's kept
            Assert.Equal(new[] { Game.OtherModLog }, ModContentManager.Instance.GetErrorLogs());
            // Path.GetFullPath makes the comparison hold even when Game.ModFolder is a relative
            // path.
            Assert.Equal(Path.GetFullPath(Game.ModFolder), EvmeTro_Initializer.MyCurrentFolder.FullName);
            Assert.Equal("ColosseumMap", EvmeTro_Initializer.mapSound.name);
            Assert.NotNull(EvmeTro_Initializer.phaseChecker);
        }

        [Fact]
        public void AMissingMusicFileGivesNoClip()
        {
            // A file that does not exist yields null rather than an exception.
            Assert.Null(EvmeTro_Initializer.MusictoAudioClip(Path.Combine(Game.ModFolder, "Missing.ogg"), AudioType.OGGVORBIS));
        }

        [Fact]
        public void TheColosseumItemInvitesTheStageOnAMouseClickOnly()
        {
            Game.Prepare();
            var items = Game.Panel<UIControlButtonPanel>(UIPanelType.ControlButtons).menuItems;
            UIMenuItem item = Game.ColosseumItem;
            // After Prepare, the item uses the Etc tap state and the PVP_Colosseum icon, which is
            // also registered in StoryIcons. The stage in progress is pvpStage and the phase is
            // CharacterEdit.
            Assert.Equal(UIMainMenuTap.Etc, item.TapState);
            Assert.Equal("PVP_Colosseum", item.icon.sprite.name);
            Assert.Contains(UISpriteDataManager.instance.StoryIcons, i => i.type == "PVP_Colosseum");
            Assert.Equal(EvmeTro_Initializer.pvpStage, Game.Stage.GetStageModel().ClassInfo.id);
            Assert.Equal(UIPhase.CharacterEdit, UIController.Instance.CurrentUIPhase);

            // Switching to another stage makes any unwanted invitation visible, because the stage
            // id would change back.
            Game.Stage.InitStageByInvitation(Game.OtherStage, null);
            UIController.Instance.CurrentUIPhase = UIPhase.Main;
            // A joystick submit must do nothing: the stage stays OtherStage and the phase stays
            // Main.
            Game.Trigger(item).OnSubmit(new UnityEngine.EventSystems.BaseEventData(InputType.Joystick));
            Assert.Equal(Game.OtherStage.id, Game.Stage.GetStageModel().ClassInfo.id);
            Assert.Equal(UIPhase.Main, UIController.Instance.CurrentUIPhase);

            // The count is taken just before the reload, so any extra copy of the item added by
            // the scene load would show up as a larger count.
            int count = items.Count;
            SceneManager.LoadScene("Stage_Hod_New");
            Assert.Equal(count, items.Count);
        }

        [Fact]
        public void OnceTheEndContentsStartedTheItemsClickIsLeftAsItWas()
        {
            Game.Prepare();
            var items = Game.Panel<UIControlButtonPanel>(UIPanelType.ControlButtons).menuItems;
            UIMenuItem colosseum = Game.ColosseumItem;
            // With the original taken out of menuItems, a later successful Remove proves that
            // something new was registered during the loads.
            items.Remove(colosseum);
            // A fresh PhaseChecker is made so that its OnLoadedComplete handler reacts to the
            // loads below.
            var checker = new GameObject().AddComponent<PhaseChecker>();
            Transform row = colosseum.transform.parent;
            int children = row.childCount;
            LibraryModel.Instance.PlayHistory.Start_EndContents = 1;
            try
            {
                // The scene is loaded twice to show the clone is made on the first load only.
                SceneManager.LoadScene("Stage_Hod_New");
                SceneManager.LoadScene("Stage_Hod_New");
            }
            finally
            {
                LibraryModel.Instance.PlayHistory.Start_EndContents = 0;
                items.Add(colosseum);
                // A delegate built for the same target and method compares equal to the subscribed
                // one, so this removes the checker's handler before it is destroyed and keeps it
                // out of later scene loads.
                SceneManager.sceneLoaded -= (UnityAction<Scene, LoadSceneMode>)Delegate.CreateDelegate(typeof(UnityAction<Scene, LoadSceneMode>), checker, "OnLoadedComplete");
                UnityEngine.Object.Destroy(checker.gameObject);
            }
            // The clone is expected as the last child of the row that holds the original item.
            UIMenuItem clone = row.GetChild(row.childCount - 1).GetComponent<UIMenuItem>();
            bool registered = items.Remove(clone);
            // registered and cloned once, not again on the next load
            Assert.True(registered);
            // Across both loads exactly one child was added to the row.
            Assert.Equal(children + 1, row.childCount);
            Assert.Equal("Colosseum", clone.text.text);
            Game.Stage.InitStageByInvitation(Game.OtherStage, null);
            // The stage stays OtherStage after the click, so the clone's click was left unchanged
            // rather than set to invite the Colosseum.
            Game.Trigger(clone).OnPointerClick(Game.Mouse);
            Assert.Equal(Game.OtherStage.id, Game.Stage.GetStageModel().ClassInfo.id);
        }

        [Fact]
        public void TheGaebulsaeItemIsLockedUntilChapterTwoIsClearedAndOnceTheEndContentsStarted()
        {
            Game.Prepare();
            UIMenuItem item = Game.Panel<UIControlButtonPanel>(UIPanelType.ControlButtons).menuItems.Find(i => i.TapState == UIMainMenuTap.Gaebulsae);
            // With default progress the Gaebulsae item is active, interactable and its trigger is
            // enabled.
            item.CheckLock();
            Assert.True(item.selectable.trigger.enabled && item.selectable.interactable && item.gameObject.activeSelf);

            // Started end contents lock the item, turning off interactable, the trigger and
            // activeOrigin. The flag is reset right after CheckLock so later steps see the
            // default.
            LibraryModel.Instance.PlayHistory.Start_EndContents = 1;
            item.CheckLock();
            LibraryModel.Instance.PlayHistory.Start_EndContents = 0;
            Assert.False(item.selectable.interactable || item.selectable.trigger.enabled || item.activeOrigin);

            // A clear count of 0 at index 2 also locks the item and hides its game object.
            LibraryModel.Instance.ClearInfo.clearCounts[2] = 0;
            item.CheckLock();
            LibraryModel.Instance.ClearInfo.clearCounts[2] = 1;
            Assert.False(item.selectable.interactable || item.gameObject.activeSelf);
            // Puts back the active state that CheckLock removed, so the panel's item is as it was
            // for later tests.
            item.gameObject.SetActive(true);
            item.activeOrigin = true;
        }
    }
}
