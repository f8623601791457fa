/*
 * Generic base for custom datablocks: each closed subclass T gets its own static block list, ID
 * lookup and a persistent ID.
 */
using GTFOGlobalOffensive.LevelGen;
using UnityEngine;
using GameData;
using System.Collections.Generic;
using Player;

namespace GTFOGlobalOffensive.CustomData
{
    public class CustomDatablockBase<T> where T : CustomDatablockBase<T>
    {
        public static List<T> s_AllBlocks;
        public static Dictionary<uint, T> s_BlocksByID;

        public uint PersistentID { get; set; }
    }
}
