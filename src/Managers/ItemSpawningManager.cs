/*
 * Turns the loaded weapon datablocks into three static tier lists of GearIDRange objects, one per
 * pickup tier. When an expedition starts, it also indexes every WeaponPickupMarker found under the
 * arena dimension. Awake publishes the instance as Current and subscribes SetupWeaponPickupMarkers
 * to the expedition-start event. The setup method numbers markers by their position in
 * GetComponentsInChildren and builds each one with that number. NetworkManager.SyncPickupWeapon
 * uses the same number to find a marker.
 */
using GTFOGlobalOffensive.CustomData;
using GTFOGlobalOffensive.CustomItems;
using GTFOGlobalOffensive.LevelGen;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace GTFOGlobalOffensive.Managers
{
    public class ItemSpawningManager : MonoBehaviour
    {
        public ItemSpawningManager(System.IntPtr value) : base(value)
        {

        }
        public static ItemSpawningManager Current;

        /// <summary>
        /// The key is the marker's position in the child search, and it is the same value passed to
        /// Build.
        /// </summary>
        public Dictionary<int, WeaponPickupMarker> WeaponPickupMarkers { get; set; } = new Dictionary<int, WeaponPickupMarker>();

        public static List<Gear.GearIDRange> WeakWeapons = new List<Gear.GearIDRange>();
        public static List<Gear.GearIDRange> StandardWeapons = new List<Gear.GearIDRange>();
        public static List<Gear.GearIDRange> PowerWeapons = new List<Gear.GearIDRange>();

        /// <summary>
        /// Iterates each custom weapon spawn data and adds the processed gear to its assigned pickup slot list. 
        /// </summary>
        public static void LoadWeapons()
        {
            // This depends on CustomDataManager having filled s_AllBlocks. The tier lists are
            // never cleared, so a second call appends every weapon again. Entries whose tier
            // matches none of the three cases are skipped.
            foreach (var item in CustomDatablockBase<LevelSpawnedWeaponDatablock>.s_AllBlocks)
            {
                switch (item.WeaponTier)
                {
                    case WeaponPickupMarker.eWeaponType.Weak:
                        WeakWeapons.Add((new Gear.GearIDRange(item.GearJson)));
                        break;
                    case WeaponPickupMarker.eWeaponType.Standard:
                        StandardWeapons.Add((new Gear.GearIDRange(item.GearJson)));
                        break;
                    case WeaponPickupMarker.eWeaponType.Power:
                        PowerWeapons.Add((new Gear.GearIDRange(item.GearJson)));
                        break;
                }
            }
        }

        public void Awake()
        {
            Current = this;
            // The subscription is never removed, so the handler runs on every expedition start for
            // the life of this component.
            Patch.a_OnExpeditionStart += SetupWeaponPickupMarkers;
        }

        public void SetupWeaponPickupMarkers()
        {
            Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppArrayBase<WeaponPickupMarker> CustomMarkerTemp = PVPGameplayManager.Current.Arena.GetComponentsInChildren<WeaponPickupMarker>();

            for (int i = 0; i < CustomMarkerTemp.Count; i++)
            {
                // The indexer overwrites any entry already stored at that key instead of throwing,
                // so running setup again for a new expedition reuses the same keys.
                WeaponPickupMarkers[i] = CustomMarkerTemp[i];
                CustomMarkerTemp[i].Build(i);
            }
        }
    }
}
