/*
 * Drives the plug-in's item behaviour through the host driver and checks what results:
 * level-spawned weapon pickups on master and client, sentries, glue projectiles, explosive mines
 * and the inventory refresh event. Each test starts a new level. It then acts on game objects or
 * feeds network events with Host.Receive. Finally it reads back backpack items and ammo, health,
 * score and the recorded lists NetworkAPI.Sent, FX_Manager.Played, CellSound.Posted and
 * NoiseManager.Noises. The helpers at the top fetch a pickup by marker index, the newest
 * SyncPickupWeapon payload, the single model part under a pickup and the item in a backpack slot.
 */
using System.Linq;
using FX_EffectSystem;
using Gear;
using GTFO.API;
using GTFOGlobalOffensive;
using GTFOGlobalOffensive.CustomItems;
using GTFOGlobalOffensive.GameModes;
using GTFOGlobalOffensive.Managers;
using Player;
using Stubs;
using UnityEngine;
using Xunit;

namespace GSGOCore.Tests
{
    public class ItemTests : PluginTest
    {
        private static PickupWeapon Pickup(int index) => ItemSpawningManager.Current.WeaponPickupMarkers[index].Weapon;
        /// <summary>
        /// Casts the payload of the most recent SyncPickupWeapon send. Last throws when no such
        /// send exists yet, so call this only after an action that syncs.
        /// </summary>
        private static PickupWeapon.pPickupWeapon LastSync() => (PickupWeapon.pPickupWeapon)NetworkAPI.Sent.Last(e => e.Name == "SyncPickupWeapon").Payload;
        /// <summary>
        /// Single throws unless exactly one GearPartHolder sits under the model root, so each call
        /// also checks there is one model part.
        /// </summary>
        private static GearPartHolder Model(PickupWeapon pickup) => pickup.rf_m_GearModelRoot.Value.GetComponentsInChildren<GearPartHolder>().Single();
        /// <summary>
        /// Gives null when the slot is empty, which lets a test assert that nothing was equipped.
        /// </summary>
        private static ItemEquippable Item(PlayerAgent player, InventorySlot slot) =>
            PlayerBackpackManager.GetBackpack(player.Owner).TryGetBackpackItem(slot, out var item) ? item.Instance.TryCast<ItemEquippable>() : null;

        /// <summary>A master's arena whose first pickup the master has rebuilt with this gear; the sync it sent holds the pickup's ammo.</summary>
        private static (PlayerAgent Local, PlayerAgent Other, PickupWeapon Pickup, PickupWeapon.pPickupWeapon Stored) PickupWith(GearIDRange gear)
        {
            var (local, other) = NewArena();
            Host.StartExpedition();
            // The sync sent by this rebuild is the one LastSync returns, so Stored holds the clip
            // and reserve cap that a later grab must hand over.
            Pickup(0).RebuildWeapon(gear);
            return (local, other, Pickup(0), LastSync());
        }

        [Fact]
        public void GrabEquipsThePickupsGearAndAmmoAndTheMasterRebuildsItFromItsTier()
        {
            var gear = ItemSpawningManager.PowerWeapons[0];
            var (local, other, pickup, stored) = PickupWith(gear);
            // Counting sends first lets the next assertion show that Bob's interaction sent
            // nothing.
            int sent = NetworkAPI.Sent.Count;

            // Bob was spawned as a non-local player, and his interaction on this machine neither
            // syncs nor equips anything.
            pickup.rf_m_Interaction.Value.TriggerInteraction(other);
            Assert.Equal(sent, NetworkAPI.Sent.Count);
            Assert.Null(Item(other, InventorySlot.GearSpecial));

            // The local grab equips the gear in the special slot with the stored clip and sets
            // special reserve to the stored cap. It then disables the pickup, which shows as a
            // Disable sync, no model and an inactive interaction.
            pickup.rf_m_Interaction.Value.TriggerInteraction(local);
            var weapon = Item(local, InventorySlot.GearSpecial);
            Assert.Equal(gear.GetChecksum(), weapon.GearIDRange.GetChecksum());
            Assert.Equal(stored.Clip, weapon.GetCurrentClip());
            Assert.Equal(stored.ReserveCap, PlayerBackpackManager.LocalBackpack.AmmoStorage.SpecialAmmo.AmmoInPack);
            Assert.True(LastSync().Disable);
            Assert.Null(Model(pickup).GearIDRange);
            Assert.False(pickup.rf_m_Interaction.Value.IsActive);

            // Ticking just past WeaponRespawnTime lets the master respawn the pickup. The new gear
            // is checked against the marker's own tier, not against the power weapon the test
            // forced.
            Host.Tick(GameRuleManager.Current.WeaponRespawnTime + 0.1f);
            Assert.False(LastSync().Disable);
            Assert.Contains(Model(pickup).GearIDRange, TierOf(pickup.SpawnPoint));
            Assert.True(pickup.rf_m_Interaction.Value.IsActive);
        }

        [Fact]
        public void SwapTradesThePlayersWeaponAndAmmoWithThePickup()
        {
            // A standard-tier gear lands in the slot that already holds the player's own weapon,
            // so the grab is a swap.
            var gear = ItemSpawningManager.StandardWeapons[0];
            var (local, _, pickup, stored) = PickupWith(gear);
            var old = Item(local, InventorySlot.GearStandard);
            // Distinct values (clip 7, reserve 55) make it visible that the old weapon's state
            // travels into the pickup's sync.
            old.SetCurrentClip(7);
            PlayerBackpackManager.LocalBackpack.AmmoStorage.StandardAmmo.AmmoInPack = 55;

            pickup.rf_m_Interaction.Value.TriggerInteraction(local);
            var weapon = Item(local, InventorySlot.GearStandard);
            Assert.Equal(gear.GetChecksum(), weapon.GearIDRange.GetChecksum());
            Assert.Equal(stored.Clip, weapon.GetCurrentClip());
            Assert.Equal(stored.ReserveCap, PlayerBackpackManager.LocalBackpack.AmmoStorage.StandardAmmo.AmmoInPack);
            var sync = LastSync();
            // The sync's component IDs are rebuilt into a GearIDRange so its checksum can be
            // compared. The tuple expects the old gear, clip 7, reserve 55 and a pickup left
            // enabled.
            var synced = new GearIDRange();
            synced.ApplyCompIDs(sync.Components);
            Assert.Equal((old.GearIDRange.GetChecksum(), 7, 55f, false), (synced.GetChecksum(), sync.Clip, sync.ReserveCap, sync.Disable));
            // Same checks reference identity: the pickup's model reuses the player's old
            // GearIDRange object.
            Assert.Same(old.GearIDRange, Model(pickup).GearIDRange);
        }

        [Fact]
        public void ClientAppliesPickupSyncsAndIgnoresUnknownIndices()
        {
            var (local, _) = NewArena(isMaster: false);
            Host.StartExpedition();
            var pickup = Pickup(0);
            // As a client, the pickup stays inactive after the expedition starts until a sync
            // arrives.
            Assert.False(pickup.rf_m_Interaction.Value.IsActive);
            var gear = ItemSpawningManager.PowerWeapons[1];

            Host.Receive("SyncPickupWeapon", new PickupWeapon.pPickupWeapon { Components = gear.GetPacketStruct().Comps, Index = 0, Clip = 9, ReserveCap = 33 });
            // Index 99 has no marker, and the test expects the payload to be dropped without
            // disturbing pickup 0, which keeps the gear from the first sync.
            Host.Receive("SyncPickupWeapon", new PickupWeapon.pPickupWeapon { Index = 99, Disable = true });
            Assert.Equal(gear.GetChecksum(), Model(pickup).GearIDRange.GetChecksum());
            Assert.True(pickup.rf_m_Interaction.Value.IsActive);
            // Grabbing hands over the synced clip 9 and reserve 33, so the client keeps the ammo
            // from the payload, not only the gear.
            pickup.rf_m_Interaction.Value.TriggerInteraction(local);
            Assert.Equal((9, 33f), (Item(local, InventorySlot.GearSpecial).GetCurrentClip(), PlayerBackpackManager.LocalBackpack.AmmoStorage.SpecialAmmo.AmmoInPack));

            // A Disable sync with no components empties and deactivates pickup 1.
            Host.Receive("SyncPickupWeapon", new PickupWeapon.pPickupWeapon { Index = 1, Disable = true });
            Assert.False(Pickup(1).rf_m_Interaction.Value.IsActive);
            Assert.Null(Model(Pickup(1)).GearIDRange);
        }

        [Fact]
        public void SentriesTargetPlayersAndExplodeWhenTheirHealthRunsOut()
        {
            Host.NewLevel();
            var sentry = Host.SpawnSentry(new Vector3(4, 0, 0));
            // Once spawned, a sentry must target players and use this scanning colour. An
            // indicator shown with SetVisible must end up with no raycast corners.
            Assert.True(sentry.GetComponent<SentryGunInstance_Detection>().m_targetPlayers);
            Assert.Equal(new Color(0.78f, 0.4f, 0f, 1), sentry.GetComponent<SentryGunInstance_ScannerVisuals_Plane>().m_scanningColor);
            var indicator = new GameObject("Indicator").AddComponent<SentryGunPlacementIndicator>();
            indicator.SetVisible();
            Assert.Equal(0, indicator.m_raycastCorners.Length);

            // Hits go to the Damage child, which sits on the PlayerSynced layer.
            var damage = sentry.transform.Find("Damage").GetComponent<SentryGunDamage>();
            Assert.Equal(PlayerSynced, damage.gameObject.layer);
            // One bullet, one explosion and one melee hit, each of 5 and the melee with
            // environmentMulti 2, leave 5 health and the sentry still present.
            damage.BulletDamage(5, null, default, default, default);
            damage.ExplosionDamage(5, default, default);
            damage.MeleeDamage(5, null, default, default, environmentMulti: 2);
            Assert.Equal(5f, damage.Health);
            Assert.Contains(sentry, Object.FindObjectsOfType<SentryGunInstance>());

            // A fourth 5-point bullet takes health from 5 to 0. That plays the tripmine effect and
            // sticky-mine sound at the sentry and removes it.
            damage.BulletDamage(5, null, default, default, default);
            Assert.Equal(("FX_Tripmine", sentry.transform.position), FX_Manager.Played.Last());
            Assert.Equal((AK.EVENTS.STICKYMINEEXPLODE, sentry.transform.position), CellSound.Posted.Last());
            Assert.DoesNotContain(sentry, Object.FindObjectsOfType<SentryGunInstance>());
        }

        [Fact]
        public void GlueSticksToPlayersAndLeavesOtherTargetsToTheGame()
        {
            var (local, other) = NewArena();
            var limb = Limb<Collider>(other, "c_Hips");
            GlueGunProjectile Projectile() => new GameObject("Glue").AddComponent<GlueGunProjectile>();

            // On a player limb, the projectile sets that player's sticky timer to 1 and is
            // destroyed without recording the collider.
            var glue = Projectile();
            glue.OnProjectileCollision(limb);
            Assert.Equal(1f, other.Damage.m_stickyTimer);
            Assert.Null(glue.m_collidedWith);
            Assert.DoesNotContain(glue, Object.FindObjectsOfType<GlueGunProjectile>());
            // After StickyDamage with 4.5, attaching a fresh projectile to the limb leaves the
            // timer at 5.
            other.Damage.StickyDamage(0, 4.5f);
            Projectile().AttachToEnemyGO(limb.gameObject);
            Assert.Equal(5f, other.Damage.m_stickyTimer);

            // Alice's Capsule collider and a plain sphere are left to the game's own handling: the
            // projectile records the collider and the attachment, and Bob's timer stays at 5.
            var capsule = local.transform.Find("Capsule").GetComponent<Collider>();
            var wall = GameObject.CreatePrimitive(PrimitiveType.Sphere).GetComponent<Collider>();
            glue = Projectile();
            glue.OnProjectileCollision(capsule);
            Assert.Same(capsule, glue.m_collidedWith);
            glue.OnProjectileCollision(wall);
            glue.AttachToEnemyGO(wall.gameObject);
            Assert.Same(wall, glue.m_collidedWith);
            Assert.Same(wall.gameObject, glue.m_attachedTo);
            Assert.Equal(5f, other.Damage.m_stickyTimer);
        }

        /// <summary>
        /// Builds a bare explosive mine owned by owner, dealing 0 to 4 damage. It hits the
        /// PlayerSynced and Dynamic layers and is blocked by Default. done is a one-element array
        /// so the detonation callback can report back to the test.
        /// </summary>
        private static MineDeployerInstance_Detonate_Explosive Mine(PlayerAgent owner, bool[] done)
        {
            var mine = new GameObject("Mine").AddComponent<MineDeployerInstance_Detonate_Explosive>();
            mine.m_core.Owner = owner;
            (mine.m_damageMin, mine.m_damageMax) = (0, 4);
            mine.m_explosionTargetMask = (1 << PlayerSynced) | (1 << LayerMask.NameToLayer("Dynamic"));
            mine.m_explosionBlockMask = 1 << LayerMask.NameToLayer("Default");
            mine.OnDetonationDone = () => done[0] = true;
            return mine;
        }

        [Fact]
        public void MinesDamageWhatTheyReachAndScoreTheOwnerOnTheMaster()
        {
            // The new mine sits at the origin. Bob is 2 ahead, Carol is 5 ahead behind a
            // Default-layer sphere at z 3.5 with radius 0.9, and Dave is 20 away. A Dynamic crate
            // sits at (1,0,1) and a sentry at (-1,0,1).
            var (local, bob) = StartRound();
            bob.transform.position = new Vector3(0, 0, 2);
            var carol = Host.SpawnPlayer(2, "Carol", false, new Vector3(0, 0, 5));
            var dave = Host.SpawnPlayer(3, "Dave", false, new Vector3(0, 0, 20));
            var wall = GameObject.CreatePrimitive(PrimitiveType.Sphere).GetComponent<Collider>();
            (wall.transform.position, wall.radius) = (new Vector3(0, 0.5f, 3.5f), 0.9f);
            var crate = GameObject.CreatePrimitive(PrimitiveType.Cube);
            (crate.layer, crate.transform.position) = (LayerMask.NameToLayer("Dynamic"), new Vector3(1, 0, 1));
            var body = crate.AddComponent<Rigidbody>();
            var sentry = Host.SpawnSentry(new Vector3(-1, 0, 1)).transform.Find("Damage").GetComponent<SentryGunDamage>();
            var done = new bool[1];
            var mine = Mine(local, done);

            mine.DoExplode(0);
            // full records this blast's damage to Bob for the comparisons below.
            float full = bob.Damage.HealthMax - bob.Damage.Health;
            Assert.True(full > 0);
            // Carol behind the sphere and Dave far off keep full health. The crate is pushed away
            // from the origin in +x and +z, and the sentry loses health.
            Assert.Equal((carol.Damage.HealthMax, dave.Damage.HealthMax), (carol.Damage.Health, dave.Damage.Health));
            Assert.True(body.velocity.x > 0 && body.velocity.z > 0);
            Assert.True(sentry.Health < 25);
            Assert.Equal((AK.EVENTS.STICKYMINEEXPLODE, Vector3.zero), CellSound.Posted.Last());
            Assert.Equal(("FX_Tripmine", Vector3.zero), FX_Manager.Played.Last());
            // Sound and effect play at the mine's origin, but the noise is expected at (0,0,1).
            Assert.Equal(new Vector3(0, 0, 1), NoiseManager.Noises.Last().position);
            Assert.True(done[0]);
            Assert.False(mine.m_gameExplosionRan);

            bob.Damage.AddHealth(full, null);
            // The resistance is keyed on the mine's owner, not on Bob, yet Bob's damage is
            // expected to halve. The finally clears the shared modifier table even if the blast
            // throws.
            AgentModifierManager.Modifiers[(local, AgentModifier.ExplosiveResistance)] = 0.5f;
            try { mine.DoExplode(0); }
            finally { AgentModifierManager.Modifiers.Clear(); }
            Assert.Equal(full * 0.5f, bob.Damage.HealthMax - bob.Damage.Health, 3);

            float sentryHealth = sentry.Health;
            (mine.m_damageMin, mine.m_distanceMin) = (1, 1.5f);
            mine.DoExplode(0);
            Assert.Equal(sentryHealth - mine.m_damageMax, sentry.Health, 3);

            int kills = Score(local, ScoreManager.ScoreType.Kills);
            // A 1000-damage blast downs Bob, and on the master it credits the mine's owner with
            // one kill.
            mine.m_damageMax = 1000;
            mine.DoExplode(0);
            Assert.Equal(PlayerLocomotion.PLOC_State.Downed, bob.Locomotion.m_currentStateEnum);
            Assert.Equal(kills + 1, Score(local, ScoreManager.ScoreType.Kills));
        }

        [Fact]
        public void MinesOnAClientOnlyPlaySoundAndEffect()
        {
            // On a client, the same blast leaves Bob at full health and adds no noise, but it
            // still plays effect and sound and fires the done callback.
            var (local, bob) = StartRound(isMaster: false);
            bob.transform.position = new Vector3(0, 0, 2);
            int noises = NoiseManager.Noises.Count;
            var done = new bool[1];
            Mine(local, done).DoExplode(0);
            Assert.Equal(bob.Damage.HealthMax, bob.Damage.Health);
            Assert.Equal(noises, NoiseManager.Noises.Count);
            Assert.Equal(("FX_Tripmine", Vector3.zero), FX_Manager.Played.Last());
            Assert.Equal((AK.EVENTS.STICKYMINEEXPLODE, Vector3.zero), CellSound.Posted.Last());
            Assert.True(done[0]);
        }

        [Fact]
        public void RefreshPlayerInventoryEventRefreshesThatPlayerOnly()
        {
            var (local, other) = StartRound();
            // Bob's 10-point bullet and class ammo of 3 give a state that a refresh would visibly
            // restore.
            Limb<Dam_PlayerDamageLimb>(local, "c_Hips").BulletDamage(10, other, default, default, default);
            var ammo = PlayerBackpackManager.LocalBackpack.AmmoStorage.ClassAmmo;
            ammo.AmmoInPack = 3;
            float health = local.Damage.Health;

            // Indices 2 and -1 match neither spawned player (0 and 1), so health and ammo stay as
            // they were.
            Host.Receive("RefreshPlayerInventory", 2);
            Host.Receive("RefreshPlayerInventory", -1);
            Assert.Equal((health, 3f), (local.Damage.Health, ammo.AmmoInPack));
            // Reversing the level list shows that index 0 selects player 0 (Alice), not the first
            // list entry. She returns to full health and default class ammo.
            PlayerManager.PlayerAgentsInLevel.Reverse();
            Host.Receive("RefreshPlayerInventory", 0);
            Assert.Equal((local.Damage.HealthMax, GameRuleManager.Current.ClassAmmo.DefaultRelativeValue), (local.Damage.Health, ammo.AmmoInPack));
        }
    }
}
