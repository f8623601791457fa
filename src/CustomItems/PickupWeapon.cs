/*
 * A weapon pickup in the level that shows a gear model with a timed interaction, and keeps every
 * player's copy in step through the "SyncPickupWeapon" network event. Setup copies serialized
 * references and hooks the interaction, then the master builds the first weapon. RebuildWeapon,
 * SwapWeapon and GrabWeapon each send a pPickupWeapon packet, and OnRecieveWeaponData applies one.
 * Building spawns gear parts asynchronously, turns the prompt on when they finish and resolves the
 * archetype that ResetAmmo reads. Using the pickup either trades it for the player's weapon in
 * that slot or empties it, and starts the marker's respawn timer.
 */
using Agents;
using Enemies;
using Gear;
using GTFO.API;
using GTFOGlobalOffensive.GameModes;
using GTFOGlobalOffensive.LevelGen;
using GTFOGlobalOffensive.Managers;
using Player;
using SNetwork;
using UnityEngine;

using GameData;
using Il2CppInterop.Runtime.InteropTypes.Fields;
using BepInEx.Unity.IL2CPP.Utils.Collections;

namespace GTFOGlobalOffensive.CustomItems
{
    public class PickupWeapon : MonoBehaviour
    {
        /// <summary>
        /// Network payload for one pickup: Index names the pickup, Disable empties it, and
        /// otherwise Components give the gear to build and Clip and ReserveCap the ammo it holds.
        /// </summary>
        public struct pPickupWeapon 
        {
            public GearIDRange.GearComponentCollection Components;
            public bool Disable;
            public int Index;
            public int Clip;
            public float ReserveCap;
        }

        public WeaponPickupMarker SpawnPoint { get; set; }
        public bool IsSetup { get; set; } = false;
        public int Index { get; set; }

        private Interact_Timed m_Interaction;
        private GearPartHolder m_GearModel;
        private GameObject m_GearModelRoot;

        /// <summary>
        /// Ammo the pickup hands over when taken: a fresh build fills it from the archetype and the
        /// rules, a swap fills it with the ammo of the weapon left behind.
        /// </summary>
        private int m_ClipCapacity;
        private float m_ReserveCapacity;

        /// <summary>
        /// Resolved by GetArchetype from the current gear's category and fire mode; if it is null,
        /// ResetAmmo logs an error and leaves both ammo values unchanged.
        /// </summary>
        ArchetypeDataBlock m_Archetype;

        /// <summary>
        /// Derived from the base item datablock of the current gear model, so it depends on
        /// m_GearModel holding built gear.
        /// </summary>
        public InventorySlot WeaponSlot => GameDataBlockBase<ItemDataBlock>.GetBlock(m_GearModel.GearIDRange.GetCompID(eGearComponent.BaseItem)).inventorySlot;

        /// <summary>
        /// Serialized references set on the prefab; Setup copies them into the private fields
        /// before anything else touches them.
        /// </summary>
        public Il2CppInterop.Runtime.InteropTypes.Fields.Il2CppReferenceField<Interact_Timed> rf_m_Interaction;
        public Il2CppInterop.Runtime.InteropTypes.Fields.Il2CppReferenceField<GearPartHolder> rf_m_GearModel;
        public Il2CppInterop.Runtime.InteropTypes.Fields.Il2CppReferenceField<GameObject> rf_m_GearModelRoot;

        /// <summary>
        /// Pointer constructor that Il2CppInterop needs for injected MonoBehaviour types.
        /// </summary>
        public PickupWeapon(System.IntPtr value) : base(value) { }

        public void Setup(GearIDRange gearIDRange)
        {
            m_Interaction = rf_m_Interaction.Value;
            m_GearModel = rf_m_GearModel.Value;
            m_GearModelRoot = rf_m_GearModelRoot.Value;

            IsSetup = true;

            // The interaction is set up with the player agent in slot 0, and pickups then go
            // through OnInteractionTriggered.
            m_Interaction.Setup(PlayerManager.Current.GetPlayerAgentInSlot(0));
            m_Interaction.OnInteractionTriggered += (System.Action<PlayerAgent>)OnInteractionTriggered;

            // On a client this call returns at once, so the model comes only from the master's
            // sync packet.
            RebuildWeapon(gearIDRange);
        }

        public void RebuildWeapon(GearIDRange gearIDRange)
        {
            // Only the master picks gear and resets ammo; clients build the same weapon when the
            // packet arrives.
            if (!SNet.IsMaster) return;

            BuildWeapon(gearIDRange);
            // Must follow BuildWeapon, which refreshes m_Archetype through GetArchetype; otherwise
            // the clip size would come from the previous weapon.
            ResetAmmo();

            // The packet carries the freshly reset ammo so every client's copy of this pickup
            // holds the same values.
            NetworkAPI.InvokeEvent("SyncPickupWeapon", new pPickupWeapon()
            {
                Components = gearIDRange.GetPacketStruct().Comps,
                Disable = false,
                Clip = m_ClipCapacity,
                ReserveCap = m_ReserveCapacity,
                Index = Index,
            }, SNet_ChannelType.GameNonCritical);
        }

        public void BuildWeapon(GearIDRange gearIDRange)
        {
            // Each build starts from a new empty GearParts child, so parts from an earlier weapon
            // never stay attached.
            if (m_GearModel != null) Destroy(m_GearModel.gameObject);

            m_GearModel = m_GearModelRoot.CreateChildWithComponent<GearPartHolder>("GearParts");
            // Parts spawn asynchronously; the prompt is switched on and labelled with the gear's
            // public name only in the completion callback.
            m_GearModel.SpawnGearPartsAsynch(gearIDRange, false, (Il2CppSystem.Action)(() =>
            {
                m_Interaction.SetActive(true);
                m_Interaction.SetText("Pick up " + gearIDRange.PublicGearName);
            }));

            GetArchetype();
        }

        public void ResetAmmo()
        {
            if (m_Archetype == null)
            {
                L.Error("Null Archetype!");
                return;
            }

            // Clip comes from the archetype, and reserve comes from the rules for the weapon's
            // slot. With default AmmoSettings a standard-slot weapon gets 100, and slots outside
            // the three gear slots also get 100.
            m_ClipCapacity = m_Archetype.DefaultClipSize;

            float rel;
            switch (WeaponSlot)
            {
                case InventorySlot.GearStandard: rel = GameRuleManager.Current.StandardAmmo.DefaultRelativeValue; break;
                case InventorySlot.GearSpecial: rel = GameRuleManager.Current.SpecialAmmo.DefaultRelativeValue; break;
                case InventorySlot.GearClass: rel = GameRuleManager.Current.ClassAmmo.DefaultRelativeValue; break;
                default: rel = 100; break;
            }

            m_ReserveCapacity = rel;
        }

        public void OnInteractionTriggered(PlayerAgent player)
        {
            // Only the client whose own player triggered the interaction goes on, so each pickup
            // is handled, and its packet sent, once.
            if (!player.IsLocallyOwned) return;

            // Starts the marker's respawn timer, WeaponRespawnTime seconds with a default of 45.
            // Its Reset calls RebuildWeapon, which does nothing except on the master.
            SpawnPoint.StartCoroutine(SpawnPoint.RespawnWeapon(GameRuleManager.Current.WeaponRespawnTime).WrapToIl2Cpp());

            PlayerBackpack backpack = PlayerBackpackManager.GetBackpack(player.Owner);

            ItemEquippable currentWeapon = null;
            // Swaps only if the player already holds an equippable item in the pickup's slot; an
            // empty slot means a plain grab.
            if (backpack.TryGetBackpackItem(WeaponSlot, out BackpackItem currentGear) 
                && currentGear.Instance.TryCast<ItemEquippable>() != null)
            {
                currentWeapon = currentGear.Instance.TryCast<ItemEquippable>();
                float reserveAmmo;
                // Reads the player's reserve for the matching ammo type so it stays with the
                // weapon they leave on the pickup.
                switch (WeaponSlot)
                {
                    case InventorySlot.GearStandard: reserveAmmo = backpack.AmmoStorage.StandardAmmo.AmmoInPack; break;
                    case InventorySlot.GearSpecial: reserveAmmo = backpack.AmmoStorage.SpecialAmmo.AmmoInPack; break;
                    case InventorySlot.GearClass: reserveAmmo = backpack.AmmoStorage.ClassAmmo.AmmoInPack; break;
                    default: reserveAmmo = 100; break;
                }

                SwapWeapon(player, currentWeapon.GearIDRange, currentWeapon.GetCurrentClip(), reserveAmmo);
            }
            else
            {
                GrabWeapon(player);
            }
        }

        public void SwapWeapon(PlayerAgent player, GearIDRange toGear, int clipSize, float reserveCap)
        {
            // Broadcasts the player's old weapon, with its clip and reserve, as the pickup's new
            // contents.
            NetworkAPI.InvokeEvent("SyncPickupWeapon", new pPickupWeapon()
            {
                Components = toGear.GetPacketStruct().Comps,
                Disable = false,
                Clip = clipSize,
                ReserveCap = reserveCap,
                Index = Index,
            }, SNet_ChannelType.GameNonCritical);

            // Kept before BuildWeapon replaces m_GearModel, because this is the weapon the player
            // receives.
            GearIDRange fromGear = m_GearModel.GearIDRange;
            BuildWeapon(toGear);

            // BuildWeapon leaves the ammo fields alone, so these are still the pickup's values.
            // Example: a pickup holding 30 and 100 traded for a player's 12 and 40 gives the
            // player 30 and 100 and leaves 12 and 40 on the pickup.
            int clip = m_ClipCapacity;
            float reserve = m_ReserveCapacity;

            m_ClipCapacity = clipSize;
            m_ReserveCapacity = reserveCap;

            if (player.IsLocallyOwned)
            {
                // The slot comes from the weapon being handed over, not from the pickup's new
                // gear.
                ItemDataBlock itemBlock = GameDataBlockBase<ItemDataBlock>.GetBlock(fromGear.GetCompID(eGearComponent.BaseItem));
                PVPGameplayManager.Current.LocalPlayerEquipWeapon(itemBlock.inventorySlot, fromGear, clip, reserve);
            }
        }

        public void GrabWeapon(PlayerAgent player)
        {
            // Only Disable and Index are set; receivers empty the pickup and ignore the other
            // fields.
            NetworkAPI.InvokeEvent("SyncPickupWeapon", new pPickupWeapon()
            {
                Disable = true,
                Index = Index
            }, SNet_ChannelType.GameNonCritical);

            if(player.IsLocallyOwned)
            {
                // Equips before the model is cleared below, since it reads the gear from
                // m_GearModel.
                PVPGameplayManager.Current.LocalPlayerEquipWeapon(WeaponSlot, m_GearModel.GearIDRange, m_ClipCapacity, m_ReserveCapacity);
            }

            // Leaves an empty holder and a hidden prompt until a rebuild or a sync packet fills
            // the pickup again.
            if (m_GearModel != null) Destroy(m_GearModel.gameObject);
            m_GearModel = m_GearModelRoot.CreateChildWithComponent<GearPartHolder>("GearParts");
            m_Interaction.SetActive(false);
        }

        public void DisableWeapon()
        {
            if (m_GearModel != null)
                Destroy(m_GearModel.gameObject);

            m_GearModel = m_GearModelRoot.CreateChildWithComponent<GearPartHolder>("GearParts");
            m_Interaction.SetActive(false);
        }

        public void OnRecieveWeaponData(pPickupWeapon data, GearIDRange gearIDRange)
        {
            // A disable packet empties the pickup and ignores any gear and ammo it carries.
            if(data.Disable)
            {
                DisableWeapon();
                return;
            }

            // Ammo is taken from the packet rather than from ResetAmmo, so receivers keep the
            // sender's values, including swapped ammo.
            BuildWeapon(gearIDRange);
            m_ClipCapacity = data.Clip;
            m_ReserveCapacity = data.ReserveCap;
        }

        /// <summary>
        /// Get Archetype that is stored Gear Pack
        /// </summary>
        public void GetArchetype()
        {
            // The fire mode component picks which archetype ID of the gear's category to use; for
            // example Burst gives BurstArchetype, and unlisted modes fall back to SemiArchetype.
            eWeaponFireMode currentFireMode = (eWeaponFireMode)m_GearModel.GearIDRange.GetCompID(eGearComponent.FireMode);
            GearCategoryDataBlock categoryData = GameDataBlockBase<GearCategoryDataBlock>.GetBlock(m_GearModel.GearIDRange.GetCompID(eGearComponent.Category));

            uint archetypeDBId = currentFireMode switch
            {
                eWeaponFireMode.Semi => categoryData.SemiArchetype,
                eWeaponFireMode.Burst => categoryData.BurstArchetype,
                eWeaponFireMode.Auto => categoryData.AutoArchetype,
                eWeaponFireMode.SemiBurst => categoryData.SemiBurstArchetype,
                _ => categoryData.SemiArchetype,
            };

            m_Archetype = GameDataBlockBase<ArchetypeDataBlock>.GetBlock(archetypeDBId);
        }
    }
}
