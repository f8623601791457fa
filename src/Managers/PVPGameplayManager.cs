/*
 * Handles respawning and loadout resets in the PvP arena. A death event from Patch starts a
 * coroutine, but only on the client that owns the player, or on the master for bots. The coroutine
 * waits RespawnTime seconds, stands the player up and warps them to an arena spawn point. It then
 * refreshes the inventory: class ammo and health are refilled for the player, and the owning
 * client re-equips the default standard and special weapons from the custom datablocks. Equipping
 * is asynchronous, and AfterEquipWeapon sets the clip and reserve once each spawn completes. Every
 * pending respawn is stopped when gameplay ends.
 */
using Gear;
using GameData;
using GTFOGlobalOffensive.Enums;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using LevelGeneration;
using Player;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using SNetwork;
using Agents;
using Enemies;
using GTFOGlobalOffensive.GameModes;
using GTFOGlobalOffensive.CustomData;
using GTFOGlobalOffensive.Utils;

namespace GTFOGlobalOffensive.Managers
{
    public class PVPGameplayManager : MonoBehaviour
    {
        public PVPGameplayManager(System.IntPtr value) : base(value)
        {

        }

        /// <summary>
        /// This is re-read on every access from the current floor's dimension at index 1, so it is
        /// valid only once the level has been built.
        /// </summary>
        public LG_Dimension Arena => LG_LevelBuilder.Current.m_currentFloor.m_dimensions[1].DimensionLevel;
        public static PVPGameplayManager Current;

        private System.Random m_Rand = new System.Random();

        public void Awake()
        {
            Current = this;

            Patch.a_OnPlayerDead += OnPlayerDead;
            // Stopping all coroutines cancels any respawn countdown still running when gameplay
            // ends.
            Patch.a_OnGameplayEnded += StopAllCoroutines;
        }

        public void OnPlayerDead(PlayerAgent player)
        {
            if (!GameRuleManager.Current.RespawnsEnabled)
                return;

            // A remote human player returns here, because their own client runs the respawn. Bots
            // go on to the next check, so only the master respawns them.
            if (!player.IsLocallyOwned && !player.Owner.IsBot)
                return;

            if (player.Owner.IsBot && !SNet.IsMaster)
                return;

            // The rule value is floored, e.g. 4.7 seconds becomes a 4-second countdown.
            TriggerRespawn(player, Mathf.FloorToInt(GameRuleManager.Current.RespawnTime));
        }

        public void TriggerRespawn(PlayerAgent player, int duration)
        {
            StartCoroutine(RespawnPlayer(player, duration).WrapToIl2Cpp());
        }

        public IEnumerator RespawnPlayer(PlayerAgent player, int delay)
        {
            // A delay of 3 yields three one-second waits, and a delay of 0 or less skips waiting
            // entirely.
            for (int timer = delay; timer > 0; timer--)
            {
                yield return new WaitForSeconds(1f);
            }

            player.Locomotion.ChangeState(PlayerLocomotion.PLOC_State.Stand);
            // The warp runs only after the end of the frame in which locomotion was set to Stand.
            yield return new WaitForEndOfFrame();

            WarpToSpawnPoint(player);
        }

        public void WarpToSpawnPoint(PlayerAgent player, int index = -1)
        {
            // Next(count) returns a value from 0 to count-1, so -1 means pick a random spawn
            // point.
            if (index == -1)
                index = m_Rand.Next(Arena.m_spawnPoints.Count);

            Transform point = Arena.m_spawnPoints[index];
            // Failed warps step through the points in a circle, e.g. with 4 points a failure at
            // index 3 moves to index 0. The loop ends only when a warp succeeds.
            while (!player.TryWarpTo(eDimensionIndex.Dimension_1, point.position, point.forward))
            {
                index++;
                index %= Arena.m_spawnPoints.Count;
                point = Arena.m_spawnPoints[index];
            }

            RefreshPlayerInventory(player);
        }

        public void RefreshPlayerInventory(PlayerAgent player)
        {
            PlayerBackpack localBackpack = PlayerBackpackManager.GetBackpack(player.Owner);
            
            // The class gear is undeployed before its ammo is refilled. The health refill below
            // adds HealthMax times DefaultHealthRel, e.g. 25 * 1.0 adds 25.
            localBackpack.SetDeployed(InventorySlot.GearClass, false);

            //Refill Class Ammo
            localBackpack.AmmoStorage.ClassAmmo.AmmoInPack = GameRuleManager.Current.ClassAmmo.DefaultRelativeValue;

            //Refill player health
            player.Damage.AddHealth((player.Damage.HealthMax * GameRuleManager.Current.DefaultHealthRel), player);

            
            // The ammo and health refills above run for any player. The weapon swap below runs
            // only on the owning client, because LocalPlayerEquipWeapon always acts on the local
            // player's backpack.
            if (!player.IsLocallyOwned)
                return;
            
            /*
             * Updates weapons to the pre-selected default. 
             * Eliminates unwanted weapons that spawned in from the world and grants the player a means to grab
             * better weapons they find.
             */

            GearIDRange standardGear = new GearIDRange(CustomDatablockBase<LevelSpawnedWeaponDatablock>.s_BlocksByID[GameRuleManager.Current.DefaultStandardWeapon].GearJson);
            // The category block supplies a separate archetype ID for each fire mode, and the
            // gear's FireMode component chooses between them.
            GearCategoryDataBlock standardWeaponType = GearCategoryDataBlock.GetBlock(standardGear.GetCompID(eGearComponent.Category));
            uint archetype = 0;
            // A fire-mode value that matches no case falls back to the semi archetype.
            switch ((eWeaponFireMode)(int)standardGear.GetCompID(eGearComponent.FireMode))
            {
                case eWeaponFireMode.Semi:
                    archetype = standardWeaponType.SemiArchetype;
                    break;
                case eWeaponFireMode.Burst:
                    archetype = standardWeaponType.BurstArchetype;
                    break;
                case eWeaponFireMode.Auto:
                    archetype = standardWeaponType.AutoArchetype;
                    break;
                case eWeaponFireMode.SemiBurst:
                    archetype = standardWeaponType.SemiBurstArchetype;
                    break;
                default:
                    archetype = standardWeaponType.SemiArchetype;
                    break;
            }

            // The BlocksByID indexer throws if the configured default ID is not in the custom
            // file, and the same applies to the standard weapon lookup above.
            GearIDRange specialWeapon = new GearIDRange(CustomDatablockBase<LevelSpawnedWeaponDatablock>.s_BlocksByID[
                GameRuleManager.Current.DefaultSpecialWeapon].GearJson
            );
            var specialWeaponType = GearCategoryDataBlock.GetBlock(specialWeapon.GetCompID(eGearComponent.Category));
            uint archetypeSpecial;
            switch ((eWeaponFireMode)(int)specialWeapon.GetCompID(eGearComponent.FireMode))
            {
                case eWeaponFireMode.Semi:
                    archetypeSpecial = specialWeaponType.SemiArchetype;
                    break;
                case eWeaponFireMode.Burst:
                    archetypeSpecial = specialWeaponType.BurstArchetype;
                    break;
                case eWeaponFireMode.Auto:
                    archetypeSpecial = specialWeaponType.AutoArchetype;
                    break;
                case eWeaponFireMode.SemiBurst:
                    archetypeSpecial = specialWeaponType.SemiBurstArchetype;
                    break;
                default:
                    archetypeSpecial = specialWeaponType.SemiArchetype;
                    break;
            }

            // The clip is set to the archetype's DefaultClipSize, and the reserve is set to the
            // rule's relative ammo value.
            LocalPlayerEquipWeapon(
                InventorySlot.GearSpecial,
                specialWeapon,
                GameDataBlockBase<ArchetypeDataBlock>.GetBlock(archetypeSpecial).DefaultClipSize,
                GameRuleManager.Current.SpecialAmmo.DefaultRelativeValue
            );

            LocalPlayerEquipWeapon(
                InventorySlot.GearStandard,
                standardGear,
                GameDataBlockBase<ArchetypeDataBlock>.GetBlock(archetype).DefaultClipSize,
                GameRuleManager.Current.StandardAmmo.DefaultRelativeValue
            );
        }

        /// <summary>
        /// Fills the clips of the standard and special weapons to their maximum, leaves reserve
        /// ammo untouched, then redraws the ammo UI.
        /// </summary>
        public void RefillLocalClips()
        {
            PlayerBackpack backpack = PlayerBackpackManager.GetBackpack(PlayerManager.GetLocalPlayerAgent().Owner);
            backpack.SetDeployed(InventorySlot.GearClass, false);

            if(backpack.TryGetBackpackItem(InventorySlot.GearStandard, out var backpackItem))
            {
                var equippedItem = backpackItem.Instance.TryCast<ItemEquippable>();
                if (equippedItem != null)
                {
                    equippedItem.SetCurrentClip(equippedItem.GetMaxClip());
                }
            }
            if (backpack.TryGetBackpackItem(InventorySlot.GearSpecial, out backpackItem))
            {
                var equippedItem = backpackItem.Instance.TryCast<ItemEquippable>();
                if (equippedItem != null)
                {
                    equippedItem.SetCurrentClip(equippedItem.GetMaxClip());
                }
            }
            backpack.AmmoStorage.UpdateAllAmmoUI();
        }

        public void LocalPlayerEquipWeapon(InventorySlot slot, GearIDRange gear, int clipSize = 0, float reserveCap = 0)
        {
            PlayerBackpack backpack = PlayerBackpackManager.GetBackpack(PlayerManager.GetLocalPlayerAgent().Owner);

            // The lambda discards the spawned item and calls AfterEquipWeapon once the
            // asynchronous spawn completes. ForceSyncLocalInventory runs right after the spawn is
            // started, not after it completes.
            backpack.SpawnAndEquipGearAsync(slot, gear, new Action<BackpackItem>(_ => AfterEquipWeapon(slot, clipSize, reserveCap)));
            PlayerBackpackManager.ForceSyncLocalInventory();
        }

        public void AfterEquipWeapon(InventorySlot slot, int clipSize, float reserveCap)
        {
            // Asks the local player to wield the newly equipped slot.
            PlayerManager.GetLocalPlayerAgent().Sync.WantsToWieldSlot(slot);

            PlayerBackpack backpackReference = PlayerBackpackManager.LocalBackpack;

            if (backpackReference.TryGetBackpackItem(slot, out BackpackItem backpackItem))
            {
                var equippedItem = backpackItem.Instance.TryCast<ItemEquippable>();

                if (equippedItem != null)
                {
                    equippedItem.SetCurrentClip(clipSize);
                }
            }

            // The reserve value is written straight into the matching pack's AmmoInPack; slots
            // other than these three are left unchanged.
            switch (slot)
            {
                case InventorySlot.GearStandard:
                    backpackReference.AmmoStorage.StandardAmmo.AmmoInPack = reserveCap;
                    break;
                case InventorySlot.GearSpecial:
                    backpackReference.AmmoStorage.SpecialAmmo.AmmoInPack = reserveCap;
                    break;
                case InventorySlot.GearClass:
                    backpackReference.AmmoStorage.ClassAmmo.AmmoInPack = reserveCap;
                    break;
            }
            backpackReference.AmmoStorage.UpdateAllAmmoUI();
        }
    }
}
