// Plays the host's part: the loader loads the plug-in, the game starts, and one short round is played.
using System;
using System.Linq;
using GTFOGlobalOffensive.Managers;
using Stubs;

// Start-up must come first, since the manager check and the weapon tier lists below read what it
// sets up.
Host.Start();

Console.WriteLine("Managers:");
// A manager counts as created when some GameObject has exactly that name; a name that matches none
// prints missing.
foreach (var name in new[] { "PVPGameplayManager", "GameRuleManager", "ScoreManager", "ItemSpawningManager", "CustomDataManager" })
    Console.WriteLine($"  {name}: {(UnityEngine.Resources.FindObjectsOfTypeAll(Il2CppInterop.Runtime.Il2CppType.Of<UnityEngine.GameObject>()).Any(o => o.name == name) ? "created" : "missing")}");

Console.WriteLine("Weapons by tier:");
Console.WriteLine("  Weak:     " + string.Join(", ", ItemSpawningManager.WeakWeapons.Select(g => g.PublicGearName)));
Console.WriteLine("  Standard: " + string.Join(", ", ItemSpawningManager.StandardWeapons.Select(g => g.PublicGearName)));
Console.WriteLine("  Power:    " + string.Join(", ", ItemSpawningManager.PowerWeapons.Select(g => g.PublicGearName)));

// The arena: the local master and one other player, then the expedition starts.
var arena = Host.NewLevel(isMaster: true);
// Alice and Bob take spawn points 0 and 1, so the arena needs at least two.
var alice = Host.SpawnPlayer(0, "Alice", true, arena.m_spawnPoints[0].position);
var bob = Host.SpawnPlayer(1, "Bob", false, arena.m_spawnPoints[1].position, isBot: true);
Host.StartExpedition();

Console.WriteLine("Expedition started. Weapon pickups:");
foreach (var marker in arena.GetComponentsInChildren<GTFOGlobalOffensive.LevelGen.WeaponPickupMarker>())
{
    var gear = marker.GetRandomGear();
    // Gear that is in neither the weak nor the standard list is labelled Power, even when the
    // power list does not hold it.
    var tier = ItemSpawningManager.WeakWeapons.Contains(gear) ? "Weak" : ItemSpawningManager.StandardWeapons.Contains(gear) ? "Standard" : "Power";
    Console.WriteLine($"  #{marker.Weapon.Index} {tier,-8} {marker.Weapon.rf_m_Interaction.Value.Text}");
}
foreach (var agent in UnityEngine.Object.FindObjectsOfType<Enemies.EnemyAgent>())
    Console.WriteLine($"Tracking agent {agent.EnemyDataID} follows {agent.transform.parent.name}, colliders {(agent.GetComponent<UnityEngine.Collider>().enabled ? "on" : "off")}, god mode {(GTFOGlobalOffensive.Patch.s_Godmode ? "on" : "off")}");

// Event 5001 ends god mode; player 0 shoots player 1 until it is downed.
Host.RunWardenEvent(5001);
// Advances time 0.1 seconds so that event work waiting on a short delay can run before god mode is
// read.
Host.Tick(0.1f);
Console.WriteLine($"Event 5001: god mode {(GTFOGlobalOffensive.Patch.s_Godmode ? "on" : "off")}, {alice.Owner.NickName} at {alice.transform.position} wielding {alice.Inventory.WieldedItem.GearIDRange.PublicGearName}");
// The damage limb on Bob's spine bone is the target of every shot below.
var spine = bob.transform.Find("PlayerCharacter_rig/Root/Hip/Spine1/c_Spine1").GetComponent<Dam_PlayerDamageLimb>();
// Fires until Bob is downed, with no limit on the count. If nothing changes the damage, the stub's
// 25 health and multipliers of 1 give 25, 15, 5, then 0 and Downed on shot 3.
for (int shot = 1; bob.Locomotion.m_currentStateEnum != Player.PlayerLocomotion.PLOC_State.Downed; shot++)
{
    spine.BulletDamage(10, alice, spine.transform.position, UnityEngine.Vector3.up, UnityEngine.Vector3.up);
    Console.WriteLine($"Shot {shot}: {bob.Owner.NickName} health {bob.Damage.Health:0.#}");
}
var feed = GuiManager.PlayerLayer.m_gameEventLog.m_logItems;
// The newest entry is last, because AddLogItem appends and drops the oldest from the front.
Console.WriteLine("Kill feed: " + feed[feed.Count - 1].transform.FindChild("text").GetComponent<TextMeshPro>().text);
Console.WriteLine(GuiManager.PlayerLayer.m_wardenObjective.m_header.text + ":");
Console.Write(GuiManager.PlayerLayer.m_wardenObjective.m_items);

// Waits the rule set's respawn time plus half a second, so the respawn has come due before Bob's
// state is printed.
Host.Tick(GTFOGlobalOffensive.GameModes.GameRuleManager.Current.RespawnTime + 0.5f);
Console.WriteLine($"{bob.Owner.NickName} respawned: {bob.Locomotion.m_currentStateEnum} at {bob.transform.position}, health {bob.Damage.Health}/{bob.Damage.HealthMax}, carrying {bob.Inventory.WieldedItem.name}");
