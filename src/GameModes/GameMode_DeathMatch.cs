/*
 * Free-for-all mode scored by kills, with no teams and automatic respawn. Its rules give defaults
 * and allowed ranges for score limit, time limit and respawn delay, and its lifecycle hooks do
 * nothing.
 */
using GTFOGlobalOffensive.Managers;
using Player;

namespace GTFOGlobalOffensive.GameModes
{
    public class GameMode_DeathMatch : iPVPGameMode
    {
        public ScoreManager.ScoreType WinCondition => ScoreManager.ScoreType.Kills;

        public MinMax ScoreLimitBounds => new MinMax() { Min = 1, Max = 100 };
        public MinMax TimeLimitBounds => new MinMax() { Min = 60, Max = 1800 };

        public bool AutoRespawn => true;
        public bool UseTeams => false;

        /// <summary>
        /// Built anew on each read: 25 kills by default within 1 to 100, time limit off by default
        /// with 300 s within 60 to 1800, and respawn after 3 s within 1 to 30.
        /// </summary>
        public iPVPGameMode.GameModeRules Rules => new iPVPGameMode.GameModeRules()
        {
            WinCondition = WinCondition,
            DefaultScoreLimit = 25,
            ScoreLimitBounds = ScoreLimitBounds,
            TimeLimitByDefault = false,
            DefaultTimeLimit = 300,
            TimeLimitBounds = TimeLimitBounds,
            AutoRespawn = true,
            RespawnTimeDefault = 3,
            RespawnTimeBounds = new MinMax() { Min = 1, Max = 30},
            UseTeams = false,
        };

        public void OnGameplayStart() { }
        public void OnPlayerDeath() { }
        public void OnPVPStart() { }
        public void OnScoreUpdated(ScoreManager.ScoreType scoreType, int value) { }
        public void Setup() { }
    }
}
