// Plays the host's part: the loader loads the plug-in, the game starts, and one short round is played.
using System;
using System.Linq;
using GTFOGlobalOffensive.Managers;
using Stubs;

Host.Start();

Console.WriteLine("Managers:");
foreach (var name in new[] { "PVPGameplayManager", "GameRuleManager", "ScoreManager", "ItemSpawningManager", "CustomDataManager" })
    Console.WriteLine($"  {name}: {(UnityEngine.Resources.FindObjectsOfTypeAll(Il2CppInterop.Runtime.Il2CppType.Of<UnityEngine.GameObject>()).Any(o => o.name == name) ? "created" : "missing")}");

Console.WriteLine("Weapons by tier:");
Console.WriteLine("  Weak:     " + string.Join(", ", ItemSpawningManager.WeakWeapons.Select(g => g.PublicGearName)));
Console.WriteLine("  Standard: " + string.Join(", ", ItemSpawningManager.StandardWeapons.Select(g => g.PublicGearName)));
Console.WriteLine("  Power:    " + string.Join(", ", ItemSpawningManager.PowerWeapons.Select(g => g.PublicGearName)));
