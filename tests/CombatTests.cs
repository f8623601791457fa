/*
 * Exercises the plugin's player-versus-player combat through a stubbed game host: god mode before
 * the start event, limb damage and hit reactions, hit and death indicators, downing, respawning
 * with default gear, kill scoring on master and client, the kill feed and scoreboard, and the
 * score-limit ending. Each test builds players with NewArena or StartRound and advances simulated
 * time with Host.Tick. Several tests change shared rule or datablock values and put them back in a
 * finally block, so later tests start from the defaults. Shoot and ShootUntilDowned send every
 * bullet through a limb component, so limb multipliers and the plugin's damage handling apply.
 */
using System;
using System.Linq;
using GameData;
using Gear;
using GTFO.API;
using GTFOGlobalOffensive;
using GTFOGlobalOffensive.CustomData;
using GTFOGlobalOffensive.GameModes;
using GTFOGlobalOffensive.Managers;
using Player;
using SNetwork;
using Stubs;
using UnityEngine;
using Xunit;
using static Player.PlayerLocomotion;

namespace GSGOCore.Tests
{
    public class CombatTests : PluginTest
    {
        /// <summary>
        /// Fixed impact point, so indicator assertions can compare the recorded position exactly.
        /// </summary>
        private static readonly Vector3 HitPosition = new(1, 2, 3);

        /// <summary>
        /// Looks up the named limb on the target and applies bullet damage from the shooter at
        /// HitPosition, with both direction and normal pointing up.
        /// </summary>
        private static void Shoot(PlayerAgent shooter, PlayerAgent target, string limb, float dam) =>
            Limb<Dam_PlayerDamageLimb>(target, limb).BulletDamage(dam, shooter, HitPosition, Vector3.up, Vector3.up);

        private static void ShootUntilDowned(PlayerAgent shooter, PlayerAgent target)
        {
            // Ten shots of 10 damage at most, so a target that never goes down cannot loop the
            // test forever; the loop stops at the first Downed state.
            for (int shot = 0; shot < 10 && target.Locomotion.m_currentStateEnum != PLOC_State.Downed; shot++) Shoot(shooter, target, "c_Spine1", 10);
        }

        [Fact]
        public void GodModeZeroesDamageUntilEvent5001AndHitReactionsAreQuartered()
        {
            var (local, other) = NewArena();
            Host.StartExpedition();
            var damage = (Dam_PlayerDamageLocal)local.Damage;
            int kills = Score(other, ScoreManager.ScoreType.Kills);

            // In god mode health stays at maximum, but the hit reaction is still recorded: 30 ×
            // 1.1 (the expected c_Spine1 multiplier) × 0.25 = 8.25, with the flag false.
            Shoot(other, local, "c_Spine1", 30);
            Assert.Equal(damage.HealthMax, damage.Health);
            Assert.Equal((30 * 1.1f * 0.25f, false), damage.LastHitreact);
            Assert.Equal(kills, Score(other, ScoreManager.ScoreType.Kills));

            // Warden event 5001 ends god mode; the short tick lets the change take effect before
            // the next hit.
            Host.RunWardenEvent(5001);
            Host.Tick(0.1f);
            Shoot(other, local, "c_Spine1", 4);
            // Now the hit lands: 4 × 1.1 × friendlyFireMulti is taken off, compared to four
            // decimal places because of float rounding.
            Assert.Equal(damage.HealthMax - 4 * 1.1f * damage.m_playerData.friendlyFireMulti, damage.Health, 4);
            Assert.Equal((4 * 1.1f * 0.25f, true), damage.LastHitreact);
        }

        [Fact]
        public void HitIndicatorsAreLightOrHeavyAndReplaceTheFriendlyPopup()
        {
            var (local, other) = NewArena();
            Host.StartExpedition();
            var crosshair = GuiManager.CrosshairLayer;
            // Baselines, since the crosshair layer's counters carry over from earlier hits.
            int popups = crosshair.FriendlyPopups, deaths = crosshair.DeathIndicators.Count;

            // A 2-damage leg hit should give a light indicator (false) and add no death indicator.
            Shoot(local, other, "c_LeftUpperLeg", 2);
            crosshair.PopFriendlyTarget();
            Assert.Equal((HitPosition, false), crosshair.HitIndicators.Last());
            Assert.Equal(deaths, crosshair.DeathIndicators.Count);

            // A head hit should give a heavy indicator and one death indicator, and calling
            // PopFriendlyTarget must not raise the friendly popup count.
            Shoot(local, other, "c_Head", 5);
            crosshair.PopFriendlyTarget();
            Assert.Equal((HitPosition, true), crosshair.HitIndicators.Last());
            Assert.Equal(deaths + 1, crosshair.DeathIndicators.Count);
            Assert.Equal(popups, crosshair.FriendlyPopups);

            // Melee hits take the same indicator path: heavy on the head, plus another death
            // indicator.
            Limb<Dam_PlayerDamageLimb>(other, "c_Head").MeleeDamage(4, local, HitPosition, Vector3.up);
            Assert.Equal((HitPosition, true), crosshair.HitIndicators.Last());
            Assert.Equal(deaths + 2, crosshair.DeathIndicators.Count);
        }

        [Fact]
        public void DownedLocalPlayerScoresADeathAndRespawnsWithDefaultGear()
        {
            var (local, other) = StartRound();
            int deaths = Score(local, ScoreManager.ScoreType.Deaths);
            // The local player is downed by the other player's shots, which records one death for
            // the local player.
            ShootUntilDowned(other, local);
            Assert.Equal(PLOC_State.Downed, local.Locomotion.m_currentStateEnum);
            Assert.Equal(deaths + 1, Score(local, ScoreManager.ScoreType.Deaths));

            var rules = GameRuleManager.Current;
            // Half a second past the respawn delay, so the respawn has run by the time of the
            // assertions.
            Host.Tick(rules.RespawnTime + 0.5f);
            Assert.Equal(PLOC_State.Stand, local.Locomotion.m_currentStateEnum);
            Assert.Contains(Host.Arena.m_spawnPoints, p => p.position.Equals(local.transform.position));
            // Respawn health is the rule's relative default, so with DefaultHealthRel 0.5 a
            // maximum of 100 gives 50.
            Assert.Equal(local.Damage.HealthMax * rules.DefaultHealthRel, local.Damage.Health);

            var backpack = PlayerBackpackManager.LocalBackpack;
            Assert.Equal(rules.ClassAmmo.DefaultRelativeValue, backpack.AmmoStorage.ClassAmmo.AmmoInPack);
            // Each row pairs a gear slot with its default weapon ID and the reserve that should be
            // refilled to the rule's default.
            foreach (var (slot, id, reserve) in new[] { (InventorySlot.GearStandard, rules.DefaultStandardWeapon, backpack.AmmoStorage.StandardAmmo), (InventorySlot.GearSpecial, rules.DefaultSpecialWeapon, backpack.AmmoStorage.SpecialAmmo) })
            {
                Assert.True(backpack.TryGetBackpackItem(slot, out var item));
                var weapon = item.Instance.TryCast<ItemEquippable>();
                // Compares the equipped gear with gear built from the datablock's GearJson by
                // checksum.
                Assert.Equal(new GearIDRange(CustomDatablockBase<LevelSpawnedWeaponDatablock>.s_BlocksByID[id].GearJson).GetChecksum(), weapon.GearIDRange.GetChecksum());
                Assert.Equal(weapon.GetMaxClip(), weapon.GetCurrentClip());
                Assert.Equal(slot == InventorySlot.GearStandard ? rules.StandardAmmo.DefaultRelativeValue : rules.SpecialAmmo.DefaultRelativeValue, reserve.AmmoInPack);
            }

            // Marked as a bot so the master also respawns this remote player.
            other.Owner.IsBot = true;
            ShootUntilDowned(local, other);
            // Changes the local class ammo before the bot's respawn, to prove the respawn refills
            // only the bot's pack: the local value stays 3.
            backpack.AmmoStorage.ClassAmmo.AmmoInPack = 3;
            Host.Tick(rules.RespawnTime + 0.5f);
            Assert.Equal(PLOC_State.Stand, other.Locomotion.m_currentStateEnum);
            Assert.Equal((3f, rules.ClassAmmo.DefaultRelativeValue), (backpack.AmmoStorage.ClassAmmo.AmmoInPack, PlayerBackpackManager.GetBackpack(other.Owner).AmmoStorage.ClassAmmo.AmmoInPack));
        }

        [Fact]
        public void NoRespawnWhenRespawnsAreOffOrForARemotePlayer()
        {
            var (local, other) = StartRound();
            ShootUntilDowned(local, other);
            // Respawns are a shared rule, so the finally block turns them back on even if an
            // assertion throws.
            GameRuleManager.Current.RespawnsEnabled = false;
            try
            {
                ShootUntilDowned(other, local);
                Host.Tick(GameRuleManager.Current.RespawnTime + 1);
            }
            finally { GameRuleManager.Current.RespawnsEnabled = true; }
            // The local player stays down because respawns were off. The other player was downed
            // while respawns were on, yet it stays down because it is remote and not a bot.
            Assert.Equal(PLOC_State.Downed, local.Locomotion.m_currentStateEnum);
            Assert.Equal(PLOC_State.Downed, other.Locomotion.m_currentStateEnum);
        }

        [Fact]
        public void MasterScoresBulletAndMeleeKillsAndShowsTheFeedAndScoreboard()
        {
            var (local, other) = StartRound();
            int kills = Score(local, ScoreManager.ScoreType.Kills);
            ShootUntilDowned(local, other);
            Assert.Equal(kills + 1, Score(local, ScoreManager.ScoreType.Kills));
            // The master also broadcasts the new scoreboard; slot 0 carries the local player's
            // kills.
            Assert.Contains(NetworkAPI.Sent, e => e.Name == "UpdateScore" && ((NetworkManager.pScoreboard)e.Payload).scoreData_0.Kills == kills + 1);

            var log = GuiManager.PlayerLayer.m_gameEventLog;
            var line = log.m_logItems.Last().transform;
            // Kill feed line format: killer and victim in orange around a red verb.
            Assert.Equal("<color=orange>Alice</color> <color=red>Killed</color> <color=orange>Bob</color>", line.FindChild("text").GetComponent<TextMeshPro>().text);
            Assert.NotNull(line.FindChild("WeaponIconHolder").GetComponent<SpriteRenderer>().sprite);
            // An icon callback is registered for the killer's wielded weapon so the feed can show
            // its icon.
            Assert.Contains(GearManager.IconCallbacks, c => c.Checksum == local.Inventory.WieldedItem.GearIDRange.GetChecksum());
            Assert.Equal("Score Board", GuiManager.PlayerLayer.m_wardenObjective.m_header.text);
            // Each scoreboard row is the name padded to 24 characters, then "| " and the kill
            // count.
            Assert.Equal("Alice".PadRight(24) + $"| {kills + 1}\n" + "Bob".PadRight(24) + $"| {Score(other, ScoreManager.ScoreType.Kills)}\n", GuiManager.PlayerLayer.m_wardenObjective.m_items);

            // Bob's health is back up, as a remote player's is until it syncs: another fatal hit scores no second kill.
            other.Damage.AddHealth(other.Damage.HealthMax, null);
            Shoot(local, other, "c_Head", 20);
            Assert.Equal(kills + 1, Score(local, ScoreManager.ScoreType.Kills));

            (local, other) = StartRound();
            kills = Score(local, ScoreManager.ScoreType.Kills);
            // Melee kill: up to ten 10-damage hip hits, stopping once the target dies.
            for (int hit = 0; hit < 10 && other.Alive; hit++) Limb<Dam_PlayerDamageLimb>(other, "c_Hips").MeleeDamage(10, local, HitPosition, Vector3.up);
            Assert.Equal(kills + 1, Score(local, ScoreManager.ScoreType.Kills));

            (local, other) = StartRound();
            kills = Score(local, ScoreManager.ScoreType.Kills);
            // Data block 1 is shared, so its friendly fire multiplier is restored in the finally
            // block.
            var playerData = PlayerDataBlock.GetBlock(1);
            playerData.friendlyFireMulti = 0.5f;
            try { Shoot(local, other, "c_Head", 13); }
            finally { playerData.friendlyFireMulti = 1f; }
            // 13 × 2.0 head multiplier × 0.5 friendly fire = 13 health lost, which is not fatal,
            // so no kill is scored.
            Assert.Equal(other.Damage.HealthMax - 13, other.Damage.Health);
            Assert.True(other.Alive);
            Assert.Equal(kills, Score(local, ScoreManager.ScoreType.Kills));
        }

        [Fact]
        public void ClientSendsItsKillToTheMasterAndScoreEventsAreHandled()
        {
            var (local, other) = StartRound(isMaster: false);
            int kills = Score(local, ScoreManager.ScoreType.Kills);
            ShootUntilDowned(local, other);
            // A client does not score its own kill; it sends SendScoreData for player index 0,
            // kills, +1 to the master.
            Assert.Equal(kills, Score(local, ScoreManager.ScoreType.Kills));
            var sent = (NetworkManager.pScoreData)NetworkAPI.Sent.Single(e => e.Name == "SendScoreData").Payload;
            Assert.Equal((0, ScoreManager.ScoreType.Kills, 1), (sent.playerIdx, sent.scoreType, sent.scoreValue));

            // The list is reversed so the scoreboard rows follow list order, while the payload
            // slots stay tied to player indexes: Bob shows 2 and Alice shows 4.
            PlayerManager.PlayerAgentsInLevel.Reverse();
            Host.Receive("UpdateScore", new NetworkManager.pScoreboard { scoreData_0 = new ScoreManager.ScoreData { Kills = 4 }, scoreData_1 = new ScoreManager.ScoreData { Kills = 2 } });
            Assert.Equal("Bob".PadRight(24) + "| 2\n" + "Alice".PadRight(24) + "| 4\n", GuiManager.PlayerLayer.m_wardenObjective.m_items);
            // A client ignores incoming SendScoreData, so the kill count stays at the 4 set by
            // UpdateScore.
            Host.Receive("SendScoreData", sent);
            Assert.Equal(4, Score(local, ScoreManager.ScoreType.Kills));

            (local, _) = StartRound();
            kills = Score(local, ScoreManager.ScoreType.Kills);
            // On a master the same message adds one kill.
            Host.Receive("SendScoreData", sent);
            Assert.Equal(kills + 1, Score(local, ScoreManager.ScoreType.Kills));
        }

        [Fact]
        public void ReachingTheScoreLimitEndsTheGameAndEvent5000Resets()
        {
            var (local, other) = StartRound();
            var rules = GameRuleManager.Current;
            (int limit, float respawn) = (rules.ScoreLimit, rules.RespawnTime);
            // The next kill reaches the limit. The 20-second respawn delay keeps the bot down
            // through the ending, and both values are restored in the finally block.
            rules.ScoreLimit = Score(local, ScoreManager.ScoreType.Kills) + 1;
            rules.RespawnTime = 20;
            other.Owner.IsBot = true;
            try
            {
                ShootUntilDowned(local, other);
                Host.Tick(1);
                Assert.Equal("Alice Wins!", WardenObjectiveManager.ShownIntel.Last());
                Assert.Contains(CellSound.Posted, s => s.EventID == AK.EVENTS.DESERT_BOSS_ROAR_DISTANT);
                // At 5.5 s after the kill, the fog transition with the values below has started.
                Host.Tick(4.5f);
                Assert.Equal((1000u, 5f, eDimensionIndex.Dimension_1), EnvironmentStateManager.LastFogTransition);
                int commands = SNet.Sync.Commands.Count;
                // At 12.5 s a session restart is queued, and scores and kill icon callbacks are
                // cleared.
                Host.Tick(7);
                Assert.Contains(eSessionCommandType.RestartSession, SNet.Sync.Commands.Skip(commands));
                Assert.Equal(0, Score(local, ScoreManager.ScoreType.Kills));
                Assert.Empty(ScoreManager.Current.IconTargetCallbacks);
                Assert.DoesNotContain(GearManager.IconCallbacks, c => c.Name == "killerWeapon");
                // At 22.5 s, past the 20 s respawn delay, the bot is still down: once the game has
                // ended, it does not respawn.
                Host.Tick(10);
                Assert.Equal(PLOC_State.Downed, other.Locomotion.m_currentStateEnum);
            }
            finally { (rules.ScoreLimit, rules.RespawnTime) = (limit, respawn); }
        }

        [Fact]
        public void Event5001EndsGodModeWarpsToTheSeededSpawnPointAndRestoresTheFog()
        {
            var (local, _) = NewArena();
            Host.StartExpedition();
            // Cleared so the assertion below sees only the transition started by event 5001.
            EnvironmentStateManager.LastFogTransition = null;
            Host.RunWardenEvent(5001);
            Host.Tick(0.1f);

            Assert.False(Patch.s_Godmode);
            int count = Host.Arena.m_spawnPoints.Count;
            // Spawn index is floor((seed + CharacterID × 0.25 × count) mod count); with seed 0,
            // count 4 and CharacterID 1 that gives floor(1) = 1.
            int index = (int)Math.Floor((LevelGeneration.Builder.SessionSeedRandom.m_seed + local.CharacterID * 0.25f * count) % count);
            Assert.Equal(Host.Arena.m_spawnPoints[index].position, local.transform.position);
            Assert.Equal("Score Board", GuiManager.PlayerLayer.m_wardenObjective.m_header.text);
            Assert.Equal((42u, 5f, eDimensionIndex.Dimension_1), EnvironmentStateManager.LastFogTransition);
        }

        [Fact]
        public void KillFeedTemplateGetsItsIconHolderAndItemsNeverFade()
        {
            var log = GuiManager.PlayerLayer.m_gameEventLog;
            // Kill feed rows are 32 high and at most three lines are shown; the icon holder is
            // tinted orange at 0.8 alpha.
            Assert.Equal(32, log.m_logItemHeight);
            Assert.Equal(3, log.m_limitNRLines);
            var holder = log.m_logItemPrefab.transform.FindChild("WeaponIconHolder").GetComponent<SpriteRenderer>();
            Assert.Equal(new Color(1, 0.55f, 0, 0.8f), holder.color);

            var (local, other) = StartRound();
            ShootUntilDowned(local, other);
            var item = log.m_logItems.Last();
            // Kill feed rows ignore fading: asking for alpha 0.2 leaves the scale at 1.
            item.SetAlphaScale(0.2f);
            Assert.Equal(1f, item.m_alphaScale);
        }
    }
}
