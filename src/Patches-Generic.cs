/*
 * Turns the game's co-op combat into player-versus-player through Harmony patches, plus a small
 * damage component for sentry guns. When an expedition starts, the code sets per-limb damage
 * multipliers on every player model, asks for or spawns a tracking agent, and turns on s_Godmode.
 * While s_Godmode is on, players take no damage and no kills are scored; custom warden event 5001
 * turns it off. Layer masks and collision patches add the PlayerSynced layer so that bullets,
 * melee, glue and mines reach players. Bullet hits pass data through two static fields: the
 * BulletDamage prefix writes them and the PopFriendlyTarget prefix reads them. Kills are counted
 * once per victim; clients report each kill to the master, while the master adds it to the score
 * itself.
 */
using GTFO.API;
using GTFOGlobalOffensive.Managers;
using GUI;
using HarmonyLib;
using SNetwork;
using UnityEngine;
using GTFOGlobalOffensive.Utils;
using System;
using Player;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppInterop.Runtime.InteropTypes.Fields;

namespace GTFOGlobalOffensive
{
    /// <summary>
    /// Each method is a static Harmony patch. A prefix that returns false skips the game's own
    /// method, while one returning true or void lets the method run after it; a postfix runs after
    /// the method.
    /// </summary>
    [HarmonyPatch]
    public class Patch
    {
        #region GAMEPLAY

        /// <summary>
        /// Raised as the last step of the expedition-start postfix, so subscribers already see
        /// s_Godmode as true.
        /// </summary>
        public static event System.Action a_OnExpeditionStart;
        /// <summary>
        /// Raised from the CommonEnter postfix, after the player has entered the downed state.
        /// </summary>
        public static event System.Action<PlayerAgent> a_OnPlayerDead;
        /// <summary>
        /// Raised by custom event 5000, right after the session restart command is sent.
        /// </summary>
        public static event System.Action a_OnGameplayEnded;

        /// <summary>
        /// Holds only the most recent bullet hit; PopFriendlyTarget reads it later to place the hit
        /// indicator.
        /// </summary>
        public static Vector3 s_TempBulletHitPos = new Vector3();
        /// <summary>
        /// Damage already scaled by limb and friendly-fire multipliers. Before any bullet hit is
        /// recorded it is zero, so PopFriendlyTarget would show a light hit at the origin.
        /// </summary>
        public static float s_TempBulletDam = 0;
        /// <summary>
        /// Filled by PlayerAgent_Setup and indexed by character ID, so IDs must be in the range 0
        /// to 3.
        /// </summary>
        public static PlayerAgent[] s_PlayersByID = new PlayerAgent[4];
        /// <summary>
        /// Scaled damage strictly above this value shows the heavy variant of the hit indicator.
        /// For example, 4 × 2.0 (head) × 1 = 8 is heavy, while 3 × 2.0 × 1 = 6 is not.
        /// </summary>
        public const float HEAVYDAMAGETHRESHOLD = 6.25f;

        /// <summary>
        /// Set at expedition start and cleared by event 5001. While true, incoming player damage is
        /// zeroed, the local camera does not shake on hits, and Dam_PlayerDamageLimb_Damage scores
        /// nothing.
        /// </summary>
        public static bool s_Godmode = false;

        /// <summary>
        /// Runs after the game's own start handler, so the player rigs already exist. A base hit of
        /// 10 does 20 to the head, 13 to the upper spine and 5.5 to a lower leg. Every Find path
        /// must exist in the rig, because a missing one throws and stops the rest of this method,
        /// including the godmode switch.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(WardenObjectiveManager), nameof(WardenObjectiveManager.OnLocalPlayerStartExpedition))]
        public static void WardenObjectiveManager_OnLocalPlayerStartExpedition()
        {
            // This sets the "hitreact multiplier" of each player. (The "X%" floating text you see when damaging someone in PVE)
            foreach (PlayerSyncModelData syncModelData in UnityEngine.Object.FindObjectsOfType<PlayerSyncModelData>())
            {
                // Each PlayerSyncModelData found in the scene stands for one player model, the
                // local one included.
                GameObject player = syncModelData.gameObject;
                player.transform.Find("PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/Neck/Head/c_Head").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 2.0f;     // HEADSHOT for "DOUBLE HPG"

                // BODY
                player.transform.Find("PlayerCharacter_rig/Root/Hip/c_Hips").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 1.0f;
                // Torso multipliers rise from the hips (1.0) through Spine1 (1.1) to Spine3 (1.3).
                player.transform.Find("PlayerCharacter_rig/Root/Hip/Spine1/c_Spine1").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 1.1f;
                player.transform.Find("PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/c_Spine3").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 1.3f;

                // ARMS
                player.transform.Find("PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/LeftShoulder/LeftUpperArm/LeftLowerArm/c_LeftLowerArm").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 0.7f;
                // Lower limbs take less than upper ones: lower arm 0.7 against upper arm 0.8, and
                // lower leg 0.55 against upper leg 0.65.
                player.transform.Find("PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/LeftShoulder/LeftUpperArm/c_LeftUpperArm").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 0.8f;

                // LEGS                                                                                                                    
                player.transform.Find("PlayerCharacter_rig/Root/Hip/LeftUpperLeg/LeftLowerLeg/c_LeftLowerLeg").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 0.55f;
                player.transform.Find("PlayerCharacter_rig/Root/Hip/LeftUpperLeg/c_LeftUpperLeg").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 0.65f;

                player.transform.Find("PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/RightShoulder/RightUpperArm/RightLowerArm/c_RightLowerArm").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 0.7f;
                player.transform.Find("PlayerCharacter_rig/Root/Hip/Spine1/Spine2/Spine3/RightShoulder/RightUpperArm/c_RightUpperArm").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 0.8f;

                player.transform.Find("PlayerCharacter_rig/Root/Hip/RightUpperLeg/RightLowerLeg/c_RightLowerLeg").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 0.55f;
                player.transform.Find("PlayerCharacter_rig/Root/Hip/RightUpperLeg/c_RightUpperLeg").gameObject.GetComponent<Dam_PlayerDamageLimb>().m_damageMultiplier = 0.65f;
            }


            // A client cannot spawn the agent itself, so it sends its character ID to the master
            // on the critical channel. The master spawns the agent directly.
            if (!SNet.IsMaster)
            {
                NetworkAPI.InvokeEvent("RequestTrackingAgent", Player.PlayerManager.GetLocalPlayerAgent().CharacterID, SNet_ChannelType.GameOrderCritical);
            }
            else
            {
                NetworkManager.SpawnTrackingAgentOnPlayer(0, Player.PlayerManager.GetLocalPlayerAgent().CharacterID);
            } 
            
            // Set only after the tracking agent request, so every player starts out unable to take
            // damage.
            s_Godmode = true;
            a_OnExpeditionStart?.Invoke();
        }


        [HarmonyPrefix]
        [HarmonyPatch(typeof(Dam_PlayerDamageBase), nameof(Dam_PlayerDamageBase.OnIncomingDamage))]
        public static void Dam_PlayerDamageBase_OnIncomingDamage(Dam_PlayerDamageBase __instance, ref float damage)
        {
            // As a prefix it rewrites the ref damage before the game applies it. Outside godmode
            // the damage passes through unchanged.
            if (s_Godmode) damage = 0;
            return;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Dam_PlayerDamageLocal), nameof(Dam_PlayerDamageLocal.Hitreact))]
        public static void Dam_PlayerDamageLocal_Hitreact(Dam_PlayerDamageLocal __instance, ref bool triggerCameraShake, ref float damage)
        {
            // The hit reaction is always quartered, godmode or not, so an 8 becomes 2. Only the
            // camera shake depends on s_Godmode.
            damage *= 0.25f;
            if (s_Godmode) triggerCameraShake = false;
            return;
        }

        #endregion
        #region LOBBY

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Enemies.EnemyAgent), nameof(Enemies.EnemyAgent.UpdateEnemyAgent))]
        public static void EnemyAgent_UpdateEnemyAgent(Enemies.EnemyAgent __instance)
        {
            // Runs after each enemy update. Setting the local position to zero pins the agent to
            // its parent's origin every frame.
            __instance.transform.localPosition = Vector3.zero;
            // With no damage inflictor yet, the enemy keeps its own dimension. Otherwise it
            // follows the dimension of whoever hit it last.
            if (__instance.LastDamageInflictor != null)
            {
                __instance.m_dimension = __instance.LastDamageInflictor.Dimension;
                __instance.m_dimensionIndex = __instance.LastDamageInflictor.DimensionIndex;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SentryGunInstance_Detection), nameof(SentryGunInstance_Detection.Setup))]
        public static void SentryGunInstance_Detection_Setup(SentryGunInstance_Detection __instance)
        {
            // Adds players to the sentry's detection targets, right after the game's setup has
            // run.
            __instance.m_targetPlayers = true;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SentryGunInstance_ScannerVisuals_Plane), nameof(SentryGunInstance_ScannerVisuals_Plane.Setup))]
        public static void SSentryGunInstance_ScannerVisuals_Plane_Setup(SentryGunInstance_ScannerVisuals_Plane __instance)
        {
            // Overwrites the scanner plane colour with an opaque orange after setup.
            __instance.m_scanningColor = new Color(0.78f, 0.4f, 0f, 1);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SentryGunPlacementIndicator), nameof(SentryGunPlacementIndicator.SetVisible))]
        public static void SentryGunPlacementIndicator_SetVisible(SentryGunPlacementIndicator __instance)
        {
            // An empty array leaves the placement indicator with no corner transforms to raycast
            // from.
            __instance.m_raycastCorners = new Il2CppReferenceArray<Transform>(0);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SentryGunInstance), nameof(SentryGunInstance.OnGearSpawnComplete))]
        public static void SentryGunInstance_OnGearSpawnComplete(SentryGunInstance __instance)
        {
            // This makes the sentry turret's body "Bullet-Detectable"
            __instance.transform.Find("Damage").gameObject.layer = LayerMask.NameToLayer("PlayerSynced");
        }

        /// <summary>
        /// Runs after LayerManager builds its masks and replaces four of them with lists that
        /// include PlayerSynced. Melee, glue projectiles, sticky mines and enemy-damage checks then
        /// hit player colliders.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(LayerManager), nameof(LayerManager.Setup))]
        public static void LayerManager_Setup(LayerManager __instance)
        {
            LayerManager.MASK_MELEE_ATTACK_TARGETS_WITH_STATIC = __instance.GetMask(new string[]
            {
                "EnemyDamagable",
                "Dynamic",
                "Default_NoGraph",
                "Default",
                "Default_BlockGraph",
                "EnemyDead",
                "PlayerSynced"
            });
            LayerManager.MASK_GLUEGUN_TARGETS = __instance.GetMask(new string[]
            {
                "Default",
                "Default_NoGraph",
                "Default_BlockGraph",
                "EnemyDamagable",
                "ProjectileBlocker",
                "Dynamic",
                "Debris",
                "GlueGunProjectile",
                "PlayerSynced"
            });
            LayerManager.MASK_STICKY_MINE_TARGETS = __instance.GetMask(new string[]
            {
                "EnemyDamagable",
                "Default",
                "Default_NoGraph",
                "Default_BlockGraph",
                "Dynamic",
                "PlayerSynced"
            });
            // Replaces the enemy-damage mask with just two layers, so anything using it hits
            // enemies and synced players only.
            LayerManager.MASK_ENEMY_DAMAGABLE = __instance.GetMask(new string[]
            {
                "EnemyDamagable",
                "PlayerSynced"
            });
        }

        #endregion
        #region INGAME

        // Records the player's damage settings into a temporary variable (s_TempBulletHitPos, s_TempBulletDam). 
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Dam_PlayerDamageLimb), nameof(Dam_PlayerDamageLimb.BulletDamage))]
        public static void Dam_PlayerDamageLimb_BulletDamage(Dam_PlayerDamageLimb __instance, float dam, Vector3 position)
        {
            // Overwritten on every bullet hit; only the last one before PopFriendlyTarget counts.
            s_TempBulletHitPos = position;
            // Uses the same scaling that Dam_PlayerDamageLimb_Damage applies: 5 × 1.3 (upper
            // spine) × 1 = 6.5, which is above the heavy threshold.
            s_TempBulletDam = dam * __instance.m_damageMultiplier * __instance.m_base.m_playerData.friendlyFireMulti;
            // With the multipliers set at expedition start, only the head reaches 2, so this flags
            // headshots.
            if (__instance.m_damageMultiplier >= 2) GuiManager.CrosshairLayer.ShowDeathIndicator(position);
        }

        // Shows (and plays sound of) the "Red Floating Damage Counter" when the damage comes from a Melee attack.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Dam_PlayerDamageLimb), nameof(Dam_PlayerDamageLimb.MeleeDamage))]
        public static void Dam_PlayerDamageLimb_MeleeDamage(Dam_PlayerDamageLimb __instance, float dam, Vector3 position)
        {
            // Melee has no later pop step, so the indicator is shown here, in the postfix, using
            // the same scaled-damage threshold.
            GuiManager.CrosshairLayer.ShowHitIndicator(position, dam * __instance.m_damageMultiplier * __instance.m_base.m_playerData.friendlyFireMulti > HEAVYDAMAGETHRESHOLD);
            if (__instance.m_damageMultiplier >= 2) GuiManager.CrosshairLayer.ShowDeathIndicator(position);
        }

        // Uses the temporary variables which were initialized by BulletDamage() to show (and play the sound of) the "Red Floating Damage Counter"
        [HarmonyPrefix]
        [HarmonyPatch(typeof(CrosshairGuiLayer), nameof(CrosshairGuiLayer.PopFriendlyTarget))]
        public static bool CrosshairGuiLayer_PopFriendlyTarget(CrosshairGuiLayer __instance)
        {
            // Returning false replaces the game's friendly-target pop completely with the hit
            // indicator built from the last recorded bullet.
            __instance.ShowHitIndicator(s_TempBulletHitPos, s_TempBulletDam > HEAVYDAMAGETHRESHOLD);
            return false;
        }

        // Disables glowing Double-tap or Heavy-attack silhouettes to avoid players seeing silhouettes of others that's hiding behind a wall, for example.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayerSyncModelData), nameof(PlayerSyncModelData.RefreshGhostRenderersVisibility))]
        public static void PlayerSyncModelData_RefreshGhostRenderersVisibility(PlayerSyncModelData __instance)
        {
            // Cleared just before the game's refresh reads it, so ghost renderers never turn on.
            __instance.m_ghostEnabled = false;
        }


        // Hits a player with a Hk-51 mine stuck
        [HarmonyPrefix]
        [HarmonyPatch(typeof(GlueGunProjectile), nameof(GlueGunProjectile.OnProjectileCollision))]
        public static bool GlueGunProjectile_OnProjectileCollision(GlueGunProjectile __instance, Collider rayHitCollider)
        {
            // Anything that is not on the PlayerSynced layer goes on to the game's own collision
            // handling.
            var go = rayHitCollider.gameObject;
            if (go == null || go.layer != LayerMask.NameToLayer("PlayerSynced")) return true;

            var limb = go.GetComponent<Dam_PlayerDamageLimb>();
            // A synced collider without a limb component, such as the local capsule or a sentry
            // body, also falls through to the game's handling.
            if (limb == null) return true;

            // Adds one second of stickiness, clamped to 0–5: a timer of 2 becomes 3, while 4.5
            // becomes 5. The sticky damage itself is zero.
            limb.m_base.StickyDamage(0, Math.Clamp(limb.m_base.m_stickyTimer + 1f, 0f, 5f));
            // Destroys the projectile over the network, and returning false stops the game from
            // also processing the hit.
            __instance.SyncDestroy();
            return false;
        }


        // Make players "float" a bit while downed
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PLOC_Downed), nameof(PLOC_Downed.CommonEnter))]
        public static void PLOC_Downed_Pre_CommonEnter(PLOC_Downed __instance)
        {
            // Set before the game's enter logic runs, so that logic sees the flag.
            __instance.m_owner.Locomotion.WasWarpedIntoState = true;
        }


        // Make players "float" a bit while downed
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PLOC_Downed), nameof(PLOC_Downed.CommonExit))]
        public static void PLOC_Downed_Pre_CommonExit(PLOC_Downed __instance)
        {
            // Set again before exit, so leaving the downed state is handled the same way as
            // entering it.
            __instance.m_owner.Locomotion.WasWarpedIntoState = true;
        }


        [HarmonyPostfix]
        [HarmonyPatch(typeof(PLOC_Downed), nameof(PLOC_Downed.CommonEnter))]
        public static void PLOC_Downed_Post_CommonEnter(PLOC_Downed __instance)
        {
            // Fires whenever any player enters the downed state, not only the local one.
            a_OnPlayerDead?.Invoke(__instance.m_owner);
        }


        [HarmonyPostfix]
        [HarmonyPatch(typeof(Enemies.EnemyAllocator), nameof(Enemies.EnemyAllocator.OnEnemySpawned))]
        public static void EnemyAllocator_OnEnemySpawned(Enemies.pEnemySpawnData spawnData, Enemies.EnemyReplicator replicator)
        {
            // The enemy agent lives on the replicator's supplier object.
            var agent = (replicator.ReplicatorSupplier.gameObject).GetComponent<Enemies.EnemyAgent>();

            // Enemy data IDs below 100 are left untouched; only IDs of 100 and up get the handling
            // below.
            if (agent.EnemyDataID < 100) return;

            L.Debug($"A trackableAgent just spawned!\npID{agent.EnemyData.persistentID} | playerIdx{Player.PlayerManager.GetLocalPlayerAgent().CharacterID}");
            // Matches the tracker spawned for the local player: local character 2 matches enemy
            // data 102. Only that agent gets a fresh balancing block with a tiny TagTime.
            if (agent.EnemyDataID == Player.PlayerManager.GetLocalPlayerAgent().CharacterID + 100)
            {
                GameData.EnemyBalancingDataBlock dataBlock = new GameData.EnemyBalancingDataBlock()
                {
                    TagTime = 0.0001f
                };
                agent.EnemyBalancingData = dataBlock;
            }

            // Disables every collider on each agent with an ID of 100 or more, so shots and
            // movement pass through it.
            foreach (Collider c in agent.GetComponentsInChildren<Collider>())
                c.enabled = false;
        }
        #endregion

        #region SCORE
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Dam_PlayerDamageLimb), nameof(Dam_PlayerDamageLimb.BulletDamage)), HarmonyPatch(typeof(Dam_PlayerDamageLimb), nameof(Dam_PlayerDamageLimb.MeleeDamage))]
        public static void Dam_PlayerDamageLimb_Damage(Dam_PlayerDamageLimb __instance, Agents.Agent sourceAgent, float dam)
        {
            // In godmode no damage lands, so nothing is scored.
            if (s_Godmode) return;

            var liveAgent = __instance.GetBaseAgent();

            if (liveAgent == null || sourceAgent == null) return;

            // TryCast yields null when the source is not a player, so sentries, mines and enemies
            // never score.
            var source = sourceAgent.TryCast<PlayerAgent>();
            var target = liveAgent.TryCast<PlayerAgent>();


            if (source == null || target == null) return;

            // Health must be strictly below the scaled damage. With 10 health, a head hit of 6
            // gives 6 × 2 × 1 = 12, which is fatal; a hit scaling to exactly 10 is not.
            bool isFatal = target.Damage.Health < dam * __instance.m_damageMultiplier * __instance.m_base.m_playerData.friendlyFireMulti;


            // Setting Alive to false at once means a second hit in the same frame, before health
            // syncs, fails the Alive test and is not counted again.
            if (target.Alive && isFatal)
            {
                // Score updates go here
                target.Alive = false;
                // The kill feed updates on whichever machine runs this check, before the score is
                // routed.
                ScoreManager.Current.UpdateKillFeed(source, target);
                // A client sends a single kill to the master and returns, so only the master
                // changes the score.
                if (!SNet.IsMaster)
                {
                    NetworkAPI.InvokeEvent<NetworkManager.pScoreData>("SendScoreData", new NetworkManager.pScoreData() { 
                            playerIdx = source.CharacterID,
                            scoreType = ScoreManager.ScoreType.Kills,
                            scoreValue = 1
                        }, SNet_ChannelType.GameOrderCritical);
                    return;
                } 
                // On the master the kill is counted directly, with no network round trip.
                ScoreManager.Current.IncrementPlayerScore(1, ScoreManager.ScoreType.Kills, source);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayerAgent), nameof(PlayerAgent.OnDespawn))]
        public static void PlayerAgent_OnDespawn(PlayerAgent __instance)
        {
            // Only the master holds scores, so only the master wipes a departing player's.
            if (!SNet.IsMaster) return;
            ScoreManager.Current.WipePlayerScore(__instance);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(PlayerAgent), nameof(PlayerAgent.Setup))]
        public static void PlayerAgent_Setup(PlayerAgent __instance, int characterID)
        {
            // Stored before the marker check, so players with no marker are indexed too.
            s_PlayersByID[characterID] = __instance;
            // Some agents have no nav marker or marker object; for those, nothing is removed.
            if (__instance.NavMarker == null || __instance.NavMarker.m_marker == null) return;
            // Takes the player's navigation marker off the GUI marker layer.
            GuiManager.Current.m_navMarkerLayer.RemoveMarker(__instance.NavMarker.m_marker);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(LocalPlayerAgent), nameof(LocalPlayerAgent.Setup))]
        public static void LocalPlayerAgent_Setup(LocalPlayerAgent __instance)
        {
            // Adds collider to local player so that they can be hit.
            GameObject collider = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            // Parenting the capsule makes it follow the local player.
            collider.transform.parent = __instance.transform;
            // A Unity capsule is 2 units tall, so a y of 1 puts its bottom at the player's feet.
            collider.transform.localPosition = new Vector3(0, 1, 0); // Make middle of capsule at waist
            // Reduces the default 0.5 radius to 0.4 and keeps the height at 2.
            collider.transform.localScale = new Vector3(.8f, 1, .8f); // Make collider look actually like a player
            // PlayerSynced is the layer that the patched masks and collision checks look for.
            collider.layer = LayerMask.NameToLayer("PlayerSynced");
            // Only the renderer is disabled; the primitive's collider stays active for hits.
            collider.GetComponent<Renderer>().enabled = false;
        }


        /// <summary>
        /// Runs after each MoveNext step of the event coroutine.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(WardenObjectiveManager._ExcecuteEvent_d__148), nameof(WardenObjectiveManager._ExcecuteEvent_d__148.MoveNext))]
        public static void WardenObjectiveManager_ExecuteEvent(WardenObjectiveManager._ExcecuteEvent_d__148 __instance)
        {
            // A state of -1 means the coroutine has finished, so the custom event runs only once,
            // at the end.
            if(__instance.__1__state != -1) return;

            // Event types below 5000 are the game's own and are left alone.
            if ((int)__instance.eData.Type < 5000) return;
            switch (__instance.eData.Type)
            {
                case (GameData.eWardenObjectiveEventType)5000: // Game over! (Force reopens the HELP-lobby, used when one player reaches the score limit.)
                    // Restarts the session for everyone, and only then raises the gameplay-ended
                    // event.
                    SNet.Sync.SessionCommand(eSessionCommandType.RestartSession, 0);
                    a_OnGameplayEnded?.Invoke();
                    break;
                case (GameData.eWardenObjectiveEventType)5001: // After-game "Exit Premise" warden event. (used to warp back to HELP-lobby)
                    // Clearing godmode re-enables damage, camera shake and kill scoring.
                    s_Godmode = false;

                    PlayerAgent player = Player.PlayerManager.GetLocalPlayerAgent();
                    int total = PVPGameplayManager.Current.Arena.m_spawnPoints.Count;
                    // Each character is offset by a quarter of the spawn points. With seed 7 and 8
                    // points, ID 0 gives 7, and ID 1 gives (7 + 2) % 8 = 1.
                    float randomTarget = (LevelGeneration.Builder.SessionSeedRandom.m_seed + player.CharacterID * 0.25f * total) % total;
                    PVPGameplayManager.Current.WarpToSpawnPoint(player, Mathf.FloorToInt(randomTarget));

                    ScoreManager.Current.UpdateScoreboardUI();
                    // Fades over 5 seconds to the fog of the expedition's first dimension data, in
                    // Dimension_1.
                    EnvironmentStateManager.AttemptStartFogTransition(
                            GameData.GameDataBlockBase<GameData.DimensionDataBlock>.GetBlock(RundownManager.ActiveExpedition.DimensionDatas[0].DimensionData).DimensionData.DimensionFogData,
                        5f,
                        eDimensionIndex.Dimension_1
                    );
                    break;
            }
        }

        #endregion


        #region GAMEEVENTLOG
        /// <summary>
        /// Changing the prefab affects every log item created from it afterwards. The text moves
        /// right to leave room for the icon holder added below.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PUI_GameEventLog), nameof(PUI_GameEventLog.Setup))]
        public static void PUI_GameEventLog_Setup(PUI_GameEventLog __instance)
        {
            // Increase default item height AND sets item limit to 3
            __instance.m_logItemHeight = 32; // used to be 24
            __instance.m_limitNRLines = 3; // used to be 1
            __instance.m_logItemPrefab.transform.FindChild("text").localPosition = new Vector3(64, 0, 0); // used to be 32

            // Creates a weapon icon holder prefab-template object (the weapon icon itself is changed per spawn, this is only a holder)
            var holder = new GameObject("WeaponIconHolder") { transform = { parent = __instance.m_logItemPrefab.transform } };
            holder.AddComponent<RectTransform>();
            var spriteRenderer = holder.AddComponent<SpriteRenderer>();
            holder.layer = LayerMask.NameToLayer("UI");

            holder.transform.localPosition = new Vector3(24, 8, 0);
            // The holder is scaled 12 times and tinted semi-transparent orange.
            holder.transform.localScale = Vector3.one * 12.0f;
            spriteRenderer.color = new Color(1, 0.55f, 0, 0.8f);
        }

        // Makes Eventlog-item permanent, as long as not deleted by being "buried by new kills"
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PUI_GameEventLog_Item), nameof(PUI_GameEventLog_Item.SetAlphaScale))]
        public static void PUI_GameEventLog_Item_SetAlphaScale(ref float s)
        {
            // Forcing the alpha scale to 1 stops items from fading, so they only leave when newer
            // lines push them out.
            s = 1.0f;
        }
        #endregion

        #region WEAPONMODS
        [HarmonyPrefix]
        [HarmonyPatch(typeof(GlueGunProjectile), nameof(GlueGunProjectile.AttachToEnemyGO))]
        public static bool GlueGunProjectile_AttachToEnemyGO(GlueGunProjectile __instance, GameObject GO)
        {
            // Searches up from the hit object, so hitting any child of a player finds the agent.
            // Non-player targets fall through to the game's attach logic.
            var agent = GO.GetComponentInParent<PlayerAgent>();
            if (agent == null) return true;

            // Same stickiness rule as the collision patch: +1 second, clamped to 0–5.
            agent.Damage.StickyDamage(0, Math.Clamp(agent.Damage.m_stickyTimer + 1f, 0f, 5f));
            __instance.SyncDestroy();
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(MineDeployerInstance_Detonate_Explosive), nameof(MineDeployerInstance_Detonate_Explosive.DoExplode))]
        public static bool MineDeployerInstance_Detonate_Explosive_DoExplode(MineDeployerInstance_Detonate_Explosive __instance, float offsetDistance)
        {
            // Replaces the game's DoExplode entirely, because every path returns false. Sound and
            // effect play on every machine.
            Vector3 position = __instance.transform.position;
            CellSound.Post(AK.EVENTS.STICKYMINEEXPLODE, position);
            FX_EffectSystem.FX_EffectBase_Poolable fX_EffectBase_Poolable = MineDeployerInstance_Detonate_Explosive.s_explosionPool.AquireEffect();

            // The local explosion direction is turned into world space, and it sets both the
            // effect rotation and the damage capsule.
            var transformedDir = __instance.transform.TransformDirection(__instance.m_explosionDirection.normalized);

            Quaternion rotation = Quaternion.LookRotation(transformedDir, Vector3.up);
            fX_EffectBase_Poolable.Play(null, position, rotation);

            Il2CppSystem.Action Il2CppExplosion;

            // Damage and noise are applied only on the master, so each explosion hurts once no
            // matter how many players see it.
            if (SNet.IsMaster)
            {
                float min = __instance.m_damageMin;
                float max = __instance.m_damageMax;
                if (__instance.m_core.Owner != null) 
                {
                    // Both ends of the damage range pass through the owner's ExplosiveResistance
                    // modifier; with no owner, the raw values are used.
                    min = AgentModifierManager.ApplyModifier(__instance.m_core.Owner, AgentModifier.ExplosiveResistance, min);
                    max = AgentModifierManager.ApplyModifier(__instance.m_core.Owner, AgentModifier.ExplosiveResistance, max);
                }
                // The capsule starts offsetDistance along the blast direction and counts the owner
                // as the attacker.
                ExplosionDamageUtils.AttributableExplosionDamageCapsule(__instance.m_core.Owner, __instance.m_core.Damagable, position + transformedDir * offsetDistance, transformedDir, __instance.m_radius, __instance.m_distanceMin, __instance.m_distanceMax, min, max, __instance.m_explosionTargetMask, __instance.m_explosionBlockMask, __instance.m_addForce, __instance.m_explosionForce);

                NM_NoiseData nm_NoiseData = new NM_NoiseData
                {
                    noiseMaker = null,
                    position = __instance.transform.position + __instance.transform.forward,
                    radiusMin = 0f,
                    radiusMax = 20f,
                    yScale = 1f,
                    node = __instance.m_core.CourseNode,
                    type = NM_NoiseType.Detectable,
                    includeToNeightbourAreas = true,
                    raycastFirstNode = false
                };
                System.GC.KeepAlive(nm_NoiseData);
                NoiseManager.MakeNoise(nm_NoiseData);
            }

            // The completion callback runs only when one is set; either way the original method is
            // skipped.
            if ((Il2CppExplosion = __instance.OnDetonationDone) == null) return false;
            Il2CppExplosion.Invoke();

            return false;
        }

        #endregion
    }

    /// <summary>
    /// A stand-alone health component for sentry guns. Only bullet, explosion and melee damage
    /// lower its health, and every other damage call does nothing.
    /// </summary>
    public class SentryGunDamage : MonoBehaviour
    {
        public static FX_EffectSystem.FX_Pool ExplosionVFX
        {
            get
            {
                // The effect pool is looked up on first use and cached in s_ExplosionVFX for later
                // explosions.
                if(s_ExplosionVFX == null)
                {
                    s_ExplosionVFX = FX_EffectSystem.FX_Manager.GetEffectPool(AssetShards.AssetShardManager.GetLoadedAsset<GameObject>("Assets/AssetPrefabs/FX_Effects/FX_Tripmine.prefab"));
                }
                return s_ExplosionVFX;
            }
        }

        private static FX_EffectSystem.FX_Pool s_ExplosionVFX;
        /// <summary>
        /// Starting health, which is also the divisor in GetHealthRel.
        /// </summary>
        private float m_Health = 25f;

        /// <summary>
        /// Il2Cpp-backed MonoBehaviours are built from a native pointer, which is passed to the
        /// base class.
        /// </summary>
        public SentryGunDamage(nint value) : base(value)
        { }

        public void BulletDamage(float dam, Agents.Agent sourceAgent, Vector3 position, Vector3 direction, Vector3 normal, bool allowDirectionalBonus = false, float staggerMulti = 1f, float precisionMulti = 1f)
        {
            // Bullets take full damage with no multipliers. From 25, three hits of 10 leave 15,
            // then 5, then -5, and the third hit destroys the gun.
            Health -= dam;
        }

        public void ExplosionDamage(float dam, Vector3 sourcePos, Vector3 force)
        {
            Health -= dam;
        }

        public void MeleeDamage(float dam, Agents.Agent sourceAgent, Vector3 position, Vector3 direction, float staggerMulti = 1f, float precisionMulti = 1f, float environmentMulti = 1f, float backstabberMulti = 1f, float sleeperMulti = 1f, bool skipLimbDestruction = false, DamageNoiseLevel damageNoiseLevel = DamageNoiseLevel.None)
        {
            // Melee damage is scaled only by environmentMulti; the other multipliers are ignored.
            Health -= dam * environmentMulti;
        }

        public void FireDamage(float dam, Agents.Agent sourceAgent)
        {
        }

        public void FreezeDamage(float dam, Agents.Agent sourceAgent)
        {
        }

        public void GlueDamage(float glueAmount)
        {
        }

        public void PushDamage(float dam, Agents.Agent sourceAgent, Vector3 position, Vector3 direction)
        {
        }

        public void TentacleAttackDamage(float dam, Agents.Agent sourceAgent, Vector3 position)
        {
        }

        public void TentacleTrapGrabDamage(float dam, uint staticEnemyID)
        {
        }

        public void ParasiteTrapDamage(float dam, uint staticEnemyID)
        {
        }

        public void TentacleTankGrabDamage(float dam, Agents.Agent sourceAgent)
        {
        }

        public void TentacleGrabStop()
        {
        }

        public void ShooterProjectileDamage(float dam, Vector3 position)
        {
        }

        public void FallDamage(float dam)
        {
        }

        public void NoAirDamage(float dam)
        {
        }

        public void ParasiteDamage(float dam)
        {
        }

        public IDamageable GetBaseDamagable()
        {
            // Wraps this component's own native pointer as the IDamageable.
            return new IDamageable(Pointer);
        }

        public Agents.Agent GetBaseAgent()
        {
            // Reports no owning agent, so callers that need one find nothing behind the sentry.
            return null;
        }

        public float GetHealthRel()
        {
            // Health as a 0 to 1 fraction of the starting value of 25.
            return Health / 25f;
        }

        public void DestroySentrygun()
        {
            // The explosion plays at the sentry, facing along its up axis, before the item is
            // despawned through the replication manager.
            ExplosionVFX.AquireEffect().Play(null, SentryGun.transform.position, Quaternion.LookRotation(SentryGun.transform.up));
            CellSound.Post(AK.EVENTS.STICKYMINEEXPLODE, SentryGun.transform.position);
            ItemReplicationManager.DeSpawn(SentryGun.Replicator);
        }

        public bool IgnoreGlue => true;

        public string DebugName => "Sentinel";

        public uint TempSearchID { get; set; }

        public Vector3 DamageTargetPos => transform.position;

        public float Health 
        { 
            get
            {
                return m_Health;
            }
            set
            {
                // Tracks whether health was above zero before the write, so only the crossing to
                // zero triggers destruction.
                bool wasAlive = m_Health > 0f;
                m_Health = value;
                // Only the write that brings health to zero or below destroys the gun, so later
                // hits don't explode or despawn it again.
                if (wasAlive && m_Health <= 0f)
                    DestroySentrygun();
            }
        }

        public void Awake()
        {
            // Finds the owning sentry above this object, which DestroySentrygun needs; the
            // component must therefore sit under a SentryGunInstance.
            SentryGun = base.GetComponentInParent<SentryGunInstance>();
        }

        public SentryGunInstance SentryGun { get; set; }
    }
}
