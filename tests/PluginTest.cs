using System.Collections.Generic;
using System.Linq;
using Gear;
using GTFOGlobalOffensive.LevelGen;
using GTFOGlobalOffensive.Managers;
using Player;
using Stubs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GSGOCore.Tests
{
    /// <summary>The plug-in is loaded and started once per run through the host driver, as the game does.</summary>
    public abstract class PluginTest
    {
        protected PluginTest() => Host.Start();

        /// <summary>A new arena with the local player 0 ("Alice") and player 1 ("Bob") at the first two spawn points.</summary>
        protected static (PlayerAgent Local, PlayerAgent Other) NewArena(bool isMaster = true)
        {
            var arena = Host.NewLevel(isMaster);
            return (Host.SpawnPlayer(0, "Alice", true, arena.m_spawnPoints[0].position),
                    Host.SpawnPlayer(1, "Bob", false, arena.m_spawnPoints[1].position));
        }

        /// <summary>Starts the expedition, then ends god mode with event 5001, as a round begins.</summary>
        protected static (PlayerAgent Local, PlayerAgent Other) StartRound(bool isMaster = true)
        {
            var players = NewArena(isMaster);
            Host.StartExpedition();
            Host.RunWardenEvent(5001);
            Host.Tick(0.1f);
            return players;
        }

        protected static readonly int PlayerSynced = LayerMask.NameToLayer("PlayerSynced");

        /// <summary>The tier list that the marker draws its weapons from.</summary>
        protected static List<GearIDRange> TierOf(WeaponPickupMarker marker) =>
            new[] { ItemSpawningManager.WeakWeapons, ItemSpawningManager.StandardWeapons, ItemSpawningManager.PowerWeapons }.Single(list => list.Contains(marker.GetRandomGear()));

        protected static int Score(PlayerAgent player, ScoreManager.ScoreType type) => ScoreManager.Current.GetPlayerScore(player, type);

        protected static T Limb<T>(PlayerAgent player, string limb) where T : Component =>
            player.transform.Find("PlayerCharacter_rig/Root/" + System.Array.Find(Host.Limbs, l => l.EndsWith("/" + limb))).GetComponent<T>();
    }
}
