using System.Linq;
using System.Reflection;
using HarmonyLib;
using Mod;
using Xunit;

namespace EvmeTro.Tests
{
    public class ModStartTests
    {
        public ModStartTests() => Game.Load();

        [Fact]
        public void LoadingTheModAppliesEveryPatchWithNoErrorLogged()
        {
            var declared = typeof(EvmeTro_Initializer.PatchList).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.IsDefined(typeof(HarmonyPatch))).Select(m => m.MetadataToken).OrderBy(t => t);
            var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).SelectMany(i => i.Prefixes.Concat(i.Postfixes))
                .Where(p => p.owner == "EvmeTro").Select(p => p.PatchMethod.MetadataToken).OrderBy(t => t);
            Assert.Equal(22, declared.Count());
            Assert.Equal(declared, applied);
            Assert.Equal(new[] { Game.OtherModLog }, ModContentManager.Instance.GetErrorLogs());
        }
    }
}
