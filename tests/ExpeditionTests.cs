/*
 * Checks the level and expedition setup the plugin applies for player-versus-player play: hitbox
 * colliders under bones, the sentry's damage sphere, limb multipliers, per-player tracking enemy
 * agents, weapon pickups, layer masks and player setup and despawn. Master and client starts are
 * tested apart: the master spawns agents and syncs pickups, while a client only sends a request to
 * the master. Tracking agents are checked to lose colliders and to snap back onto their player on
 * each tick.
 */
using System.Linq;
using Enemies;
using GTFO.API;
using GTFOGlobalOffensive;
using GTFOGlobalOffensive.CustomItems;
using GTFOGlobalOffensive.LevelGen;
using GTFOGlobalOffensive.Managers;
using Player;
using Stubs;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace GSGOCore.Tests
{
    public class ExpeditionTests : PluginTest
    {
        [Fact]
        public void HitboxesSitUnderTheirBonesAndTheSentryGetsItsDamageSphere()
        {
            foreach (var bone in Host.Bones)
                Assert.NotNull(Host.DamageCollider.transform.Find($"PlayerCharacter_rig/Root/{bone}/{bone.Split('/').Last()}Col(Clone)"));

            var damage = AssetAPI.GetLoadedAsset<GameObject>(Host.SentryPrefab).transform.Find("Damage");
            Assert.NotNull(damage.GetComponent<SentryGunDamage>());
            // The sentry's damage sphere is invisible, slightly behind the origin and scaled to
            // 0.75.
            Assert.False(damage.GetComponent<Renderer>().enabled);
            Assert.Equal(new Vector3(0, 0, -0.1f), damage.localPosition);
            Assert.Equal(Vector3.one * 0.75f, damage.localScale);
            // Synced players must collide with glue projectiles.
            Assert.False(Physics.GetIgnoreLayerCollision(PlayerSynced, LayerMask.NameToLayer("GlueGunProjectile")));
        }

        [Fact]
        public void MasterStartSetsLimbsSpawnsItsTrackingAgentAndBuildsPickups()
        {
            var (local, other) = NewArena();
            Host.StartExpedition();

            foreach (var player in new[] { local, other })
            {
                // Limb multipliers are set on every player: head 2.0, upper spine 1.3, lower leg
                // 0.55.
                Assert.Equal(2.0f, Limb<Dam_PlayerDamageLimb>(player, "c_Head").m_damageMultiplier);
                Assert.Equal(1.3f, Limb<Dam_PlayerDamageLimb>(player, "c_Spine3").m_damageMultiplier);
                Assert.Equal(0.55f, Limb<Dam_PlayerDamageLimb>(player, "c_RightLowerLeg").m_damageMultiplier);
            }
            // The master spawns exactly one tracking enemy, with data ID 100, parented to the
            // local player, and with navigation, AI and locomotion disabled.
            var agent = Assert.Single(Object.FindObjectsOfType<EnemyAgent>());
            Assert.Equal(100u, agent.EnemyDataID);
            Assert.Same(local.transform, agent.transform.parent);
            Assert.False(agent.GetComponent<NavMeshAgent>().enabled || agent.GetComponent<EnemyAI>().enabled || agent.GetComponent<EnemyLocomotion>().enabled);
            Assert.True(Patch.s_Godmode);

            var markers = Host.Arena.GetComponentsInChildren<WeaponPickupMarker>();
            // Three pickup markers; each pickup's index matches its marker position, its prompt
            // names a gear from the marker's tier, and a sync message is sent for that index.
            Assert.Equal(3, markers.Count);
            for (int i = 0; i < markers.Count; i++)
            {
                var pickup = markers[i].Weapon;
                Assert.Equal(i, pickup.Index);
                Assert.Same(markers[i], pickup.SpawnPoint);
                var interaction = pickup.rf_m_Interaction.Value;
                Assert.True(interaction.IsActive);
                Assert.Contains(TierOf(markers[i]), g => interaction.Text == "Pick up " + g.PublicGearName);
                Assert.Contains(NetworkAPI.Sent, e => e.Name == "SyncPickupWeapon" && ((PickupWeapon.pPickupWeapon)e.Payload).Index == i);
            }
        }

        [Fact]
        public void ClientStartRequestsItsTrackingAgentFromTheMaster()
        {
            NewArena(isMaster: false);
            Host.StartExpedition();

            Assert.Empty(Object.FindObjectsOfType<EnemyAgent>());
            // The client asks the master for an agent on player 0 instead of spawning one.
            Assert.Contains(NetworkAPI.Sent, e => e.Name == "RequestTrackingAgent" && (int)e.Payload == 0);
            Assert.True(Patch.s_Godmode);
        }

        [Fact]
        public void TrackingAgentsLoseCollidersAndFollowTheirPlayer()
        {
            var (local, other) = NewArena();
            var enemy = EnemyAllocator.Current.SpawnEnemy(5, null, Agents.AgentMode.Agressive, Vector3.zero, default, null);
            // Reversed so that player indexes, not list order, decide which player each agent
            // lands on.
            PlayerManager.PlayerAgentsInLevel.Reverse();
            NetworkManager.SpawnTrackingAgentOnPlayer(0, 0);
            NetworkManager.SpawnTrackingAgentOnPlayer(0, 1);
            var own = local.GetComponentsInChildren<EnemyAgent>()[0];
            var others = other.GetComponentsInChildren<EnemyAgent>()[0];

            // Ordinary enemies keep their colliders; tracking agents lose theirs.
            Assert.True(enemy.GetComponent<Collider>().enabled);
            Assert.False(own.GetComponent<Collider>().enabled || others.GetComponent<Collider>().enabled);
            // Only the local player's own agent gets the near-zero tag time.
            Assert.Equal(0.0001f, own.EnemyBalancingData.TagTime);
            Assert.NotEqual(0.0001f, others.EnemyBalancingData.TagTime);

            // A displaced agent is pulled back onto its player's position on the next tick and
            // takes on the player's dimension.
            own.transform.localPosition = new Vector3(3, 0, 0);
            Host.Tick(0.1f);
            Assert.Equal(local.transform.position, own.transform.position);
            Assert.Same(local.Dimension, own.m_dimension);
            Assert.Equal(local.DimensionIndex, own.m_dimensionIndex);
        }

        [Fact]
        public void LayerMasksIncludePlayersAndGhostsStayOff()
        {
            new LayerManager().Setup();
            foreach (var mask in new[] { LayerManager.MASK_MELEE_ATTACK_TARGETS_WITH_STATIC, LayerManager.MASK_GLUEGUN_TARGETS, LayerManager.MASK_STICKY_MINE_TARGETS, LayerManager.MASK_ENEMY_DAMAGABLE })
                Assert.NotEqual(0, mask & (1 << PlayerSynced));

            var (local, _) = NewArena();
            var model = local.GetComponent<PlayerSyncModelData>();
            model.RefreshGhostRenderersVisibility();
            // Refreshing ghost renderers leaves ghosts disabled.
            Assert.False(model.m_ghostEnabled);
        }

        [Fact]
        public void PlayerSetupRecordsThePlayerHidesItsMarkerAndDespawnWipesItsScore()
        {
            var (local, other) = NewArena();
            Assert.Same(other, Patch.s_PlayersByID[1]);
            // A set-up player is recorded by ID and its nav marker is removed from the marker
            // layer.
            Assert.DoesNotContain(other.NavMarker.m_marker, GuiManager.Current.m_navMarkerLayer.m_markers);
            var capsule = local.transform.Find("Capsule");
            // The capsule sits on the synced-player layer and keeps a collider, but is not drawn.
            Assert.Equal(PlayerSynced, capsule.gameObject.layer);
            Assert.False(capsule.GetComponent<Renderer>().enabled);
            Assert.NotNull(capsule.GetComponent<Collider>());

            ScoreManager.Current.IncrementPlayerScore(3, ScoreManager.ScoreType.Kills, other);
            // Despawning wipes the player's score, so the 3 kills read back as 0.
            other.OnDespawn();
            Assert.Equal(0, ScoreManager.Current.GetPlayerScore(1, ScoreManager.ScoreType.Kills));
        }
    }
}
