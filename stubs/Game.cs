// Stand-in for the game's global-namespace classes and small namespaces (GUI, AK, Localization, AssetShards, FX_EffectSystem):
// damage, sentries, mines, glue, warden events, GUI, sound and noise. GUI, sound, FX and noise only record what they are asked.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Agents;
using GameData;
using Gear;
using GUI;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Player;
using UnityEngine;

/// <summary>
/// This stub has two dimensions. The game's eDimensionIndex has more.
/// </summary>
public enum eDimensionIndex { Reality, Dimension_1 }
public enum DamageNoiseLevel { None }
public enum AgentModifier { ExplosiveResistance }
public enum NM_NoiseType { Detectable }
public enum eGameEventChatLogType { Extraction }
public enum eGearIconType { Icon }

public class AIG_CourseNode { }
public class NavMarker { }
public interface INM_NoiseMaker { }

public class Dam_PlayerDamageBase : MonoBehaviour
{
    public PlayerAgent Owner { get; internal set; }
    public float HealthMax { get; internal set; } = 25f;
    public float Health { get; internal set; } = 25f;
    public PlayerDataBlock m_playerData { get; internal set; }
    public float m_stickyTimer { get; private set; }
    public uint TempSearchID { get; set; }

    /// <summary>Lowers health; at 0 or below the owner is downed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnIncomingDamage(float damage, Agent source)
    {
        Health = Math.Max(0, Health - damage);
        if (Health <= 0 && Owner.Locomotion.m_currentStateEnum != PlayerLocomotion.PLOC_State.Downed)
            Owner.Locomotion.ChangeState(PlayerLocomotion.PLOC_State.Downed);
    }

    public void AddHealth(float health, Agent source) => Health = Math.Min(HealthMax, Health + health);
    public void StickyDamage(float dam, float stickyTime) => m_stickyTimer = stickyTime;
}

public class Dam_PlayerDamageLocal : Dam_PlayerDamageBase
{
    public (float Damage, bool CameraShake) LastHitreact { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hitreact(float damage, bool triggerCameraShake) => LastHitreact = (damage, triggerCameraShake);
}

public class Dam_PlayerDamageLimb : MonoBehaviour
{
    public float m_damageMultiplier = 1f;
    public Dam_PlayerDamageBase m_base;

    public Agent GetBaseAgent() => m_base.Owner;
    public Vector3 DamageTargetPos => transform.position;
    public IDamageable GetBaseDamagable() => new(m_base.Pointer);
    public void GlueDamage(float glueAmount) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BulletDamage(float dam, Agent sourceAgent, Vector3 position, Vector3 direction, Vector3 normal, bool allowDirectionalBonus = false, float staggerMulti = 1f, float precisionMulti = 1f) =>
        ReceiveDamage(dam, sourceAgent);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MeleeDamage(float dam, Agent sourceAgent, Vector3 position, Vector3 direction, float staggerMulti = 1f, float precisionMulti = 1f, float environmentMulti = 1f) =>
        ReceiveDamage(dam, sourceAgent);

    private void ReceiveDamage(float dam, Agent sourceAgent)
    {
        float damage = dam * m_damageMultiplier * m_base.m_playerData.friendlyFireMulti;
        (m_base as Dam_PlayerDamageLocal)?.Hitreact(damage, true);
        m_base.OnIncomingDamage(damage, sourceAgent);
    }
}

/// <summary>An Il2Cpp interface over the object at a pointer: each member calls that object's member of the same name.</summary>
public class IDamageable : Il2CppObjectBase
{
    public IDamageable(IntPtr pointer) : base(pointer) { }

    private object Target => FromPointer(Pointer);
    private PropertyInfo Property(string name) => Target.GetType().GetProperty(name);
    private object Call(string name, params object[] args) => Target.GetType().GetMethod(name).Invoke(Target, args);

    public uint TempSearchID { get => (uint)Property(nameof(TempSearchID)).GetValue(Target); set => Property(nameof(TempSearchID)).SetValue(Target, value); }
    public Vector3 DamageTargetPos => (Vector3)Property(nameof(DamageTargetPos)).GetValue(Target);
    public IDamageable GetBaseDamagable() => (IDamageable)Call(nameof(GetBaseDamagable));
    public void GlueDamage(float glueAmount) => Call(nameof(GlueDamage), glueAmount);

    public void BulletDamage(float dam, Agent sourceAgent, Vector3 position, Vector3 direction, Vector3 normal, bool allowDirectionalBonus, float staggerMulti, float precisionMulti) =>
        Call(nameof(BulletDamage), dam, sourceAgent, position, direction, normal, allowDirectionalBonus, staggerMulti, precisionMulti);
}

public static class DamageUtil
{
    public static Il2CppReferenceArray<Collider> s_tempColliders { get; } = new(64);
    public static uint SearchID { get; private set; }
    public static void IncrementSearchID() => SearchID++;
}

public class GuiManager
{
    public static GuiManager Current { get; } = new();
    public static PlayerGuiLayer PlayerLayer => Current.m_playerLayer;
    public static CrosshairGuiLayer CrosshairLayer { get; } = new();
    public PlayerGuiLayer m_playerLayer { get; } = new();
    public NavMarkerLayer m_navMarkerLayer { get; } = new();
}

public class PlayerGuiLayer
{
    public PUI_GameEventLog m_gameEventLog { get; internal set; }
    public PUI_WardenObjective m_wardenObjective { get; } = new();
}

public class PUI_WardenObjective
{
    public TextMeshPro m_header { get; internal set; }
    public string m_items { get; private set; }
    public void SetItems(string items) => m_items = items;
}

public class TextMeshPro : Component
{
    public string text { get; private set; }
    public void SetText(string value) => text = value;
}

public class NavMarkerLayer
{
    public List<NavMarker> m_markers { get; } = new();
    public void RemoveMarker(NavMarker marker) => m_markers.Remove(marker);
}

public class PUI_GameEventLog : MonoBehaviour
{
    public float m_logItemHeight = 24;
    public int m_limitNRLines = 1;
    public GameObject m_logItemPrefab;
    public List<PUI_GameEventLog_Item> m_logItems { get; } = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup() { }

    /// <summary>Adds a copy of the item template with this text; the oldest items past the line limit go.</summary>
    public void AddLogItem(string text, eGameEventChatLogType type)
    {
        var item = Instantiate(m_logItemPrefab, transform);
        item.transform.FindChild("text").GetComponent<TextMeshPro>().SetText(text);
        m_logItems.Add(item.GetComponent<PUI_GameEventLog_Item>());
        while (m_logItems.Count > m_limitNRLines)
        {
            Destroy(m_logItems[0].gameObject);
            m_logItems.RemoveAt(0);
        }
    }
}

public class PUI_GameEventLog_Item : MonoBehaviour
{
    public float m_alphaScale = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetAlphaScale(float s) => m_alphaScale = s;
}

public static class GearIconRendering
{
    public static void SetSpriteTexture(uint checksum, SpriteRenderer renderer, RenderTexture texture) => renderer.sprite = texture;
}

public static class PlayerVoiceManager
{
    public static List<(int CharacterID, uint EventID)> Said { get; } = new();
    public static void WantToSay(int characterID, uint eventID) => Said.Add((characterID, eventID));
}

public static class CellSound
{
    public static List<(uint EventID, Vector3 Position)> Posted { get; } = new();
    public static void Post(uint eventID, Vector3 position) => Posted.Add((eventID, position));
}

public static class EnvironmentStateManager
{
    public static (uint FogData, float Duration, eDimensionIndex Dimension)? LastFogTransition { get; set; }
    public static void AttemptStartFogTransition(uint fogData, float duration, eDimensionIndex dimension) => LastFogTransition = (fogData, duration, dimension);
}

public static class RundownManager { public static ExpeditionInTierData ActiveExpedition { get; } = new(); }
public class ExpeditionInTierData { public List<ExpeditionDimensionData> DimensionDatas { get; } = new(); }
public class ExpeditionDimensionData { public uint DimensionData { get; set; } }

public class WardenObjectiveManager
{
    public static List<string> ShownIntel { get; } = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void OnLocalPlayerStartExpedition() { }

    /// <summary>Runs each event whose trigger matches, or every event when ignoreTrigger, as its own coroutine.</summary>
    public static void CheckAndExecuteEventsOnTrigger(Il2CppSystem.Collections.Generic.List<WardenObjectiveEventData> events, eWardenObjectiveEventTrigger trigger, bool ignoreTrigger)
    {
        foreach (var e in events)
            if (ignoreTrigger || e.Trigger == trigger) MonoBehaviour.Run(null, new _ExcecuteEvent_d__148 { eData = e });
    }

    public sealed class _ExcecuteEvent_d__148 : System.Collections.IEnumerator
    {
        public int __1__state;
        public WardenObjectiveEventData eData;
        public object Current { get; private set; }
        public void Reset() { }

        /// <summary>Waits the event's Delay, carries it out and ends with state -1. Types from 5000 up do nothing here.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool MoveNext()
        {
            if (__1__state == 0)
            {
                __1__state = 1;
                Current = new WaitForSeconds(eData.Delay);
                return true;
            }
            if (__1__state != 1) return false;
            if (eData.Type == eWardenObjectiveEventType.None)
            {
                if (eData.WardenIntel != null) ShownIntel.Add(eData.WardenIntel.UntranslatedText);
                if (eData.SoundID != 0) CellSound.Post(eData.SoundID, Vector3.zero);
            }
            else if (eData.Type == eWardenObjectiveEventType.SetFogSettings)
                EnvironmentStateManager.AttemptStartFogTransition(eData.FogSetting, eData.FogTransitionDuration, eData.DimensionIndex);
            __1__state = -1;
            return false;
        }
    }
}

public class LayerManager
{
    public static int MASK_MELEE_ATTACK_TARGETS_WITH_STATIC;
    public static int MASK_GLUEGUN_TARGETS;
    public static int MASK_STICKY_MINE_TARGETS;
    public static int MASK_ENEMY_DAMAGABLE;

    public int GetMask(string[] layerNames)
    {
        int mask = 0;
        foreach (var name in layerNames) mask |= 1 << LayerMask.NameToLayer(name);
        return mask;
    }

    /// <summary>The game's own masks, which leave players out.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup()
    {
        MASK_MELEE_ATTACK_TARGETS_WITH_STATIC = GetMask(new[] { "EnemyDamagable", "Dynamic", "Default_NoGraph", "Default", "Default_BlockGraph", "EnemyDead" });
        MASK_GLUEGUN_TARGETS = GetMask(new[] { "Default", "Default_NoGraph", "Default_BlockGraph", "EnemyDamagable", "ProjectileBlocker", "Dynamic", "Debris" });
        MASK_STICKY_MINE_TARGETS = GetMask(new[] { "EnemyDamagable", "Default", "Default_NoGraph", "Default_BlockGraph", "Dynamic" });
        MASK_ENEMY_DAMAGABLE = GetMask(new[] { "EnemyDamagable" });
    }
}

public class SentryGunInstance : MonoBehaviour
{
    public ItemReplicator Replicator { get; private set; }
    public void Awake() => Replicator = new ItemReplicator { m_Item = gameObject };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnGearSpawnComplete() { }
}

public class SentryGunInstance_Detection : MonoBehaviour
{
    public bool m_targetPlayers;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup() { }
}

public class SentryGunInstance_ScannerVisuals_Plane : MonoBehaviour
{
    public Color m_scanningColor = new(0, 0.6f, 1, 1);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup() { }
}

public class SentryGunPlacementIndicator : MonoBehaviour
{
    public Il2CppReferenceArray<Transform> m_raycastCorners = new(4);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetVisible() { }
}

public class ItemReplicator { internal GameObject m_Item; }

public static class ItemReplicationManager
{
    public static void DeSpawn(ItemReplicator replicator) => UnityEngine.Object.Destroy(replicator.m_Item);
}

public class Item : MonoBehaviour { }

public class ItemEquippable : Item
{
    private int m_Clip;
    public GearIDRange GearIDRange { get; internal set; }
    public int GetCurrentClip() => m_Clip;
    public void SetCurrentClip(int clip) => m_Clip = clip;

    /// <summary>The clip size of the archetype that the gear's category gives its fire mode.</summary>
    public int GetMaxClip()
    {
        var category = GearCategoryDataBlock.GetBlock(GearIDRange.GetCompID(eGearComponent.Category));
        uint archetype = (eWeaponFireMode)GearIDRange.GetCompID(eGearComponent.FireMode) switch
        {
            eWeaponFireMode.Burst => category.BurstArchetype,
            eWeaponFireMode.Auto => category.AutoArchetype,
            eWeaponFireMode.SemiBurst => category.SemiBurstArchetype,
            _ => category.SemiArchetype,
        };
        return ArchetypeDataBlock.GetBlock(archetype).DefaultClipSize;
    }
}

public class Interact_Timed : MonoBehaviour
{
    public Action<PlayerAgent> OnInteractionTriggered;
    public PlayerAgent m_owner { get; private set; }
    public bool IsActive { get; private set; }
    public string Text { get; private set; }

    public void Setup(PlayerAgent owner) => m_owner = owner;
    public void SetActive(bool active) => IsActive = active;
    public void SetText(string text) => Text = text;

    /// <summary>The host's side of the interaction: a player uses it.</summary>
    public void TriggerInteraction(PlayerAgent player)
    {
        if (IsActive) OnInteractionTriggered?.Invoke(player);
    }
}

public static class GameObjectExtensions
{
    public static T CreateChildWithComponent<T>(this GameObject go, string name) where T : Component
    {
        var child = new GameObject(name);
        child.transform.parent = go.transform;
        return child.AddComponent<T>();
    }
}

public class GlueGunProjectile : MonoBehaviour
{
    public Collider m_collidedWith;
    public GameObject m_attachedTo;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnProjectileCollision(Collider rayHitCollider) => m_collidedWith = rayHitCollider;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AttachToEnemyGO(GameObject GO) => m_attachedTo = GO;

    public void SyncDestroy() => Destroy(gameObject);
}

public class MineDeployerInstance
{
    public PlayerAgent Owner { get; set; }
    public IDamageable Damagable { get; set; }
    public AIG_CourseNode CourseNode { get; } = new();
}

public class MineDeployerInstance_Detonate_Explosive : MonoBehaviour
{
    public static FX_EffectSystem.FX_Pool s_explosionPool;
    public MineDeployerInstance m_core = new();
    public Vector3 m_explosionDirection = new(0, 0, 1);
    public float m_damageMin = 1f, m_damageMax = 40f;
    public float m_radius = 3f, m_distanceMin = 1f, m_distanceMax = 6f;
    public int m_explosionTargetMask, m_explosionBlockMask;
    public bool m_addForce = true;
    public float m_explosionForce = 10f;
    public Il2CppSystem.Action OnDetonationDone;
    public bool m_gameExplosionRan;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoExplode(float offsetDistance) => m_gameExplosionRan = true;
}

public static class AgentModifierManager
{
    public static Dictionary<(Agent, AgentModifier), float> Modifiers { get; } = new();
    public static float ApplyModifier(Agent agent, AgentModifier modifier, float value) =>
        Modifiers.TryGetValue((agent, modifier), out var multiplier) ? value * multiplier : value;
}

public class NM_NoiseData
{
    public INM_NoiseMaker noiseMaker;
    public Vector3 position;
    public float radiusMin, radiusMax, yScale;
    public AIG_CourseNode node;
    public NM_NoiseType type;
    public bool includeToNeightbourAreas, raycastFirstNode;
}

public static class NoiseManager
{
    public static List<NM_NoiseData> Noises { get; } = new();
    public static void MakeNoise(NM_NoiseData noise) => Noises.Add(noise);
}

namespace GUI
{
    public class CrosshairGuiLayer
    {
        public List<(Vector3 Position, bool Heavy)> HitIndicators { get; } = new();
        public List<Vector3> DeathIndicators { get; } = new();
        public int FriendlyPopups { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopFriendlyTarget() => FriendlyPopups++;

        public void ShowHitIndicator(Vector3 position, bool heavy) => HitIndicators.Add((position, heavy));
        public void ShowDeathIndicator(Vector3 position) => DeathIndicators.Add(position);
    }
}

namespace AK
{
    public static class EVENTS
    {
        public const uint STICKYMINEEXPLODE = 1001;
        public const uint PLAY_ENCOUNTEROVERGOOD01_1A = 1002;
        public const uint DESERT_BOSS_ROAR_DISTANT = 1003;
    }
}

namespace Localization
{
    public class LocalizedText { public string UntranslatedText { get; set; } }
}

namespace AssetShards
{
    public static class AssetShardManager
    {
        public static T GetLoadedAsset<T>(string path) where T : UnityEngine.Object => GTFO.API.AssetAPI.GetLoadedAsset<T>(path);
    }
}

namespace FX_EffectSystem
{
    public class FX_Trigger { }

    public static class FX_Manager
    {
        private static readonly Dictionary<GameObject, FX_Pool> s_Pools = new();
        public static List<(string Effect, Vector3 Position)> Played { get; } = new();

        public static FX_Pool GetEffectPool(GameObject prefab)
        {
            if (!s_Pools.TryGetValue(prefab, out var pool)) s_Pools[prefab] = pool = new FX_Pool { m_Prefab = prefab };
            return pool;
        }
    }

    public class FX_Pool
    {
        internal GameObject m_Prefab;
        public FX_EffectBase_Poolable AquireEffect() => new() { m_Pool = this };
    }

    public class FX_EffectBase_Poolable
    {
        internal FX_Pool m_Pool;
        public void Play(FX_Trigger trigger, Vector3 position, Quaternion rotation) => FX_Manager.Played.Add((m_Pool.m_Prefab.name, position));
    }
}
