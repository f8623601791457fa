// The host's part: what the BepInEx loader and the game do around the plug-in. It loads the plug-in, registers the
// placeholder assets and the datablocks, raises the asset events, builds the arena, spawns players, starts the expedition,
// runs warden events, delivers network events from other clients and ticks the clock.
using System;
using System.Linq;
using System.Reflection;
using Agents;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Enemies;
using GameData;
using GTFO.API;
using LevelGeneration;
using Player;
using SNetwork;
using UnityEngine;

namespace Stubs
{
    public static class Host
    {
        /// <summary>The twelve hitbox bones under PlayerCharacter_rig/Root; each prefab is named after its bone.</summary>
        public static readonly string[] Bones =
        {
            "Hip/Spine1/Spine2/Spine3/Neck/Head", "Hip", "Hip/Spine1", "Hip/Spine1/Spine2",
            "Hip/Spine1/Spine2/Spine3/LeftShoulder/LeftUpperArm/LeftLowerArm", "Hip/Spine1/Spine2/Spine3/LeftShoulder/LeftUpperArm",
            "Hip/LeftUpperLeg/LeftLowerLeg", "Hip/LeftUpperLeg",
            "Hip/Spine1/Spine2/Spine3/RightShoulder/RightUpperArm/RightLowerArm", "Hip/Spine1/Spine2/Spine3/RightShoulder/RightUpperArm",
            "Hip/RightUpperLeg/RightLowerLeg", "Hip/RightUpperLeg",
        };

        /// <summary>The twelve limbs (c_*) of a player's rig, one by each bone but Spine2, whose limb sits on Spine3.</summary>
        public static readonly string[] Limbs = Bones.Select(b => b.EndsWith("Spine2") ? b + "/Spine3/c_Spine3" : b + "/c_" + (b == "Hip" ? "Hips" : b.Split('/').Last())).ToArray();

        /// <summary>The game's starting pistol, which every player spawns holding.</summary>
        private const string StarterGear = "{\"Packet\":{\"Comps\":{\"a\":{\"c\":2,\"v\":8},\"b\":{\"c\":3,\"v\":108}},\"publicName\":{\"data\":\"Starter Pistol\"}}}";
        public const string SentryPrefab = "ASSETS/ASSETPREFABS/ITEMS/TOOLS/SENTRYGUN/SENTRYGUNINSTANCE.PREFAB";
        public const string TripminePrefab = "Assets/AssetPrefabs/FX_Effects/FX_Tripmine.prefab";

        private static int s_StartSerial;
        public static BasePlugin Plugin { get; private set; }
        public static Assembly PluginAssembly => Plugin.GetType().Assembly;
        public static GameObject DamageCollider { get; private set; }
        public static LG_Dimension Arena { get; private set; }

        /// <summary>Loads and starts the plug-in once per run, as the loader and the game's start-up do.</summary>
        public static void Start()
        {
            if (Plugin != null) return;
            RegisterDataBlocks();
            var pluginType = Assembly.Load("GSGOCore").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            Plugin = (BasePlugin)Activator.CreateInstance(pluginType);
            Plugin.Load();

            new LayerManager().Setup();
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerSynced"), LayerMask.NameToLayer("GlueGunProjectile"), true);
            BuildGui();
            RegisterAssets();
            AssetAPI.RaiseImplReady();
            AssetAPI.RaiseStartupAssetsLoaded();
            s_StartSerial = GameObject.s_Serial;
        }

        private static void RegisterDataBlocks()
        {
            PlayerDataBlock.AddBlock(new PlayerDataBlock { persistentID = 1, friendlyFireMulti = 1f });
            foreach (var (id, slot) in new[] { (108u, InventorySlot.GearStandard), (109u, InventorySlot.GearStandard), (112u, InventorySlot.GearSpecial) })
                ItemDataBlock.AddBlock(new ItemDataBlock { persistentID = id, inventorySlot = slot });
            foreach (var (id, a) in new[] { (8u, new uint[] { 1, 1, 1, 1 }), (9u, new uint[] { 2, 3, 4, 3 }), (12u, new uint[] { 5, 5, 5, 6 }) })
                GearCategoryDataBlock.AddBlock(new GearCategoryDataBlock { persistentID = id, SemiArchetype = a[0], BurstArchetype = a[1], AutoArchetype = a[2], SemiBurstArchetype = a[3] });
            foreach (var (id, clip) in new[] { (1u, 12), (2u, 30), (3u, 24), (4u, 36), (5u, 8), (6u, 5) })
                ArchetypeDataBlock.AddBlock(new ArchetypeDataBlock { persistentID = id, DefaultClipSize = clip });
            DimensionDataBlock.AddBlock(new DimensionDataBlock { persistentID = 1, DimensionData = new DimensionData { DimensionFogData = 42 } });
            RundownManager.ActiveExpedition.DimensionDatas.Add(new ExpeditionDimensionData { DimensionData = 1 });
        }

        private static GameObject Asset(string path, string name)
        {
            var asset = new GameObject(name) { m_IsAsset = true };
            if (path != null) AssetAPI.s_Assets[path] = asset;
            return asset;
        }

        private static Transform MakePath(Transform root, string path)
        {
            foreach (var part in path.Split('/'))
            {
                var next = root.FindChild(part);
                if (next == null)
                {
                    next = new GameObject(part).transform;
                    next.parent = root;
                    next.localPosition = new Vector3(0, 0.15f, 0);
                }
                root = next;
            }
            return root;
        }

        private static void SetReference(Component component, string field, object value)
        {
            var reference = component.GetType().GetField(field).GetValue(component);
            reference.GetType().GetProperty("Value").SetValue(reference, value);
        }

        /// <summary>The game's hitbox template and sentry, the project's blank hitbox and pickup prefabs, and the mine effect.</summary>
        private static void RegisterAssets()
        {
            DamageCollider = Asset(null, "DamageColl_OLD");
            foreach (var bone in Bones)
            {
                MakePath(DamageCollider.transform, "PlayerCharacter_rig/Root/" + bone);
                Asset($"Assets/AssetBundles/AdvPlayerHitbox/{bone.Split('/').Last()}Col.prefab", bone.Split('/').Last() + "Col");
            }

            var sentry = Asset(SentryPrefab, "SentryGunInstance");
            sentry.AddComponent<SentryGunInstance>();
            sentry.AddComponent<SentryGunInstance_Detection>();
            sentry.AddComponent<SentryGunInstance_ScannerVisuals_Plane>();

            MineDeployerInstance_Detonate_Explosive.s_explosionPool = FX_EffectSystem.FX_Manager.GetEffectPool(Asset(TripminePrefab, "FX_Tripmine"));

            var pickup = Asset("Assets/AssetBundles/pvpcontent/LG_PickupWeapon.prefab", "LG_PickupWeapon");
            var weapon = pickup.AddComponent(PluginAssembly.GetType("GTFOGlobalOffensive.CustomItems.PickupWeapon"));
            var modelRoot = new GameObject("GearModelRoot");
            modelRoot.transform.parent = pickup.transform;
            SetReference(weapon, "rf_m_Interaction", pickup.CreateChildWithComponent<Interact_Timed>("Interaction"));
            SetReference(weapon, "rf_m_GearModel", modelRoot.CreateChildWithComponent<Gear.GearPartHolder>("GearParts"));
            SetReference(weapon, "rf_m_GearModelRoot", modelRoot);
        }

        private static void BuildGui()
        {
            var gui = new GameObject("GUI");
            GuiManager.PlayerLayer.m_wardenObjective.m_header = gui.AddComponent<TextMeshPro>();
            var log = GuiManager.PlayerLayer.m_gameEventLog = gui.AddComponent<PUI_GameEventLog>();
            log.m_logItemPrefab = Asset(null, "PUI_GameEventLog_Item");
            log.m_logItemPrefab.AddComponent<PUI_GameEventLog_Item>();
            log.m_logItemPrefab.CreateChildWithComponent<TextMeshPro>("text");
            log.Setup();
        }

        /// <summary>Clears the previous level and its players, then builds dimension 1 with spawn points and pickup markers.</summary>
        public static LG_Dimension NewLevel(bool isMaster = true, int seed = 7, int spawnPoints = 4, int pickupMarkers = 3)
        {
            foreach (var player in PlayerManager.PlayerAgentsInLevel.ToList()) player.OnDespawn();
            foreach (var go in GameObject.s_Scene.Where(go => go.m_Serial > s_StartSerial && go.transform.parent == null).ToList()) UnityEngine.Object.Destroy(go);
            MonoBehaviour.StopEveryRoutine();
            PlayerBackpackManager.s_Backpacks.Clear();
            NetworkAPI.Sent.Clear();
            SNet.IsMaster = isMaster;
            Builder.SessionSeedRandom.m_seed = seed;

            var floor = LG_LevelBuilder.Current.m_currentFloor = new LG_Floor();
            Arena = new GameObject("Dimension_1").AddComponent<LG_Dimension>();
            floor.m_dimensions.Add(new LevelGeneration.Dimension { DimensionIndex = eDimensionIndex.Reality });
            floor.m_dimensions.Add(new LevelGeneration.Dimension { DimensionIndex = eDimensionIndex.Dimension_1, DimensionLevel = Arena });
            for (int i = 0; i < spawnPoints; i++)
            {
                Arena.m_spawnPoints.Add(MakePath(Arena.transform, "SpawnPoint_" + i));
                Arena.m_spawnPoints[i].localPosition = new Vector3(10 * i, 0, 0);
            }
            for (int i = 0; i < pickupMarkers; i++)
                MakePath(Arena.transform, "PickupMarker_" + i).gameObject.AddComponent(PluginAssembly.GetType("GTFOGlobalOffensive.LevelGen.WeaponPickupMarker"));
            return Arena;
        }

        /// <summary>Spawns a player at a position in dimension 1, with its rig copied from the hitbox template and its twelve limbs.</summary>
        public static PlayerAgent SpawnPlayer(int characterID, string nickName, bool isLocal, Vector3 position, bool isBot = false)
        {
            var go = new GameObject("PlayerAgent_" + characterID);
            go.transform.position = position;
            var agent = isLocal ? go.AddComponent<LocalPlayerAgent>() : go.AddComponent<PlayerAgent>();
            go.AddComponent<PlayerSyncModelData>();
            agent.Owner = new SNet_Player { NickName = nickName, IsBot = isBot };
            agent.IsLocallyOwned = isLocal;
            agent.Damage = isLocal ? go.AddComponent<Dam_PlayerDamageLocal>() : go.AddComponent<Dam_PlayerDamageBase>();
            agent.Damage.Owner = agent;
            agent.Damage.m_playerData = PlayerDataBlock.GetBlock(1);
            agent.Locomotion = new PlayerLocomotion(agent);
            agent.Sync = new PlayerSync(agent);
            agent.m_dimension = LG_LevelBuilder.Current.m_currentFloor.m_dimensions[1];
            agent.m_dimensionIndex = eDimensionIndex.Dimension_1;
            GuiManager.Current.m_navMarkerLayer.m_markers.Add(agent.NavMarker.m_marker);

            UnityEngine.Object.Instantiate(DamageCollider.transform.Find("PlayerCharacter_rig").gameObject, go.transform).name = "PlayerCharacter_rig";
            foreach (var path in Limbs)
            {
                var limb = MakePath(go.transform, "PlayerCharacter_rig/Root/" + path).gameObject;
                limb.layer = LayerMask.NameToLayer("PlayerSynced");
                limb.AddComponent<Collider>().radius = 0.2f;
                limb.AddComponent<Dam_PlayerDamageLimb>().m_base = agent.Damage;
            }

            PlayerBackpackManager.GetBackpack(agent.Owner).SpawnAndEquipGearAsync(InventorySlot.GearStandard, new Gear.GearIDRange(StarterGear), null);
            agent.Sync.WantsToWieldSlot(InventorySlot.GearStandard);
            PlayerManager.PlayerAgentsInLevel.Add(agent);
            if (isLocal) PlayerManager.s_LocalPlayer = agent;
            agent.Setup(characterID);
            return agent;
        }

        /// <summary>Places a sentry built from the sentry prefab, as the game does when one is deployed.</summary>
        public static SentryGunInstance SpawnSentry(Vector3 position)
        {
            var sentry = UnityEngine.Object.Instantiate(AssetAPI.GetLoadedAsset<GameObject>(SentryPrefab)).GetComponent<SentryGunInstance>();
            sentry.transform.position = position;
            sentry.GetComponent<SentryGunInstance_Detection>().Setup();
            sentry.GetComponent<SentryGunInstance_ScannerVisuals_Plane>().Setup();
            sentry.OnGearSpawnComplete();
            return sentry;
        }

        public static void StartExpedition() => WardenObjectiveManager.OnLocalPlayerStartExpedition();

        public static void RunWardenEvent(int type, float delay = 0)
        {
            var events = new Il2CppSystem.Collections.Generic.List<WardenObjectiveEventData>
            {
                new WardenObjectiveEventData { Type = (eWardenObjectiveEventType)type, Delay = delay },
            };
            WardenObjectiveManager.CheckAndExecuteEventsOnTrigger(events, eWardenObjectiveEventTrigger.None, true);
        }

        /// <summary>An event that another client sent reaches the handler registered under its name.</summary>
        public static void Receive<T>(string name, T payload, ulong sender = 1) => NetworkAPI.Receive(sender, name, payload);

        /// <summary>Advances the clock frame by frame: coroutines resume and live enemies update.</summary>
        public static void Tick(float seconds)
        {
            // Each frame advances the clock, resumes coroutines that are due and updates live
            // enemy agents; unlike Unity, no Update, LateUpdate or FixedUpdate method of any other
            // component is called. For example, Tick(1f) at the 0.1 s step runs 10 frames.
            for (int frames = (int)Math.Round(seconds / Time.deltaTime); frames > 0; frames--)
            {
                MonoBehaviour.s_Frame++;
                Time.time = MonoBehaviour.s_Frame * Time.deltaTime;
                MonoBehaviour.StepAll();
                foreach (var enemy in UnityEngine.Object.FindObjectsOfType<EnemyAgent>()) enemy.UpdateEnemyAgent();
            }
        }
    }
}
