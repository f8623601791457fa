/*
 * Keeps a four-slot score table indexed by CharacterID, with the master as the only client that
 * acts on changes. On the master, each increment or wipe redraws the scoreboard, broadcasts the
 * whole table through the UpdateScore network event, raises a_OnScoreUpdated and checks the win
 * condition. On other clients, SetScore overwrites the table with the received copy and redraws
 * it. Reaching the score limit plays the winner's victory events once per game. Kill-feed lines
 * get the killer's weapon icon through gear icon callbacks, which are deregistered when gameplay
 * ends and the table is reset.
 */
using GameData;
using GTFO.API;
using GTFOGlobalOffensive.Enums;
using GTFOGlobalOffensive.GameModes;
using GTFOGlobalOffensive.Utils;
using LevelGeneration;
using Player;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace GTFOGlobalOffensive.Managers
{
    public class ScoreManager : MonoBehaviour
    {
        public ScoreManager(System.IntPtr value) : base(value)
        {

        }

        public static ScoreManager Current;

        public event Action a_OnScoreUpdated;
        /// <summary>
        /// The table has exactly four slots to match the four fields of pScoreboard; a player's
        /// slot is their CharacterID.
        /// </summary>
        private ScoreData[] m_ScoresByPlayerIdx = new ScoreData[4];

        /// <summary>
        /// Checksums of the registered icon callbacks, kept so they can be deregistered later.
        /// </summary>
        public List<uint> IconTargetCallbacks = new List<uint>();
        /// <summary>
        /// A latch so that game over fires only once per game; it is reset when gameplay ends.
        /// </summary>
        private bool m_GameOver;

        /// <summary>
        /// The member names must match the ScoreData field names, because UpdateClientScores finds
        /// the win-condition field by WinCondition.ToString().
        /// </summary>
        public enum ScoreType
        {
            Kills = 0,
            Assists = 1,
            Deaths = 2,
            Objective = 3
        }

        public struct ScoreData
        {
            public int Kills;
            public int Assists;
            public int Deaths;
            public int Objective;
        }

        public void Awake()
        {
            Current = this;

            // Every client counts deaths locally, but only the master broadcasts them. On other
            // clients the local change is replaced by the next SetScore.
            Patch.a_OnPlayerDead += (player) =>
                IncrementPlayerScore(1, ScoreType.Deaths, player)
            ;

            Patch.a_OnGameplayEnded += () =>
            {
                StopAllCoroutines();

                //Reset Scoreboard
                m_ScoresByPlayerIdx = new ScoreData[4];
                m_GameOver = false;

                ClearIconTargetCallbacks();
            };
        }

        /// <summary>
        /// Receivers call this from the UpdateScore network event. It replaces all four slots and
        /// does not check the win condition.
        /// </summary>
        public void SetScore(NetworkManager.pScoreboard scoreboard)
        {
            m_ScoresByPlayerIdx[0] = scoreboard.scoreData_0;
            m_ScoresByPlayerIdx[1] = scoreboard.scoreData_1;
            m_ScoresByPlayerIdx[2] = scoreboard.scoreData_2;
            m_ScoresByPlayerIdx[3] = scoreboard.scoreData_3;

            UpdateScoreboardUI();
        }


        public void IncrementPlayerScore(int value, ScoreType type, PlayerAgent player)
        {
            IncrementPlayerScore(value, type, player.CharacterID);
        }

        public void IncrementPlayerScore(int value, ScoreType type, int playerIdx)
        {
            // An index outside 0 to 3 is ignored, e.g. -1 or 4 changes nothing.
            if (playerIdx < 0 || playerIdx >= m_ScoresByPlayerIdx.Length)
                return;

            switch (type)
            {
                case ScoreType.Kills:
                    m_ScoresByPlayerIdx[playerIdx].Kills += value;
                    break;
                case ScoreType.Assists:
                    m_ScoresByPlayerIdx[playerIdx].Assists += value;
                    break;
                case ScoreType.Deaths:
                    m_ScoresByPlayerIdx[playerIdx].Deaths += value;
                    break;
                case ScoreType.Objective:
                    m_ScoresByPlayerIdx[playerIdx].Objective += value;
                    break;
            }

            // On a non-master client this returns at once, so the increment stays local.
            UpdateClientScores();
        }

        public void WipePlayerScore(PlayerAgent player)
        {
            WipePlayerScore(player.CharacterID);
        }

        public void WipePlayerScore(int playerIdx)
        {
            // Replaces the slot with a zeroed ScoreData.
            m_ScoresByPlayerIdx[playerIdx] = new ScoreData();

            UpdateClientScores();
        }

        public int GetPlayerScore(PlayerAgent player, ScoreType type)
        {
            return GetPlayerScore(player.CharacterID, type);
        }

        /// <summary>
        /// An unknown score type returns -1.
        /// </summary>
        public int GetPlayerScore(int playerIdx, ScoreType type)
        {
            switch (type)
            {
                case ScoreType.Kills:
                    return m_ScoresByPlayerIdx[playerIdx].Kills;
                case ScoreType.Assists:
                    return m_ScoresByPlayerIdx[playerIdx].Assists;
                case ScoreType.Deaths:
                    return m_ScoresByPlayerIdx[playerIdx].Deaths;
                case ScoreType.Objective:
                    return m_ScoresByPlayerIdx[playerIdx].Objective;
                default:
                    return -1;
            }
        }

        public void UpdateClientScores()
        {
            if (!SNetwork.SNet.IsMaster)
                return;

            UpdateScoreboardUI();

            NetworkManager.pScoreboard scoreboard = new NetworkManager.pScoreboard()
            {
                scoreData_0 = m_ScoresByPlayerIdx[0],
                scoreData_1 = m_ScoresByPlayerIdx[1],
                scoreData_2 = m_ScoresByPlayerIdx[2],
                scoreData_3 = m_ScoresByPlayerIdx[3]
            };
           
            NetworkAPI.InvokeEvent("UpdateScore", scoreboard);

            a_OnScoreUpdated?.Invoke();

            //iterate over each entry in the score and check if the player has met the win condition
            for (int i = 0; i < 4; i++)
            {
                // The rule's enum name selects a field by reflection, e.g. Kills reads
                // ScoreData.Kills from the boxed copy of the slot.
                FieldInfo field = typeof(ScoreData).GetField(GameRuleManager.Current.WinCondition.ToString());
                int value = (int)field.GetValue(m_ScoresByPlayerIdx[i]);

                // Slots are checked in order 0 to 3, so in a tie the lowest index wins, e.g. with
                // a limit of 20 and slots 1 and 2 both at 20, slot 1 wins. The early return and
                // the m_GameOver flag stop further game-over triggers.
                if (value >= GameRuleManager.Current.ScoreLimit && !m_GameOver)
                {
                    m_GameOver = true;
                    TriggerGameOver(Patch.s_PlayersByID[i]);
                    return;
                }
            }
        }

        public void UpdateScoreboardUI()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Only players present in the level are listed, each read from the slot at their
            // CharacterID.
            for (int i = 0; i < PlayerManager.PlayerAgentsInLevel.Count; i++)
            {
                //get player agent
                var player = PlayerManager.PlayerAgentsInLevel[i];
                int score;

                switch (GameRuleManager.Current.WinCondition)
                {
                    case ScoreType.Kills:
                        score = m_ScoresByPlayerIdx[player.CharacterID].Kills;
                        break;
                    case ScoreType.Assists:
                        score = m_ScoresByPlayerIdx[player.CharacterID].Assists;
                        break;
                    case ScoreType.Deaths:
                        score = m_ScoresByPlayerIdx[player.CharacterID].Deaths;
                        break;
                    case ScoreType.Objective:
                        score = m_ScoresByPlayerIdx[player.CharacterID].Objective;
                        break;
                    default:
                        score = m_ScoresByPlayerIdx[player.CharacterID].Kills;
                        break;
                }

                string ownerName = (player.Owner.NickName ?? "");

                // This pads to a 24-character name column without truncating longer names, e.g.
                // "Bob" plus 21 spaces followed by "| 5".
                ownerName = ownerName.PadRight(24);

                ownerName += $"| {score}\n";

                stringBuilder.Append(ownerName);
            }

            // The warden objective panel's header and items are reused to show the scoreboard.
            GuiManager.PlayerLayer.m_wardenObjective.m_header.SetText("Score Board");
            GuiManager.PlayerLayer.m_wardenObjective.SetItems(stringBuilder.ToString());
        }

        public void TriggerGameOver(PlayerAgent winningPlayer)
        {
            if (winningPlayer.IsLocallyOwned)
            {
                PlayerVoiceManager.WantToSay(winningPlayer.CharacterID, AK.EVENTS.PLAY_ENCOUNTEROVERGOOD01_1A);
            }

            // The winner announcement goes out as untranslated intel text on the first event,
            // along with its sound.
            var intel = new Localization.LocalizedText()
            {
                UntranslatedText = winningPlayer.Owner.NickName + " Wins!"
            };

            var events = new Il2CppSystem.Collections.Generic.List<WardenObjectiveEventData>();

            events.Add(new WardenObjectiveEventData()
            {
                Type = eWardenObjectiveEventType.None,
                WardenIntel = intel,
                SoundID = AK.EVENTS.DESERT_BOSS_ROAR_DISTANT
            });

            // The fog change starts after 5 seconds and transitions over 5 seconds in the main
            // layer of dimension 1.
            events.Add(new WardenObjectiveEventData()
            {
                Type = eWardenObjectiveEventType.SetFogSettings,
                FogSetting = 1000,
                FogTransitionDuration = 5,
                Delay = 5,
                Layer = LG_LayerType.MainLayer,
                DimensionIndex = eDimensionIndex.Dimension_1
            });

            // This event uses the raw type value 5000 and runs after 12 seconds.
            events.Add(new WardenObjectiveEventData()
            {
                Type = (eWardenObjectiveEventType)5000,
                Delay = 12
            });

            // All three events are passed at once, and their own Delay values space them out.
            WardenObjectiveManager.CheckAndExecuteEventsOnTrigger(
                events,
                eWardenObjectiveEventTrigger.None,
                true
            );
        }

        public void UpdateKillFeed(PlayerAgent killer, PlayerAgent dead)
        {
            PUI_GameEventLog gameEventLog = GuiManager.Current.m_playerLayer.m_gameEventLog;
            // Caps the event log at three lines.
            gameEventLog.m_limitNRLines = 3;

            gameEventLog.AddLogItem($"<color=orange>{killer.Owner.NickName}</color> <color=red>Killed</color> <color=orange>{dead.Owner.NickName}</color>", eGameEventChatLogType.Extraction);

            // Reads the last entry in m_logItems, treating it as the line just added, and finds
            // its WeaponIconHolder child.
            var logChild = gameEventLog.m_logItems[gameEventLog.m_logItems.Count - 1].gameObject.transform;

            var iconHolderTransform = logChild.transform.FindChild("WeaponIconHolder");
            var iconHolder = iconHolderTransform.gameObject.GetComponent<SpriteRenderer>();

            Gear.GearIDRange killerGear = killer.Inventory.WieldedItem.GearIDRange;

            // The checksum is stored for ClearIconTargetCallbacks. Repeated kills with the same
            // gear add the same checksum more than once.
            IconTargetCallbacks.Add(killerGear.GetChecksum());
            Gear.GearManager.RegisterAsGearIconTargetCallback(
                killerGear.GetChecksum(),
                eGearIconType.Icon,
                "killerWeapon",
                (Action<RenderTexture>)(
                    (iconTexture) => {
                        // When the icon render is delivered, its texture is applied to this kill
                        // line's sprite.
                        GearIconRendering.SetSpriteTexture(killerGear.GetChecksum(), iconHolder, iconTexture);
                    }
                )
            );
        }

        public void ClearIconTargetCallbacks()
        {
            // Deregisters each stored checksum under the same icon type and key that were used to
            // register it, then empties the list.
            foreach (var callback in IconTargetCallbacks)
            {
                Gear.GearManager.DeregisterAsGearIconTargetCallback(callback, eGearIconType.Icon, "killerWeapon");
            }

            IconTargetCallbacks.Clear();
        }
    }
}
