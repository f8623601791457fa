using GameData;
using GTFO.API;
using GTFOGlobalOffensive.CustomItems;
using GTFOGlobalOffensive.LevelGen;
using Player;
using SNetwork;
using System;
using UnityEngine;
using UnityEngine.AI;

namespace GTFOGlobalOffensive.Managers
{
    /// <summary>
    /// Event names are matched by string. They must equal the names passed to InvokeEvent
    /// elsewhere, such as "UpdateScore" in ScoreManager.
    /// </summary>
    public class NetworkManager
    {
        public static void Setup()
        {
            //request a trackingAgent to be spawned on the player, this agent is used to keep track of nav mesh backups and reconnects without having the player spawn as an enemy
            NetworkAPI.RegisterEvent<int>("RequestTrackingAgent", SpawnTrackingAgentOnPlayer);

            //updates a client' score, normally called when the local score is incremented by another connected client or by the host
            NetworkAPI.RegisterEvent<pScoreboard>("UpdateScore", UpdateClientScore);

            //Sends the master client a player's score increment 
            NetworkAPI.RegisterEvent<pScoreData>("SendScoreData", ReceiveScoreData);
            NetworkAPI.RegisterEvent<int>("RefreshPlayerInventory", RefreshPlayerInventory);

            //Syncs a weapon pickup system's UI and level of availability. Used to constrain late joins, and refresh usage if a player's client crashes
            NetworkAPI.RegisterEvent<PickupWeapon.pPickupWeapon>("SyncPickupWeapon", SyncPickupWeapon);

        }

        /// <summary>
        /// Only the host spawns the agent. Any other receiver ignores the request.
        /// </summary>
        public static void SpawnTrackingAgentOnPlayer(ulong x, int playerIdx)
        {
            if (!SNetwork.SNet.IsMaster)
                return;

            // The index arrives over the network. Out-of-range values are dropped before the slot
            // lookup.
            if (playerIdx < 0 || playerIdx >= PlayerManager.PlayerAgentsInLevel.Count)
                return;

            PlayerAgent targetPlayer = PlayerManager.Current.GetPlayerAgentInSlot(playerIdx);

            // The enemy ID is 100 plus the slot, so slot 2 gives 102.
            Enemies.EnemyAgent trackingNode = Enemies.EnemyAllocator.Current.SpawnEnemy(100 + (uint)playerIdx,
                targetPlayer.CourseNode,
                Agents.AgentMode.Agressive,
                targetPlayer.Position,
                targetPlayer.Rotation,
                null
            );

            // Parenting makes the agent follow the player.
            trackingNode.transform.parent = targetPlayer.transform;

            // Navigation, AI and locomotion are turned off so the agent never moves or acts on its
            // own.
            trackingNode.GetComponent<NavMeshAgent>().enabled = false;
            trackingNode.GetComponent<Enemies.EnemyAI>().enabled = false;
            trackingNode.GetComponent<Enemies.EnemyLocomotion>().enabled = false;

            trackingNode.m_lastDamageInflictor = targetPlayer;
        }

        /// <summary>
        /// There is no master check here. Every receiver replaces its whole local scoreboard with
        /// the broadcast values.
        /// </summary>
        public static void UpdateClientScore(ulong x, pScoreboard scoreboard)
        {
            ScoreManager.Current.SetScore(scoreboard);
        }

        /// <summary>
        /// Only the master applies increments. It then rebroadcasts the full board through
        /// UpdateClientScores.
        /// </summary>
        public static void ReceiveScoreData(ulong x, pScoreData data)
        {
            if (!SNetwork.SNet.IsMaster)
                return;

            ScoreManager.Current.IncrementPlayerScore(data.scoreValue, data.scoreType, data.playerIdx);
        }

        /// <summary>
        /// This runs on any receiver. For non-local players, only ammo and health are refilled.
        /// </summary>
        public static void RefreshPlayerInventory(ulong x, int playerIdx)
        {
            if (playerIdx < 0 || playerIdx >= PlayerManager.PlayerAgentsInLevel.Count)
                return;

            PVPGameplayManager.Current.RefreshPlayerInventory(PlayerManager.Current.GetPlayerAgentInSlot(playerIdx));
        }

        public static void SyncPickupWeapon(ulong x, PickupWeapon.pPickupWeapon data)
        {
            // An unknown index is ignored, for example when markers have not been built yet.
            if (!ItemSpawningManager.Current.WeaponPickupMarkers.TryGetValue(data.Index, out WeaponPickupMarker markerObj))
                return;

            // The packet carries component IDs, so the gear is rebuilt from them.
            Gear.GearIDRange gear = new Gear.GearIDRange();
            gear.ApplyCompIDs(data.Components);

            markerObj.Weapon.OnRecieveWeaponData(data, gear);
        }

        public struct pScoreData
        {
            public ScoreManager.ScoreType scoreType;
            public int scoreValue;
            public int playerIdx;
        }
        /// <summary>
        /// The four fixed fields mirror the four-entry score array. Adding a slot means adding a
        /// field here and updating SetScore and UpdateClientScores.
        /// </summary>
        public struct pScoreboard
        {
            public ScoreManager.ScoreData scoreData_0;
            public ScoreManager.ScoreData scoreData_1;
            public ScoreManager.ScoreData scoreData_2;
            public ScoreManager.ScoreData scoreData_3;
        }

    }
}
