// The start: does the host's part and plays each job once. It loads the mod as BepInEx does, starts
// the stand-in game, which calls RainWorld.OnModsInit, and prints what happens.
using System.Reflection;
using BepInEx;
using Example;
using Menu.Remix.MixedUI;

var mod = Host.LoadPlugin("NoFriendFire");
new RainWorld().Start();
var id = mod.GetType().GetCustomAttribute<BepInPlugin>().GUID;
Console.WriteLine($"Loaded {mod.GetType().Name}; options registered under {id}: {MachineConnector.GetRegisteredOI(id) != null}");

// The options screen, as the menu opens it.
var options = MachineConnector.OpenScreen(id);
var tab = options.Tabs.Single();
Console.WriteLine($"\nOptions screen, tab \"{tab.name}\": {((OpLabel)tab.items[0]).text}");
var boxes = new Dictionary<string, OpCheckBox>();
for (var i = 1; i < tab.items.Count; i += 2)
{
    var box = (OpCheckBox)tab.items[i + 1];
    boxes[box.cfg.key] = box;
    Console.WriteLine($"  {((OpLabel)tab.items[i]).text}: [{box.cfg.key}] {box.cfg.Value}");
}

string Outcome(PhysicalObject struck) => struck == null ? "passes through" : "hits";

// Spears: a player's at a tamed, a liked and a wild lizard and at a liked scavenger, and that
// scavenger's at the player.
var scene = new Scene();
var player = scene.Player(0f);
var tamed = scene.Lizard(100f);
tamed.AI.friendTracker.friend = player;
var liked = scene.LizardLiking(player, 0.8f, 200f);
var wild = scene.Lizard(300f);
var scavenger = scene.Scavenger(400f);
scene.Influence(CreatureCommunities.CommunityID.Scavengers, 0.8f);
Console.WriteLine("\nSpears:");
Console.WriteLine($"  player -> tamed lizard: {Outcome(scene.Throw(player, tamed))}");
Console.WriteLine($"  player -> lizard liking the player at 0.8: {Outcome(scene.Throw(player, liked))}");
Console.WriteLine($"  player -> wild lizard: {Outcome(scene.Throw(player, wild))}");
Console.WriteLine($"  player -> scavenger, reputation 0.8: {Outcome(scene.Throw(player, scavenger))}");
Console.WriteLine($"  scavenger -> player: {Outcome(scene.Throw(scavenger, player))}");

var before = scene.Like(CreatureCommunities.CommunityID.Lizards);
liked.AI.SocialEvent(SocialEventRecognizer.EventID.NonLethalAttack, player, liked, new Spear());
Console.WriteLine($"  the liked lizard's social event for the spear: like {before} -> {scene.Like(CreatureCommunities.CommunityID.Lizards)}");
before = scene.Like(CreatureCommunities.CommunityID.Scavengers);
scavenger.AI.SocialEvent(SocialEventRecognizer.EventID.NonLethalAttack, player, scavenger, new Spear());
Console.WriteLine($"  the scavenger's social event for the spear: reputation {before} -> {scene.Like(CreatureCommunities.CommunityID.Scavengers)}");

// The Saint's burst, charged beside a tamed lizard, a second player and a wild lizard.
scene = new Scene();
scene.ChargedSaint().ClassMechanicsSaint();
var dead = scene.DeadBesideSaint;
Console.WriteLine($"\nThe Saint's burst: tamed lizard dead {dead[0]}, second player dead {dead[1]}, wild lizard dead {dead[2]}");

// A player-tamed lizard's attitude toward a living and a dead slugpup.
scene = new Scene();
var pet = scene.PetSeeingSlugpups();
var attitudes = Scene.Attitudes(pet);
Console.WriteLine($"\nTamed lizard toward a living slugpup: {attitudes[0]}, toward a dead one: {attitudes[1]}");

// A user unticks "No tamed lizards friend fire" and applies: the next throw at the tamed lizard hits.
boxes["NoTLizardFire"].cfg.Value = false;
Console.WriteLine($"\nNoTLizardFire unticked: player -> tamed lizard: {Outcome(scene.Throw(pet.AI.friendTracker.friend, pet))}");
