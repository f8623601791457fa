// Stand-in for the game's datablocks (GameData) and gear (Gear): blocks the host registers, gear read from the gear JSON, icon callbacks.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Player;
using UnityEngine;

namespace GameData
{
    public class GameDataBlockBase<T> where T : GameDataBlockBase<T>
    {
        private static readonly Dictionary<uint, T> s_Blocks = new();
        public uint persistentID { get; set; }

        public static T GetBlock(uint id) => s_Blocks.TryGetValue(id, out var block) ? block : null;
        public static void AddBlock(T block) => s_Blocks[block.persistentID] = block;
    }

    public class ItemDataBlock : GameDataBlockBase<ItemDataBlock> { public InventorySlot inventorySlot { get; set; } }
    public class ArchetypeDataBlock : GameDataBlockBase<ArchetypeDataBlock> { public int DefaultClipSize { get; set; } }

    public class GearCategoryDataBlock : GameDataBlockBase<GearCategoryDataBlock>
    {
        public uint SemiArchetype { get; set; }
        public uint BurstArchetype { get; set; }
        public uint AutoArchetype { get; set; }
        public uint SemiBurstArchetype { get; set; }
    }

    public class DimensionDataBlock : GameDataBlockBase<DimensionDataBlock> { public DimensionData DimensionData { get; set; } }
    public class DimensionData { public uint DimensionFogData { get; set; } }
    public class EnemyBalancingDataBlock : GameDataBlockBase<EnemyBalancingDataBlock> { public float TagTime { get; set; } = 3f; }
    public class EnemyDataBlock : GameDataBlockBase<EnemyDataBlock> { }
    public class PlayerDataBlock : GameDataBlockBase<PlayerDataBlock> { public float friendlyFireMulti { get; set; } = 1f; }

    /// <summary>
    /// This stub has only two event types. The game's eWardenObjectiveEventType has many more, such
    /// as opening security doors.
    /// </summary>
    public enum eWardenObjectiveEventType { None = 0, SetFogSettings = 10 }
    public enum eWardenObjectiveEventTrigger { None }
    public enum eWeaponFireMode { Semi = 0, Burst = 1, Auto = 2, SemiBurst = 3 }

    public class WardenObjectiveEventData
    {
        public eWardenObjectiveEventType Type { get; set; }
        public eWardenObjectiveEventTrigger Trigger { get; set; }
        public Localization.LocalizedText WardenIntel { get; set; }
        public uint SoundID { get; set; }
        public uint FogSetting { get; set; }
        public float FogTransitionDuration { get; set; }
        public float Delay { get; set; }
        public LevelGeneration.LG_LayerType Layer { get; set; }
        public eDimensionIndex DimensionIndex { get; set; }
    }
}

namespace Gear
{
    /// <summary>
    /// This stub has three components. The game's eGearComponent also names many gear parts beyond
    /// these.
    /// </summary>
    public enum eGearComponent { FireMode = 1, Category = 2, BaseItem = 3 }

    public class GearIDRange
    {
        public struct GearComponentCollection { internal uint[] Values; }
        public struct pGearIDRangePacket { public GearComponentCollection Comps; }

        private uint[] m_Comps = new uint[32];
        public string PublicGearName { get; private set; }

        public GearIDRange() { }

        /// <summary>Reads Packet.Comps entries {"c":component,"v":value} and Packet.publicName.data.</summary>
        public GearIDRange(string json)
        {
            using var doc = JsonDocument.Parse(json);
            var packet = doc.RootElement.GetProperty("Packet");
            foreach (var entry in packet.GetProperty("Comps").EnumerateObject())
                if (entry.Value.ValueKind == JsonValueKind.Object)
                    m_Comps[entry.Value.GetProperty("c").GetInt32()] = entry.Value.GetProperty("v").GetUInt32();
            if (packet.TryGetProperty("publicName", out var publicName)) PublicGearName = publicName.GetProperty("data").GetString();
        }

        public uint GetCompID(eGearComponent component) => m_Comps[(int)component];

        public uint GetChecksum()
        {
            uint hash = 2166136261;
            foreach (var value in m_Comps) hash = (hash ^ value) * 16777619;
            return hash;
        }

        public pGearIDRangePacket GetPacketStruct() => new() { Comps = new GearComponentCollection { Values = (uint[])m_Comps.Clone() } };
        public void ApplyCompIDs(GearComponentCollection comps) => m_Comps = (uint[])comps.Values?.Clone() ?? new uint[32];
    }

    public static class GearManager
    {
        public static List<(uint Checksum, eGearIconType Type, string Name)> IconCallbacks { get; } = new();

        /// <summary>The icon is rendered at once: the callback gets a blank texture.</summary>
        public static void RegisterAsGearIconTargetCallback(uint checksum, eGearIconType type, string name, Action<RenderTexture> callback)
        {
            IconCallbacks.Add((checksum, type, name));
            callback(new RenderTexture());
        }

        public static void DeregisterAsGearIconTargetCallback(uint checksum, eGearIconType type, string name) => IconCallbacks.Remove((checksum, type, name));
    }

    public class GearPartHolder : MonoBehaviour
    {
        public GearIDRange GearIDRange { get; private set; }

        public void SpawnGearPartsAsynch(GearIDRange gearIDRange, bool x, Il2CppSystem.Action onDone)
        {
            GearIDRange = gearIDRange;
            onDone?.Invoke();
        }
    }
}
