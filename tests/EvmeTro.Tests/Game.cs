using System;
using System.IO;
using HarmonyLib;
using Mod;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvmeTro.Tests
{
    // The game's part: Harmony already loaded, another mod's log, then the built mod folder through the
    // game's loader, once per test run (the mod keeps static state and patches once per process).
    public static class Game
    {
        public const string OtherModLog = "Mods/Other/Assemblies/0Harmony.dll : The same assembly name already exists.";
        public static readonly string ModFolder = FindModFolder();
        static bool loaded;

        static string FindModFolder()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "build", "EvmeTro")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "build", "EvmeTro");
        }

        public static void Load()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            _ = typeof(Harmony).Assembly;
            ModContentManager.Instance.AddErrorLog(OtherModLog);
            ModContentManager.Instance.LoadMod(ModFolder);
        }
    }
}
