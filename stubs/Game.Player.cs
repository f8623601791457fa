// Stand-in for the game's players (Player): agents, the player manager, backpacks and ammo, locomotion with the downed state.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Agents;
using GameData;
using Gear;
using SNetwork;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// This stub has four slots. The game's InventorySlot also has others, such as melee, resource
    /// pack and consumable slots.
    /// </summary>
    public enum InventorySlot { None, GearStandard, GearSpecial, GearClass }

    public class PlayerAgent : Agent
    {
        public int CharacterID { get; internal set; }
        public bool IsLocallyOwned { get; internal set; }
        public SNet_Player Owner { get; internal set; }
        public Dam_PlayerDamageBase Damage { get; internal set; }
        public bool Alive { get; set; } = true;
        public PlayerLocomotion Locomotion { get; internal set; }
        public PlayerSync Sync { get; internal set; }
        public PlayerInventoryBase Inventory { get; } = new();
        public PlayerNavMarker NavMarker { get; } = new();
        public AIG_CourseNode CourseNode { get; } = new();
        public Vector3 Position => transform.position;
        public Quaternion Rotation => transform.rotation;

        public bool TryWarpTo(eDimensionIndex dimensionIndex, Vector3 position, Vector3 lookDir)
        {
            m_dimensionIndex = dimensionIndex;
            transform.position = position;
            transform.localRotation = Quaternion.LookRotation(lookDir);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Setup(int characterID) => CharacterID = characterID;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDespawn()
        {
            PlayerManager.PlayerAgentsInLevel.Remove(this);
            Destroy(gameObject);
        }
    }

    public class LocalPlayerAgent : PlayerAgent
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Setup(int characterID) => base.Setup(characterID);
    }

    public class PlayerManager
    {
        internal static PlayerAgent s_LocalPlayer;
        public static PlayerManager Current { get; } = new();
        public static List<PlayerAgent> PlayerAgentsInLevel { get; } = new();

        public static PlayerAgent GetLocalPlayerAgent() => s_LocalPlayer;
        public PlayerAgent GetPlayerAgentInSlot(int slot) => PlayerAgentsInLevel.Find(p => p.CharacterID == slot);
    }

    public class PlayerSyncModelData : MonoBehaviour
    {
        public bool m_ghostEnabled = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshGhostRenderersVisibility() { }
    }

    public class PlayerSync
    {
        private readonly PlayerAgent m_Agent;
        internal PlayerSync(PlayerAgent agent) => m_Agent = agent;

        public void WantsToWieldSlot(InventorySlot slot)
        {
            if (PlayerBackpackManager.GetBackpack(m_Agent.Owner).TryGetBackpackItem(slot, out var item))
                m_Agent.Inventory.WieldedItem = item.Instance.TryCast<ItemEquippable>();
        }
    }

    public class PlayerInventoryBase { public ItemEquippable WieldedItem { get; internal set; } }
    public class PlayerNavMarker { public NavMarker m_marker { get; } = new(); }

    public static class PlayerBackpackManager
    {
        internal static readonly Dictionary<SNet_Player, PlayerBackpack> s_Backpacks = new();
        public static int InventorySyncs { get; private set; }

        public static PlayerBackpack GetBackpack(SNet_Player owner)
        {
            if (!s_Backpacks.TryGetValue(owner, out var backpack)) s_Backpacks[owner] = backpack = new PlayerBackpack();
            return backpack;
        }

        public static PlayerBackpack LocalBackpack => GetBackpack(PlayerManager.GetLocalPlayerAgent().Owner);
        public static void ForceSyncLocalInventory() => InventorySyncs++;
    }

    public class PlayerBackpack
    {
        private readonly Dictionary<InventorySlot, BackpackItem> m_Items = new();
        public Dictionary<InventorySlot, bool> Deployed { get; } = new();
        public PlayerAmmoStorage AmmoStorage { get; } = new();

        public bool TryGetBackpackItem(InventorySlot slot, out BackpackItem item) => m_Items.TryGetValue(slot, out item);
        public void SetDeployed(InventorySlot slot, bool deployed) => Deployed[slot] = deployed;

        /// <summary>Puts an item with this gear in the slot, then calls back with it.</summary>
        public void SpawnAndEquipGearAsync(InventorySlot slot, GearIDRange gear, Action<BackpackItem> onDone)
        {
            if (m_Items.TryGetValue(slot, out var old)) UnityEngine.Object.Destroy(old.Instance.gameObject);
            var item = new GameObject(gear.PublicGearName ?? "Gear").AddComponent<ItemEquippable>();
            item.GearIDRange = gear;
            m_Items[slot] = new BackpackItem { Instance = item };
            onDone?.Invoke(m_Items[slot]);
        }
    }

    public class BackpackItem { public Item Instance { get; internal set; } }

    public class PlayerAmmoStorage
    {
        public InventorySlotAmmo StandardAmmo { get; } = new();
        public InventorySlotAmmo SpecialAmmo { get; } = new();
        public InventorySlotAmmo ClassAmmo { get; } = new();
        public int UIUpdates { get; private set; }
        public void UpdateAllAmmoUI() => UIUpdates++;
    }

    public class InventorySlotAmmo { public float AmmoInPack { get; set; } }

    public class PlayerLocomotion
    {
        /// <summary>
        /// This stub has two states. The game's PLOC_State also has crouching, jumping, falling and
        /// other states.
        /// </summary>
        public enum PLOC_State { Stand, Downed }

        private readonly PLOC_Downed m_Downed;
        internal PlayerLocomotion(PlayerAgent owner) => m_Downed = new PLOC_Downed(owner);

        public PLOC_State m_currentStateEnum { get; private set; }
        public bool WasWarpedIntoState { get; set; }

        public void ChangeState(PLOC_State state)
        {
            if (m_currentStateEnum == PLOC_State.Downed) m_Downed.CommonExit();
            m_currentStateEnum = state;
            if (state == PLOC_State.Downed) m_Downed.CommonEnter();
        }
    }

    public class PLOC_Downed
    {
        public PlayerAgent m_owner { get; }
        internal PLOC_Downed(PlayerAgent owner) => m_owner = owner;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CommonEnter() => m_owner.Alive = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CommonExit() => m_owner.Alive = true;
    }
}
