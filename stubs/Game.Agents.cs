// Stand-in for the game's agents, enemies and level (Agents, Enemies, LevelGeneration): dimensions, the enemy allocator and the arena the host builds.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Agents;
using GameData;
using LevelGeneration;
using UnityEngine;
using UnityEngine.AI;

namespace Agents
{
    /// <summary>
    /// This stub has only Agressive. The game's AgentMode has other modes as well, such as
    /// hibernating.
    /// </summary>
    public enum AgentMode { Agressive }

    public class Agent : MonoBehaviour
    {
        public LevelGeneration.Dimension m_dimension;
        public eDimensionIndex m_dimensionIndex;
        public LevelGeneration.Dimension Dimension => m_dimension;
        public eDimensionIndex DimensionIndex => m_dimensionIndex;
    }
}

namespace Enemies
{
    public class EnemyAgent : Agent
    {
        public Agent m_lastDamageInflictor;
        public Agent LastDamageInflictor => m_lastDamageInflictor;
        public uint EnemyDataID { get; internal set; }
        public EnemyDataBlock EnemyData { get; internal set; }
        public EnemyBalancingDataBlock EnemyBalancingData { get; set; } = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateEnemyAgent() { }
    }

    public class EnemyAI : Behaviour { }
    public class EnemyLocomotion : Behaviour { }
    public class EnemyGroup { }
    public struct pEnemySpawnData { public uint enemyID; public Vector3 position; }
    public class EnemyReplicator { public Component ReplicatorSupplier { get; internal set; } }

    public class EnemyAllocator
    {
        public static EnemyAllocator Current { get; } = new();

        /// <summary>Creates the enemy object and replicates its spawn, as the game's allocator does.</summary>
        public EnemyAgent SpawnEnemy(uint persistantID, AIG_CourseNode courseNode, AgentMode mode, Vector3 position, Quaternion rotation, EnemyGroup group)
        {
            var go = new GameObject($"Enemy_{persistantID}") { layer = LayerMask.NameToLayer("EnemyDamagable") };
            go.transform.position = position;
            go.transform.localRotation = rotation;
            var agent = go.AddComponent<EnemyAgent>();
            agent.EnemyDataID = persistantID;
            agent.EnemyData = new EnemyDataBlock { persistentID = persistantID };
            go.AddComponent<NavMeshAgent>();
            go.AddComponent<EnemyAI>();
            go.AddComponent<EnemyLocomotion>();
            go.AddComponent<Collider>();
            OnEnemySpawned(new pEnemySpawnData { enemyID = persistantID, position = position }, new EnemyReplicator { ReplicatorSupplier = agent });
            return agent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnemySpawned(pEnemySpawnData spawnData, EnemyReplicator replicator) { }
    }
}

namespace LevelGeneration
{
    public class LG_LevelBuilder
    {
        public static LG_LevelBuilder Current { get; } = new();
        public LG_Floor m_currentFloor { get; internal set; } = new();
    }

    public class LG_Floor { public List<Dimension> m_dimensions { get; } = new(); }

    public class Dimension
    {
        public LG_Dimension DimensionLevel { get; internal set; }
        public eDimensionIndex DimensionIndex { get; internal set; }
    }

    public class LG_Dimension : MonoBehaviour { public List<Transform> m_spawnPoints { get; } = new(); }

    /// <summary>
    /// This stub has only the main layer. The game's LG_LayerType also has secondary and third
    /// layers.
    /// </summary>
    public enum LG_LayerType { MainLayer }

    public static class Builder { public static RandomGenerator SessionSeedRandom { get; } = new(); }
    public class RandomGenerator { public int m_seed; }
}
