/*
 * Boots the plugin: on load it applies Harmony patches, registers the mod's component types with
 * the IL2CPP runtime and starts networking, then hands the rest to GTFO.API asset callbacks. When
 * the API implementation is ready, it creates one GameObject per manager and loads weapon data.
 * Once startup assets are loaded, it grafts extra collider prefabs onto the player damage rig and
 * adds an invisible damage sphere to the sentry gun prefab. Type registration has to come first
 * because both callbacks add injected components.
 */
using System;
using BepInEx;
using HarmonyLib;
using BepInEx.Unity.IL2CPP;
using GTFO.API;
using UnityEngine;
using GTFOGlobalOffensive.Managers;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Injection;
using GTFOGlobalOffensive.GameModes;

namespace GTFOGlobalOffensive
{
    [BepInPlugin("com.ixlevel.gsgocore", "GSGOCore", "1.0.0")]
    public class EntryPoint : BasePlugin
    {
        public static ScoreManager s_ScoreManager;
        private Harmony m_Harmony;

        public override void Load()
        {
            // Uses the same string as the plugin GUID; PatchAll with no argument scans this
            // assembly for [HarmonyPatch] classes.
            m_Harmony = new Harmony("com.ixlevel.gsgocore");
            m_Harmony.PatchAll();
            // Harmony applies only the last of the two [HarmonyPatch] targets on the scoring prefix, so BulletDamage gets it here.
            m_Harmony.Patch(AccessTools.Method(typeof(Dam_PlayerDamageLimb), nameof(Dam_PlayerDamageLimb.BulletDamage)), prefix: new HarmonyMethod(typeof(Patch), nameof(Patch.Dam_PlayerDamageLimb_Damage)));
            L.Verbose("Applied all patches!");
            // Registration runs before the AssetAPI handlers are subscribed below, so every later
            // AddComponent of these types finds them already registered.
            RegisterTypes();

            AssetAPI.OnImplReady += SetupManagers;
            AssetAPI.OnStartupAssetsLoaded += SetupAdvHitbox;
            // Runs directly in Load rather than in an asset callback, so it is set up before any
            // manager object exists.
            NetworkManager.Setup();
        }

        // Register types for Il2Cpp
        public void RegisterTypes()
        {
            ClassInjector.RegisterTypeInIl2Cpp<PVPGameplayManager>();
            ClassInjector.RegisterTypeInIl2Cpp<GameRuleManager>();
            ClassInjector.RegisterTypeInIl2Cpp<ScoreManager>();
            ClassInjector.RegisterTypeInIl2Cpp<CustomItems.PickupWeapon>();
            ClassInjector.RegisterTypeInIl2Cpp<LevelGen.WeaponPickupMarker>();
            ClassInjector.RegisterTypeInIl2Cpp<ItemSpawningManager>();
            ClassInjector.RegisterTypeInIl2Cpp<CustomDataManager>();
            // Declaring IDamageable lets IL2CPP-side code treat the sentry's damage component as a
            // damageable target.
            ClassInjector.RegisterTypeInIl2Cpp<SentryGunDamage>(new RegisterTypeOptions
            {
                Interfaces = new Type[] { typeof(IDamageable) },
            });
        }

        /// <summary>
        /// Each manager gets its own named root GameObject. CustomDataManager.Initialize is called
        /// only after its component exists, and weapons load only after Initialize returns.
        /// </summary>
        public void SetupManagers()
        {
            //Main Managers
            new GameObject("PVPGameplayManager").AddComponent<PVPGameplayManager>();
            new GameObject("GameRuleManager").AddComponent<GameRuleManager>();
            new GameObject("ScoreManager").AddComponent<ScoreManager>();

            //Item Spawning & Data Manager
            new GameObject("ItemSpawningManager").AddComponent<ItemSpawningManager>();
            new GameObject("CustomDataManager").AddComponent<CustomDataManager>();

            CustomDataManager.Initialize();

            OnCustomDataLoaded();
        }

        public void OnCustomDataLoaded()
        {
            ItemSpawningManager.LoadWeapons();
        }

        public void SetupAdvHitbox()
        {
            GameObject originalDamageCollider = null!;
            // FindObjectsOfTypeAll also returns inactive and asset objects; if several are named
            // DamageColl_OLD, the last one enumerated is kept.
            foreach (UnityEngine.Object root in Resources.FindObjectsOfTypeAll(Il2CppType.Of<GameObject>()))
            {
                if (root.name != "DamageColl_OLD") continue;
                originalDamageCollider = root.TryCast<GameObject>();
            }
            // Without that rig nothing is grafted, and the sentry sphere and layer change below
            // are skipped as well.
            if (originalDamageCollider == null) return;

            // Each collider prefab is instantiated as a child of the matching bone, found by a
            // path relative to the rig root, so it follows that bone's transform.
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/HeadCol.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/Neck/Head"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/HipCol.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/Spine1Col.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/Spine1"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/Spine2Col.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/Spine1/Spine2"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/LeftLowerArmCol.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/LeftShoulder/LeftUpperArm/LeftLowerArm"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/LeftUpperArmCol.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/LeftShoulder/LeftUpperArm"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/LeftLowerLegCol.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/LeftUpperLeg/LeftLowerLeg"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/LeftUpperLegCol.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/LeftUpperLeg"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/RightLowerArmCol.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/RightShoulder/RightUpperArm/RightLowerArm"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/RightUpperArmCol.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/RightShoulder/RightUpperArm"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/RightLowerLegCol.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/RightUpperLeg/RightLowerLeg"));
            GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>($"Assets/AssetBundles/AdvPlayerHitbox/RightUpperLegCol.prefab"), originalDamageCollider.transform.Find($"PlayerCharacter_rig/Root/Hip/RightUpperLeg"));

            // This changes the loaded prefab rather than a scene instance, so sentries spawned
            // from it carry the damage sphere.
            GameObject sentryGunRoot = AssetAPI.GetLoadedAsset<GameObject>("ASSETS/ASSETPREFABS/ITEMS/TOOLS/SENTRYGUN/SENTRYGUNINSTANCE.PREFAB");
            var damageObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            damageObj.name = "Damage";
            damageObj.transform.parent = sentryGunRoot.transform;
            // Hides only the mesh; the collider that CreatePrimitive adds stays active and can
            // still be hit.
            damageObj.GetComponent<UnityEngine.Renderer>().enabled = false;
            damageObj.transform.localPosition = new Vector3(0, 0, -0.1f);
            // The primitive sphere is 1 unit across, so this gives a 0.75-unit hit sphere centred
            // 0.1 units behind the prefab origin along local z.
            damageObj.transform.localScale = Vector3.one * 0.75f;
            damageObj.AddComponent<SentryGunDamage>();

            // Passing false turns collision back on between these two layers.
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerSynced"), LayerMask.NameToLayer("GlueGunProjectile"), false);
        }
    }
}
