/*
 * Contract for a PVP game mode: a setup call, callbacks for match events, and a GameModeRules
 * value giving defaults and allowed ranges for score, time, respawn and team settings.
 */
using GTFOGlobalOffensive.Managers;

namespace GTFOGlobalOffensive.GameModes
{
    public interface iPVPGameMode
    {
        void Setup();

        void OnGameplayStart();
        void OnPVPStart();
        void OnPlayerDeath();
        void OnScoreUpdated(ScoreManager.ScoreType scoreType, int value);

        struct GameModeRules
        {
            public ScoreManager.ScoreType WinCondition;

            public int DefaultScoreLimit;
            public MinMax ScoreLimitBounds;
            
            public bool TimeLimitByDefault;
            public float DefaultTimeLimit;
            public MinMax TimeLimitBounds;

            //Respawn Settings
            public bool AutoRespawn;
            /// <summary>
            /// Respawn time is whole seconds here, while GameRuleManager.RespawnTime is a float.
            /// </summary>
            public int RespawnTimeDefault;
            public MinMax RespawnTimeBounds;

            //Team Settings
            public bool UseTeams;
        }

        iPVPGameMode.GameModeRules Rules { get; }
    }
}
