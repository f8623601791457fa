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

// The arena: the local master and one other player, then the expedition starts.
var arena = Host.NewLevel(isMaster: true);
var alice = Host.SpawnPlayer(0, "Alice", true, arena.m_spawnPoints[0].position);
var bob = Host.SpawnPlayer(1, "Bob", false, arena.m_spawnPoints[1].position);
Host.StartExpedition();

Console.WriteLine("Expedition started. Weapon pickups:");
foreach (var marker in arena.GetComponentsInChildren<GTFOGlobalOffensive.LevelGen.WeaponPickupMarker>())
{
    var tier = ItemSpawningManager.WeakWeapons.Contains(marker.GetRandomGear()) ? "Weak"
        : ItemSpawningManager.StandardWeapons.Contains(marker.GetRandomGear()) ? "Standard" : "Power";
    Console.WriteLine($"  #{marker.Weapon.Index} {tier,-8} {marker.Weapon.rf_m_Interaction.Value.Text}");
}
foreach (var agent in UnityEngine.Object.FindObjectsOfType<Enemies.EnemyAgent>())
    Console.WriteLine($"Tracking agent {agent.EnemyDataID} follows {agent.transform.parent.name}, colliders {(agent.GetComponent<UnityEngine.Collider>().enabled ? "on" : "off")}, god mode {(GTFOGlobalOffensive.Patch.s_Godmode ? "on" : "off")}");
