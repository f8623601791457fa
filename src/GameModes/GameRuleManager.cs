/*
 * Holds match settings in one component that stores itself in Current on Awake, so other code
 * reads the rules through GameRuleManager.Current. Every setting starts at a built-in default, and
 * deathmatch is the initial game mode. Three AmmoSettings instances give separate unlimited,
 * relative-value and capacity settings for standard, special and class ammo.
 */
using Gear;
using GTFOGlobalOffensive.Managers;
using Player;
using UnityEngine;

namespace GTFOGlobalOffensive.GameModes
{
    public class GameRuleManager : MonoBehaviour
    {
        /// <summary>
        /// Per-ammo-type settings; DefaultRelativeValue, 100 unless changed, is the reserve a
        /// freshly built pickup weapon of that type gets.
        /// </summary>
        public class AmmoSettings
        {
            public bool UnlimitedAmmo { get; set; } = false;
            public bool UnlimitedClip { get; set; } = false;

            public float DefaultRelativeValue { get; set; } = 100f;
            public float CapacityMulti { get; set; } = 1f;
        }

        /// <summary>
        /// Holds whichever instance ran Awake last, and stays null until one has.
        /// </summary>
        public static GameRuleManager Current;

        /// <summary>
        /// Starts as a deathmatch instance, whose rules report a default score limit of 25 that
        /// matches ScoreLimit below.
        /// </summary>
        public iPVPGameMode ActiveGameMode { get; set; } = new GameMode_DeathMatch();

        public ScoreManager.ScoreType WinCondition { get; set; }
        public int ScoreLimit { get; set; } = 25;
        public float TimeLimit { get; set; } = -1;
        public float RespawnTime { get; set; } = 3;
        public bool RespawnsEnabled { get; set; } = true;
        public float HealthMultiplier { get; set; } = 1;
        public float GravityMultiplier { get; set; } = 1;
        public float SpeedMultiplier { get; set; } = 1;
        public float JumpMultiplier { get; set; } = 1;
        public float FallDamageMultiplier { get; set; } = 1;
        public float DefaultHealthRel { get; set; } = 1;

        public AmmoSettings StandardAmmo { get; set; } = new AmmoSettings();
        public AmmoSettings SpecialAmmo { get; set; } = new AmmoSettings();
        public AmmoSettings ClassAmmo { get; set; } = new AmmoSettings();

        public uint DefaultStandardWeapon { get; set; } = 13;
        public uint DefaultSpecialWeapon { get; set; } = 16;
        public uint DefaultClassWeapon { get; set; }
        public uint DefaultMeleeWeapon { get; set; }

        public bool RandomizeGear { get; set; } = false;
        /// <summary>
        /// Seconds a pickup waits after being used before its marker rerolls the weapon.
        /// </summary>
        public float WeaponRespawnTime { get; set; } = 45;

        public GameRuleManager(System.IntPtr value) : base(value) { }

        public void Awake()
        {
            Current = this;
        }
    }
}
