using System.Reflection;
using BepInEx;
using UnityEngine;

namespace Example;

// The host's part, as BepInEx and the game play it: loading the mod, and a room in a region of the
// world with its creatures in it.
public static class Host
{
    // Loads the mod as BepInEx does: constructs the class marked [BepInPlugin] in the mod's assembly.
    public static BaseUnityPlugin LoadPlugin(string assemblyName) => (BaseUnityPlugin)Activator.CreateInstance(
        Assembly.Load(assemblyName).GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() != null));
}

public class Scene
{
    public readonly World world = new World { RegionNumber = 3 };
    public readonly Room room = new Room();

    public Scene()
    {
        this.world.game = new RainWorldGame { world = this.world };
        this.room.game = this.world.game;
    }

    public CreatureCommunities communities => this.world.game.session.creatureCommunities;

    // Player 0's like by the community in this region, and a change to it.
    public float Like(CreatureCommunities.CommunityID community) => this.communities.LikeOfPlayer(community, this.world.RegionNumber, 0);

    public void Influence(CreatureCommunities.CommunityID community, float change) =>
        this.communities.InfluenceLikeOfPlayer(community, this.world.RegionNumber, 0, change);

    public Player Player(float x, int playerNumber = 0) =>
        this.Add(new Player(new AbstractCreature(this.world, CreatureTemplate.Type.Slugcat, playerNumber), new Vector2(x, 0f)));

    public Lizard Lizard(float x) => this.Add(new Lizard(new AbstractCreature(this.world, CreatureTemplate.Type.GreenLizard), new Vector2(x, 0f)));

    public Scavenger Scavenger(float x) => this.Add(new Scavenger(new AbstractCreature(this.world, CreatureTemplate.Type.Scavenger), new Vector2(x, 0f)));

    // A lizard that has seen the player, whose community's like of that player in this region rises by like.
    public Lizard LizardLiking(Player player, float like, float x)
    {
        var lizard = this.Lizard(x);
        lizard.AI.relationshipTracker.Track(player.abstractCreature);
        this.communities.InfluenceLikeOfPlayer(CreatureCommunities.CommunityID.Lizards, this.world.RegionNumber, player.playerState.playerNumber, like);
        return lizard;
    }

    // What a spear that the thrower casts strikes in its last frame of flight, across the target's
    // spot, or null when it flies through.
    public PhysicalObject Throw(Creature thrower, Creature target)
    {
        var pos = target.mainBodyChunk.pos + new Vector2(40f, 0f);
        return SharedPhysics.TraceProjectileAgainstBodyChunks(new Spear(), this.room, pos - new Vector2(80f, 0f), ref pos, 2f, 0, thrower, false).obj;
    }

    // A Saint holding throw at full charge beside a tamed lizard and a second player, and a wild lizard
    // standing wildAbove over it; the burst point is 60 above the Saint.
    public Player ChargedSaint(float wildAbove = 60f)
    {
        var saint = this.Player(0f);
        this.Lizard(-30f).AI.friendTracker.friend = saint;
        this.Player(30f, 1);
        this.Lizard(0f).mainBodyChunk.pos.y = wildAbove;
        saint.input[0].thrw = true;
        saint.killFac = 1f;
        return saint;
    }

    // Whether the tamed lizard, the second player and the wild lizard beside the Saint are dead.
    public bool[] DeadBesideSaint => this.room.physicalObjects[0].Skip(1).Cast<Creature>().Select(creature => creature.dead).ToArray();

    // A lizard tamed by a player, which has seen a living and a dead slugpup.
    public Lizard PetSeeingSlugpups()
    {
        var lizard = this.Lizard(0f);
        lizard.AI.friendTracker.friend = this.Player(100f);
        lizard.AI.relationshipTracker.Track(new AbstractCreature(this.world, MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.SlugNPC));
        var dead = new AbstractCreature(this.world, MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.SlugNPC);
        dead.state.dead = true;
        lizard.AI.relationshipTracker.Track(dead);
        return lizard;
    }

    // The lizard's attitude toward each creature that it has seen, as the game asks for it.
    public static CreatureTemplate.Relationship.Type[] Attitudes(Lizard lizard)
    {
        lizard.AI.relationshipTracker.Update();
        return lizard.AI.relationshipTracker.relationships.Select(relationship => relationship.currentRelationship.type).ToArray();
    }

    private T Add<T>(T obj) where T : PhysicalObject
    {
        this.room.AddObject(obj);
        return obj;
    }
}
