/*
 * Spawn point for a weapon pickup. Build rolls one of three tiers, places the pickup prefab under
 * the marker and hands it random gear from that tier's list. The tier stays fixed for the marker,
 * and each Reset, also run by RespawnWeapon after its delay, picks new gear from the same tier.
 */
using System.Collections.Generic;
using UnityEngine;
using GTFO.API;
using GTFOGlobalOffensive.CustomItems;
using GTFOGlobalOffensive.Managers;
using Gear;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Injection;
using System;
using System.Collections;

namespace GTFOGlobalOffensive.LevelGen
{
    public class WeaponPickupMarker : MonoBehaviour
    {
        public PickupWeapon Weapon;
        /// <summary>
        /// Colours for the three tiers, in enum order.
        /// </summary>
        public static Color s_WeakColor = new Color(0, 0.65f, 0.65f, 1);
        public static Color s_StandardColor = new Color(0, 1, 0, 1);
        public static Color s_PowerColor = new Color(1, 0.8f, 0, 1);
        public enum eWeaponType { Weak, Standard, Power }
        eWeaponType m_WeaponType;
        System.Random m_Rand = new System.Random();

        public WeaponPickupMarker(System.IntPtr value) : base(value) { }

        public void Build(int index)
        {
            // Next(3) gives 0 to 2, covering exactly the three tier values; this is the only place
            // the tier is set.
            m_WeaponType = (eWeaponType)m_Rand.Next(3);

            var prefab = AssetAPI.GetLoadedAsset<GameObject>("Assets/AssetBundles/pvpcontent/LG_PickupWeapon.prefab");
            Weapon = Instantiate(prefab, transform).GetComponent<PickupWeapon>();

            Weapon.SpawnPoint = this;
            // The index goes into every sync packet the pickup sends.
            Weapon.Index = index;

            Weapon.Setup(GetRandomGear());
        }

        public void Reset()
        {
            Weapon.RebuildWeapon(GetRandomGear());
        }

        public GearIDRange GetRandomGear()
        {
            List<GearIDRange> validGear;
            switch (m_WeaponType)
            {
                case eWeaponType.Weak: validGear = ItemSpawningManager.WeakWeapons; break;
                case eWeaponType.Standard: validGear = ItemSpawningManager.StandardWeapons; break;
                case eWeaponType.Power: validGear = ItemSpawningManager.PowerWeapons; break;
                default: validGear = ItemSpawningManager.WeakWeapons; break;
            }
            // Any gear in the tier's list is equally likely, and an empty list makes this index
            // out of range.
            return validGear[m_Rand.Next(validGear.Count)];
        }

        /// <summary>
        /// Runs as a coroutine on the marker, so the wait and the reroll continue even after the
        /// pickup's model is cleared.
        /// </summary>
        public IEnumerator RespawnWeapon(float delay)
        {
            yield return new WaitForSeconds(delay);
            Reset();
        }
    }
}
