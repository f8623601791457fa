/*
 * Loads custom JSON datablocks into the static lists and by-ID dictionaries of
 * CustomDatablockBase<T>, and writes a starter file when none exists. Initialize creates the
 * custom folder first, then loads the only block type registered here,
 * LevelSpawnedWeaponDatablock. It must run before ItemSpawningManager.LoadWeapons or
 * PVPGameplayManager.RefreshPlayerInventory read those statics.
 */
using BepInEx.Unity.IL2CPP.Utils.Collections;
using GameData;
using GTFO.API;
using GTFOGlobalOffensive.CustomData;
using GTFOGlobalOffensive.LevelGen;
using GTFOGlobalOffensive.Utils;
using MTFO.Managers;
using SNetwork;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace GTFOGlobalOffensive.Managers
{
    public class CustomDataManager : MonoBehaviour
    {
        public CustomDataManager(System.IntPtr value) : base(value)
        {

        }

        /// <summary>
        /// One set of options serves both reading and writing: AllowTrailingCommas lets hand-edited
        /// files with a trailing comma still parse, and WriteIndented makes the generated template
        /// readable.
        /// </summary>
        public static JsonSerializerOptions SerializerOptions = new JsonSerializerOptions()
        {
            AllowTrailingCommas = true,
            WriteIndented = true
        };

        public static void Initialize()
        {
            if (!Directory.Exists(ConfigManager.CustomPath))
                Directory.CreateDirectory(ConfigManager.CustomPath);

            LoadCustomDataBlock<LevelSpawnedWeaponDatablock>();
        }

        public static void LoadCustomDataBlock<T>() where T : CustomDatablockBase<T>, new()
        {
            // The name follows the type, e.g. LevelSpawnedWeaponDatablock maps to
            // CustomData_LevelSpawnedWeaponDatablock.json.
            string blockPath = Path.Combine(ConfigManager.CustomPath, $"CustomData_{typeof(T).Name}.json");

            List<T> customDataList;

            //generate a template file
            if (!File.Exists(blockPath))
            {
                List<T> list = new List<T>();
                // The template holds one default-constructed entry, which is also used as the live
                // data for this run.
                list.Add(new T());

                customDataList = list;

                File.WriteAllText(blockPath, JsonSerializer.Serialize(customDataList, SerializerOptions));

                CustomDatablockBase<T>.s_AllBlocks = customDataList;
            }

            //load data
            else
            {
                customDataList = JsonSerializer.Deserialize<List<T>>(File.ReadAllText(blockPath), SerializerOptions);
                CustomDatablockBase<T>.s_AllBlocks = customDataList;
            }

            // A new dictionary is built on each call, so reloading replaces the previous index
            // instead of merging into it.
            CustomDatablockBase<T>.s_BlocksByID = new Dictionary<uint, T>();

            //populate by id dictionary
            foreach (var item in CustomDatablockBase<T>.s_AllBlocks)
            {
                // Dictionary.Add throws on a repeated key, so every PersistentID in the file must
                // be unique.
                CustomDatablockBase<T>.s_BlocksByID.Add(item.PersistentID, item);
            }
        }
    }
}
