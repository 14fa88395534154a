using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using Example;
using Menu.Remix.MixedUI;
using renlenor.NoFriendFire;
using Xunit;
using Relationship = CreatureTemplate.Relationship;

// The hooks are process-wide, as in the game, and the tests change the settings they read.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NoFriendFire.Tests;

public static class Game
{
    public static NoFriendFireMod Mod;
    /// <summary>
    /// Read from the plugin's BepInPlugin attribute, so it matches whatever GUID that attribute
    /// declares.
    /// </summary>
    public static readonly string Id = typeof(NoFriendFireMod).GetCustomAttribute<BepInPlugin>().GUID;

    // The mod loaded once, as the host loads it, and the stand-in game started, before any test runs.
    [ModuleInitializer]
    internal static void Start()
    {
        // The plugin is loaded before the game is started, so any hooks it adds on load are
        // already in place when the game starts.
        Mod = (NoFriendFireMod)Host.LoadPlugin("NoFriendFire");
        new RainWorld().Start();
    }

    /// <summary>
    /// The mod's one options instance; every test reads and changes these same settings.
    /// </summary>
    public static NoFireOptions Options => Mod.option;

    // Runs the body with a setting turned off, then turns it back on.
    public static void Off(Configurable<bool> setting, Action body)
    {
        setting.Value = false;
        try
        {
            body();
        }
        finally
        {
            // Restores true, not the earlier value, so the setting must be on when Off is called,
            // which holds since all five default to on.
            setting.Value = true;
        }
    }
}

public class LoadTests
{
    [Fact]
    public void OnModsInitRegistersTheOptionsUnderThePluginId() => Assert.Same(Game.Options, MachineConnector.GetRegisteredOI(Game.Id));
}

public class OptionsScreenTests
{
    [Fact]
    public void TheScreenHasOneTabWithTheTitleAndFiveLabelledCheckboxesOnByDefault()
    {
        var options = Game.Options;
        // Opening the screen runs Initialize, which builds the tabs; Assert.Single fails unless
        // there is exactly one.
        var tab = Assert.Single(MachineConnector.OpenScreen(Game.Id).Tabs);
        Assert.Equal("Options", tab.name);
        Assert.Equal("No Friend Fire", ((OpLabel)tab.items[0]).text);
        // After the title, items alternate label then checkbox; the Where index counts from the
        // item after the title, so even indexes are labels and odd ones their checkboxes.
        var labels = tab.items.Skip(1).Where((item, i) => i % 2 == 0).Cast<OpLabel>().ToList();
        var boxes = tab.items.Skip(1).Where((item, i) => i % 2 == 1).Cast<OpCheckBox>().ToList();
        // Checks which setting each checkbox binds, in screen order.
        Assert.Equal(new[] { options.lizardsIgnorePup, options.NoTLizardFire, options.NoHighLizardFire, options.NoScavengerFire, options.NoSaintFire },
            boxes.Select(box => box.cfg));
        // Pairs the nth label with the nth box, so each label must share its checkbox's row.
        Assert.Equal(boxes.Select(box => box.pos.y), labels.Select(label => label.pos.y));
        Assert.All(boxes, box => Assert.True(box.cfg.Value));
    }
}

public class SpearTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh scene.
    /// </summary>
    private readonly Scene scene = new Scene();

    [Fact]
    public void APlayersSpearPassesThroughALizardWithAnyFriend()
    {
        var player = this.scene.Player(0f);
        var scavenger = this.scene.Scavenger(-100f);
        var lizard = this.scene.Lizard(100f);
        lizard.AI.friendTracker.friend = scavenger;
        // Throw gives the creature the spear hit, or null when the spear passed through.
        Assert.Null(this.scene.Throw(player, lizard));
        // Only a player's spear passes: the lizard's friend itself still hits it.
        Assert.Same(lizard, this.scene.Throw(scavenger, lizard));
        Game.Off(Game.Options.NoTLizardFire, () => Assert.Same(lizard, this.scene.Throw(player, lizard)));
    }

    [Fact]
    public void APlayersSpearPassesThroughALizardLikingThatPlayerAboveHalfWhichSkipsItsSocialEvent()
    {
        var player = this.scene.Player(0f);
        var liked = this.scene.LizardLiking(player, 0.8f, 100f);
        var stranger = this.scene.Lizard(200f);
        Assert.Null(this.scene.Throw(player, liked));
        Assert.Same(stranger, this.scene.Throw(player, stranger));
        Game.Off(Game.Options.NoHighLizardFire, () => Assert.Same(liked, this.scene.Throw(player, liked)));
        // The event is skipped while the like is above half, so it stays 0.8 to three places.
        liked.AI.SocialEvent(SocialEventRecognizer.EventID.NonLethalAttack, player, liked, new Spear());
        Assert.Equal(0.8f, this.scene.Like(CreatureCommunities.CommunityID.Lizards), 3);
        // 0.8 - 0.3 leaves 0.5, not above half, so the next spear hits.
        this.scene.Influence(CreatureCommunities.CommunityID.Lizards, -0.3f);
        Assert.Same(liked, this.scene.Throw(player, liked));
        // At 0.5 the event is no longer skipped and lowers the like.
        liked.AI.SocialEvent(SocialEventRecognizer.EventID.NonLethalAttack, player, liked, new Spear());
        Assert.True(this.scene.Like(CreatureCommunities.CommunityID.Lizards) < 0.5f);
    }

    [Fact]
    public void SpearsPassBetweenAPlayerAndScavengersWhileItsReputationIsAboveHalfAndTheySkipItsSocialEvent()
    {
        var player = this.scene.Player(0f);
        var scavenger = this.scene.Scavenger(100f);
        // After this the scavengers' like reads 0.8, above half, as the later check of 0.8 shows.
        this.scene.Influence(CreatureCommunities.CommunityID.Scavengers, 0.8f);
        Assert.Null(this.scene.Throw(player, scavenger));
        // The rule runs both ways: a scavenger's spear passes the player too.
        Assert.Null(this.scene.Throw(scavenger, player));
        Game.Off(Game.Options.NoScavengerFire, () =>
        {
            Assert.Same(scavenger, this.scene.Throw(player, scavenger));
            Assert.Same(player, this.scene.Throw(scavenger, player));
        });
        scavenger.AI.SocialEvent(SocialEventRecognizer.EventID.NonLethalAttack, player, scavenger, new Spear());
        Assert.Equal(0.8f, this.scene.Like(CreatureCommunities.CommunityID.Scavengers), 3);
        // 0.8 - 0.3 leaves 0.5, not above half, so both throws hit again.
        this.scene.Influence(CreatureCommunities.CommunityID.Scavengers, -0.3f);
        Assert.Same(scavenger, this.scene.Throw(player, scavenger));
        Assert.Same(player, this.scene.Throw(scavenger, player));
        scavenger.AI.SocialEvent(SocialEventRecognizer.EventID.NonLethalAttack, player, scavenger, new Spear());
        Assert.True(this.scene.Like(CreatureCommunities.CommunityID.Scavengers) < 0.5f);
    }
}

public class SaintTests
{
    // Who beside the Saint died: the tamed lizard, the second player and the wild lizard.
    private static bool[] Burst(Action<Player> burst, float wildAbove = 60f, int up = 0)
    {
        // A fresh scene per call, so each burst starts with all three creatures alive.
        var scene = new Scene();
        var saint = scene.ChargedSaint(wildAbove);
        // Sets the vertical input; 1 is up held and 0 leaves it unheld.
        saint.input[0].y = up;
        burst(saint);
        return scene.DeadBesideSaint;
    }

    [Fact]
    public void TheBurstKillsTheWildLizardAndSparesTheTamedLizardAndThePlayer()
    {
        Assert.Equal(new[] { false, false, true }, Burst(saint => saint.ClassMechanicsSaint()));
        // With the setting off the burst kills all three, so the sparing comes from the mod.
        Game.Off(Game.Options.NoSaintFire, () => Assert.Equal(new[] { true, true, true }, Burst(saint => saint.ClassMechanicsSaint())));
    }

    [Fact]
    public void TheFallbackBurstSparesFriendsAndMovesItsPointUpWhileUpIsHeld()
    {
        // The On hook that OnModsInit puts in place when the IL hook fails, with an orig that does nothing,
        // so that its copy of the burst alone acts.
        var fallback = typeof(NoFriendFireMod).GetMethod("Player_ClassMechanicsSaint", BindingFlags.NonPublic | BindingFlags.Instance);
        // The hook method is private, so it is found by reflection and invoked on the loaded mod
        // with orig and the Saint as arguments.
        On.Player.orig_ClassMechanicsSaint orig = self => { };
        // Held up, the point rises by one: the lizard, 69.5 above it, within 60 plus its radius of 10, dies.
        Assert.Equal(new[] { false, false, true }, Burst(saint => fallback.Invoke(Game.Mod, new object[] { orig, saint }), 130.5f, 1));
    }
}

public class SlugpupTests
{
    [Fact]
    public void APlayerTamedLizardIgnoresLivingSlugpupsAndStillEatsDeadOnesAndPlayers()
    {
        var scene = new Scene();
        var lizard = scene.PetSeeingSlugpups();
        // A second player, not a pup: the game's attitude toward it stays.
        lizard.AI.relationshipTracker.Track(scene.Player(200f, 1).abstractCreature);
        // Of the three tracked creatures only the first turns to Ignores; the other two keep Eats.
        Assert.Equal(new[] { Relationship.Type.Ignores, Relationship.Type.Eats, Relationship.Type.Eats }, Scene.Attitudes(lizard));
        Game.Off(Game.Options.lizardsIgnorePup, () => Assert.Equal(new[] { Relationship.Type.Eats, Relationship.Type.Eats, Relationship.Type.Eats }, Scene.Attitudes(lizard)));
        // With a scavenger as friend instead of a player, the first goes back to Eats, so the rule
        // needs a player friend.
        lizard.AI.friendTracker.friend = scene.Scavenger(300f);
        Assert.Equal(new[] { Relationship.Type.Eats, Relationship.Type.Eats, Relationship.Type.Eats }, Scene.Attitudes(lizard));
    }
}
