/*
 * Checks what starting the plug-in leaves behind: Harmony patches on the listed game methods,
 * registered network events, Il2Cpp-injected types and weapon tier lists loaded from the shipped
 * JSON datablocks. The second test points CUSTOM_PATH at an empty temp folder to exercise template
 * writing and reloading. Because the datablock store and tier lists are static, it restores the
 * default load in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using GTFO.API;
using GTFOGlobalOffensive;
using GTFOGlobalOffensive.CustomData;
using GTFOGlobalOffensive.LevelGen;
using GTFOGlobalOffensive.Managers;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using Xunit;

namespace GSGOCore.Tests
{
    public class StartupTests : PluginTest
    {
        [Fact]
        public void LoadPatchesEveryTargetRegistersTypesAndEvents()
        {
            // Names are formed as DeclaringType.Name plus method name, so a nested type is matched
            // by its own name, not its outer type's.
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            foreach (var target in new[]
            {
                "WardenObjectiveManager.OnLocalPlayerStartExpedition", "Dam_PlayerDamageBase.OnIncomingDamage", "Dam_PlayerDamageLocal.Hitreact",
                "EnemyAgent.UpdateEnemyAgent", "SentryGunInstance_Detection.Setup", "SentryGunInstance_ScannerVisuals_Plane.Setup",
                "SentryGunPlacementIndicator.SetVisible", "SentryGunInstance.OnGearSpawnComplete", "LayerManager.Setup",
                "Dam_PlayerDamageLimb.BulletDamage", "Dam_PlayerDamageLimb.MeleeDamage", "CrosshairGuiLayer.PopFriendlyTarget",
                "PlayerSyncModelData.RefreshGhostRenderersVisibility", "GlueGunProjectile.OnProjectileCollision", "PLOC_Downed.CommonEnter",
                "PLOC_Downed.CommonExit", "EnemyAllocator.OnEnemySpawned", "PlayerAgent.OnDespawn", "PlayerAgent.Setup", "LocalPlayerAgent.Setup",
                "_ExcecuteEvent_d__148.MoveNext", "PUI_GameEventLog.Setup", "PUI_GameEventLog_Item.SetAlphaScale",
                "GlueGunProjectile.AttachToEnemyGO", "MineDeployerInstance_Detonate_Explosive.DoExplode",
            })
                Assert.Contains(target, patched);

            // Both limb damage methods must carry the same prefix, found by method name in their
            // patch info.
            foreach (var damage in new[] { nameof(Dam_PlayerDamageLimb.BulletDamage), nameof(Dam_PlayerDamageLimb.MeleeDamage) })
                Assert.Contains(Harmony.GetPatchInfo(typeof(Dam_PlayerDamageLimb).GetMethod(damage)).Prefixes, p => p.PatchMethod.Name == nameof(GTFOGlobalOffensive.Patch.Dam_PlayerDamageLimb_Damage));

            // The second argument names the missing event in the failure message.
            foreach (var name in new[] { "RequestTrackingAgent", "UpdateScore", "SendScoreData", "RefreshPlayerInventory", "SyncPickupWeapon" })
                Assert.True(NetworkAPI.IsEventRegistered(name), name);
            // SentryGunDamage must be injected as implementing IDamageable, and WeaponPickupMarker
            // must be registered as an Il2Cpp type.
            Assert.True(ClassInjector.Implements(typeof(SentryGunDamage), typeof(IDamageable)));
            Assert.True(ClassInjector.IsTypeRegisteredInIl2Cpp(typeof(WeaponPickupMarker)));
        }

        [Fact]
        public void StartUpSortsShippedWeaponsByTierAndWritesATemplateWhenTheFileIsMissing()
        {
            // Reads the shipped datablock file beside the test binaries. Each block's GearJson is
            // itself a JSON string, parsed a second time to reach its Name.
            var shipped = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Custom", "CustomData_LevelSpawnedWeaponDatablock.json")));
            string[] NamesIn(WeaponPickupMarker.eWeaponType tier) => shipped.RootElement.EnumerateArray()
                .Where(b => b.GetProperty("WeaponTier").GetInt32() == (int)tier)
                .Select(b => JsonDocument.Parse(b.GetProperty("GearJson").GetString()).RootElement.GetProperty("Name").GetString()).ToArray();
            // Assert.Equal on sequences also compares order, so each tier list must keep the
            // file's order.
            Assert.Equal(NamesIn(WeaponPickupMarker.eWeaponType.Weak), ItemSpawningManager.WeakWeapons.Select(g => g.PublicGearName));
            Assert.Equal(NamesIn(WeaponPickupMarker.eWeaponType.Standard), ItemSpawningManager.StandardWeapons.Select(g => g.PublicGearName));
            Assert.Equal(NamesIn(WeaponPickupMarker.eWeaponType.Power), ItemSpawningManager.PowerWeapons.Select(g => g.PublicGearName));
            Assert.True(CustomDatablockBase<LevelSpawnedWeaponDatablock>.s_BlocksByID.ContainsKey(13));
            Assert.True(CustomDatablockBase<LevelSpawnedWeaponDatablock>.s_BlocksByID.ContainsKey(16));

            // A fresh GUID-named folder does not exist yet, so Initialize finds no datablock file
            // there.
            var folder = Path.Combine(Path.GetTempPath(), "gsgo-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("CUSTOM_PATH", folder);
            try
            {
                CustomDataManager.Initialize();
                var file = Path.Combine(folder, "CustomData_LevelSpawnedWeaponDatablock.json");
                // The written template holds exactly one block whose GearJson equals a default
                // block's, and it becomes the only loaded block, with ID 0.
                var written = JsonSerializer.Deserialize<LevelSpawnedWeaponDatablock[]>(File.ReadAllText(file));
                Assert.Equal(new LevelSpawnedWeaponDatablock().GearJson, Assert.Single(written).GearJson);
                Assert.Equal(0u, Assert.Single(CustomDatablockBase<LevelSpawnedWeaponDatablock>.s_BlocksByID).Key);

                // A trailing comma after the last element is expected to parse, and the reload
                // replaces the template with block 5 alone.
                File.WriteAllText(file, "[{\"PersistentID\": 5},]");
                CustomDataManager.Initialize();
                Assert.Equal(5u, Assert.Single(CustomDatablockBase<LevelSpawnedWeaponDatablock>.s_BlocksByID).Key);
            }
            finally
            {
                // Clearing the variable and initializing again reloads the shipped data before the
                // temp folder is deleted.
                Environment.SetEnvironmentVariable("CUSTOM_PATH", null);
                CustomDataManager.Initialize();
                Directory.Delete(folder, true);
            }
        }
    }
}
