/*
 * Describes a weapon that can be placed in a level: the pickup tier it belongs to, a weight value
 * and the gear it spawns as, stored as a serialized gear JSON string.
 */
using GTFOGlobalOffensive.LevelGen;
using UnityEngine;
using GameData;
using Gear;

namespace GTFOGlobalOffensive.CustomData
{
    /// <summary>
    /// Passing itself as T gives this class its own static s_AllBlocks and s_BlocksByID, separate
    /// from any other datablock type.
    /// </summary>
    public class LevelSpawnedWeaponDatablock : CustomDatablockBase<LevelSpawnedWeaponDatablock>
    {
        /// <summary>
        /// Uses the three-tier enum nested in WeaponPickupMarker (Weak, Standard, Power), the same
        /// tiers a marker rolls between.
        /// </summary>
        public WeaponPickupMarker.eWeaponType WeaponTier { get; set; }
        /// <summary>
        /// Defaults to 1 when a block leaves it unset.
        /// </summary>
        public float Weight { get; set; } = 1f;
        /// <summary>
        /// Default gear as JSON: a version, a display name, a component table whose entries pair a
        /// component number "c" with a value "v", decal and pattern transforms, and a public name.
        /// </summary>
        public string GearJson { get; set; } = "{\"Ver\":1,\"Name\":\"Shelling S49\",\"Packet\":{\"Comps\":{\"Length\":16,\"a\":{\"c\":2,\"v\":8},\"b\":{\"c\":3,\"v\":108},\"c\":{\"c\":4,\"v\":8},\"d\":{\"c\":5,\"v\":1},\"e\":{\"c\":6,\"v\":1},\"f\":{\"c\":7,\"v\":2},\"g\":{\"c\":8,\"v\":16},\"h\":{\"c\":9,\"v\":15},\"i\":{\"c\":10,\"v\":27},\"j\":{\"c\":11,\"v\":27},\"k\":{\"c\":12,\"v\":38},\"l\":{\"c\":16,\"v\":21},\"m\":{\"c\":19,\"v\":18},\"n\":{\"c\":23,\"v\":8},\"o\":{\"c\":25,\"v\":3}},\"MatTrans\":{\"tDecalA\":{\"position\":{\"x\":-0.098,\"y\":-0.07,\"normalized\":{\"x\":-0.813733459,\"y\":-0.5812382,\"magnitude\":1.0,\"sqrMagnitude\":1.0},\"magnitude\":0.120432548,\"sqrMagnitude\":0.014504},\"scale\":0.05},\"tDecalB\":{\"position\":{\"x\":-0.098,\"y\":-0.07,\"normalized\":{\"x\":-0.813733459,\"y\":-0.5812382,\"magnitude\":1.0,\"sqrMagnitude\":1.0},\"magnitude\":0.120432548,\"sqrMagnitude\":0.014504},\"scale\":0.04},\"tPattern\":{\"position\":{\"x\":-0.09,\"y\":-0.03,\"normalized\":{\"x\":-0.9486833,\"y\":-0.316227764,\"magnitude\":1.0,\"sqrMagnitude\":1.0},\"magnitude\":0.09486833,\"sqrMagnitude\":0.009000001},\"angle\":-90.0,\"scale\":0.1}},\"publicName\":{\"data\":\"Shelling S49\"}}}";
    }
}
