// Stand-in for Rain World, the game: the types and members that the mod and the start use. Plain
// fields and empty bodies, except the game's own code that a job's result rests on: the projectile
// trace, the Saint's burst, the lizard's relationships, social events and the creature communities'
// reputations. Each hooked method runs through the On./IL. stand-ins (HookGen.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RWCustom;
using UnityEngine;

public class RainWorld
{
    public InGameTranslator inGameTranslator = new InGameTranslator();

    // The game at start: it makes itself known, then lets the mods initialise.
    public void Start()
    {
        Custom.rainWorld = this;
        On.RainWorld.onModsInit.Chain(self => { })(this);
    }
}

public class InGameTranslator
{
    /// <summary>
    /// Returns the text unchanged in this stub, unlike the game, which looks it up for the current
    /// language.
    /// </summary>
    public string Translate(string text) => text;
}

public class RainWorldGame
{
    public GameSession session = new StoryGameSession();
    public World world;
    public string StoryCharacter;
    public bool IsStorySession => this.session is StoryGameSession;
}

public class GameSession
{
    public CreatureCommunities creatureCommunities = new CreatureCommunities();
}

public class StoryGameSession : GameSession
{
    public SaveState saveState = new SaveState();
}

public class SaveState
{
    public DeathPersistentSaveData deathPersistentSaveData = new DeathPersistentSaveData();
}

public class DeathPersistentSaveData
{
    public bool ripPebbles, ripMoon;
}

public class World
{
    public RainWorldGame game;
    public int RegionNumber;
}

public class CreatureCommunities
{
    public enum CommunityID { Lizards, Scavengers }

    private readonly Dictionary<(CommunityID, int, int), float> likes = new Dictionary<(CommunityID, int, int), float>();

    public float LikeOfPlayer(CommunityID commID, int region, int playerNumber) => this.likes.GetValueOrDefault((commID, region, playerNumber));

    /// <summary>
    /// The sum is stored unclamped here, with no bleed to other regions or communities; the game's
    /// InfluenceLikeOfPlayer keeps each like within -1 to 1 and takes bleed amounts as well.
    /// </summary>
    public void InfluenceLikeOfPlayer(CommunityID commID, int region, int playerNumber, float influence) =>
        this.likes[(commID, region, playerNumber)] = this.LikeOfPlayer(commID, region, playerNumber) + influence;
}

public class Room
{
    public RainWorldGame game;
    /// <summary>
    /// One list in this stub; the game's room keeps a list for each collision layer.
    /// </summary>
    public List<PhysicalObject>[] physicalObjects = { new List<PhysicalObject>() };

    public void AddObject(object obj)
    {
        if (obj is PhysicalObject physicalObject)
        {
            physicalObject.room = this;
            this.physicalObjects[0].Add(physicalObject);
        }
    }

    /// <summary>
    /// Always true in this stub; the game checks the line between the two points against the room's
    /// terrain.
    /// </summary>
    public bool VisualContact(Vector2 a, Vector2 b) => true;

    /// <summary>
    /// Plays nothing in this stub.
    /// </summary>
    public void PlaySound(SoundID soundId, BodyChunk chunk, bool loop, float vol, float pitch)
    {
    }
}

public enum SoundID { SS_AI_Talk_1, Firecracker_Bang, SS_AI_Give_The_Mark_Boom, Snail_Pop }

public class BodyChunk
{
    public Vector2 pos, vel;
    public float rad;

    public BodyChunk(Vector2 pos, float rad)
    {
        this.pos = pos;
        this.rad = rad;
    }
}

public static class SharedPhysics
{
    public interface IProjectileTracer
    {
    }

    public struct CollisionResult
    {
        public PhysicalObject obj;
        public BodyChunk chunk;
    }

    public static CollisionResult TraceProjectileAgainstBodyChunks(IProjectileTracer projTracer, Room room, Vector2 lastPos, ref Vector2 pos,
        float rad, int collisionLayer, PhysicalObject exemptObject, bool hitAppendages) =>
        On.SharedPhysics.trace.Chain(Trace)(projTracer, room, lastPos, ref pos, rad, collisionLayer, exemptObject, hitAppendages);

    // The game's own trace: the chunk, of an object other than the exempt one, that the segment from
    // lastPos to pos comes within rad plus the chunk's radius of first.
    private static CollisionResult Trace(IProjectileTracer projTracer, Room room, Vector2 lastPos, ref Vector2 pos, float rad,
        int collisionLayer, PhysicalObject exemptObject, bool hitAppendages)
    {
        var result = new CollisionResult();
        var first = float.MaxValue;
        var d = pos - lastPos;
        // collisionLayer, hitAppendages and projTracer are ignored here, so every list is searched
        // and every object other than the exempt one can be struck; the game searches only the
        // given layer and lets the tracer's HitThisObject and HitThisChunk turn objects and chunks
        // away.
        foreach (var obj in room.physicalObjects.SelectMany(list => list).Where(obj => obj != exemptObject))
        {
            foreach (var chunk in obj.bodyChunks)
            {
                // How far along the segment its closest point to the chunk lies, from 0 to 1.
                var t = Mathf.Clamp(((chunk.pos.x - lastPos.x) * d.x + (chunk.pos.y - lastPos.y) * d.y) / Math.Max(d.x * d.x + d.y * d.y, 1e-6f), 0f, 1f);
                if (t < first && Custom.DistLess(lastPos + d * t, chunk.pos, rad + chunk.rad))
                {
                    first = t;
                    result.obj = obj;
                    result.chunk = chunk;
                }
            }
        }
        return result;
    }
}

public class PhysicalObject
{
    public Room room;
    public AbstractCreature abstractCreature;
    public BodyChunk[] bodyChunks;
}

public class Spear : PhysicalObject, SharedPhysics.IProjectileTracer
{
}

public class CreatureTemplate
{
    public enum Type { Slugcat, GreenLizard, Scavenger, SlugNPC }

    public readonly Type type;

    public CreatureTemplate(Type type) => this.type = type;

    public struct Relationship
    {
        public enum Type { Ignores, Eats }

        public Type type;
        public float intensity;

        public Relationship(Type type, float intensity)
        {
            this.type = type;
            this.intensity = intensity;
        }
    }
}

public class CreatureState
{
    public bool dead;
}

public class PlayerState : CreatureState
{
    public int playerNumber;
}

public class AbstractCreature
{
    public World world;
    public CreatureTemplate creatureTemplate;
    public CreatureState state;
    public AbstractCreatureAI abstractAI;

    public AbstractCreature(World world, CreatureTemplate.Type type, int playerNumber = 0)
    {
        this.world = world;
        this.creatureTemplate = new CreatureTemplate(type);
        this.state = type == CreatureTemplate.Type.Slugcat ? new PlayerState { playerNumber = playerNumber } : new CreatureState();
    }
}

public class AbstractCreatureAI
{
    public ArtificialIntelligence RealAI;
}

public class Creature : PhysicalObject
{
    public bool dead;

    public Creature(AbstractCreature abstractCreature, Vector2 pos)
    {
        this.abstractCreature = abstractCreature;
        this.bodyChunks = new[] { new BodyChunk(pos, 10f) };
    }

    public BodyChunk mainBodyChunk => this.bodyChunks[0];

    public void Die() => this.dead = true;
}

public class Player : Creature
{
    public struct InputPackage
    {
        public bool thrw;
        public int x, y;
    }

    public InputPackage[] input = { new InputPackage() };
    public bool forceBurst, killPressed, wormCutsceneLockon;
    public float killFac, killWait, burstX, burstY, burstVelX, burstVelY;
    public int voidSceneTimer;
    public Vector2 wormCutsceneTarget;

    public Player(AbstractCreature abstractCreature, Vector2 pos) : base(abstractCreature, pos)
    {
    }

    public PlayerState playerState => (PlayerState)this.abstractCreature.state;

    public void ClassMechanicsSaint() => On.Player.classMechanicsSaint.Chain(self => self.SaintBurst())(this);

    // The game's own burst, the method that IL.Player.ClassMechanicsSaint patches: once the charge has
    // reached 1, every other creature with a body chunk in reach of the burst point dies.
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SaintBurst()
    {
        if (this.killFac < 1f)
        {
            return;
        }
        var p = new Vector2(this.mainBodyChunk.pos.x + this.burstX, this.mainBodyChunk.pos.y + this.burstY + 60f);
        for (var i = 0; i < this.room.physicalObjects.Length; i++)
        {
            for (var j = this.room.physicalObjects[i].Count - 1; j >= 0; j--)
            {
                if (this.room.physicalObjects[i][j] is Creature creature && creature != this &&
                    creature.bodyChunks.Any(chunk => Custom.DistLess(chunk.pos, p, 60f + chunk.rad)))
                {
                    creature.Die();
                }
            }
        }
        this.killFac = 0f;
        this.killWait = 0f;
        this.killPressed = true;
    }
}

public class Lizard : Creature
{
    public LizardAI AI;

    public Lizard(AbstractCreature abstractCreature, Vector2 pos) : base(abstractCreature, pos) => this.AI = new LizardAI(abstractCreature);
}

public class Scavenger : Creature
{
    public ScavengerAI AI;

    public Scavenger(AbstractCreature abstractCreature, Vector2 pos) : base(abstractCreature, pos) => this.AI = new ScavengerAI(abstractCreature);
}

public class ArtificialIntelligence
{
    public AbstractCreature creature;
    public FriendTracker friendTracker;
    private readonly CreatureCommunities.CommunityID community;

    public ArtificialIntelligence(AbstractCreature creature, CreatureCommunities.CommunityID community)
    {
        this.creature = creature;
        this.community = community;
        creature.abstractAI = new AbstractCreatureAI { RealAI = this };
    }

    private CreatureCommunities communities => this.creature.world.game.session.creatureCommunities;

    // The like of the player by this creature's community in its region.
    protected float LikeOf(AbstractCreature player) =>
        this.communities.LikeOfPlayer(this.community, this.creature.world.RegionNumber, ((PlayerState)player.state).playerNumber);

    // The game's reaction to a social event: a player's attack on this creature lowers that player's like.
    protected void React(Creature subjectCrit, Creature objectCrit)
    {
        if (subjectCrit is Player player && objectCrit.abstractCreature == this.creature)
        {
            this.communities.InfluenceLikeOfPlayer(this.community, this.creature.world.RegionNumber, player.playerState.playerNumber, -0.25f);
        }
    }
}

public class FriendTracker
{
    public Creature friend;
}

public class SocialEventRecognizer
{
    public enum EventID { NonLethalAttack }
}

public class Tracker
{
    public class CreatureRepresentation
    {
        public AbstractCreature representedCreature;
    }
}

public interface IUseARelationshipTracker
{
    CreatureTemplate.Relationship UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation);
}

public class RelationshipTracker
{
    public class DynamicRelationship
    {
        public Tracker.CreatureRepresentation trackerRep;
        public CreatureTemplate.Relationship currentRelationship;
    }

    public readonly IUseARelationshipTracker AI;
    public readonly List<DynamicRelationship> relationships = new List<DynamicRelationship>();

    public RelationshipTracker(IUseARelationshipTracker AI) => this.AI = AI;

    // The AI's tracker has seen a creature.
    public void Track(AbstractCreature crit) =>
        this.relationships.Add(new DynamicRelationship { trackerRep = new Tracker.CreatureRepresentation { representedCreature = crit } });

    // The game asks the AI for its attitude toward each creature it tracks.
    public void Update()
    {
        foreach (var relationship in this.relationships)
        {
            relationship.currentRelationship = this.AI.UpdateDynamicRelationship(relationship);
        }
    }
}

public class LizardAI : ArtificialIntelligence, IUseARelationshipTracker
{
    public RelationshipTracker relationshipTracker;

    public LizardAI(AbstractCreature creature) : base(creature, CreatureCommunities.CommunityID.Lizards)
    {
        this.friendTracker = new FriendTracker();
        this.relationshipTracker = new RelationshipTracker(this);
    }

    public float LikeOfPlayer(Tracker.CreatureRepresentation player) => this.LikeOf(player.representedCreature);

    public void SocialEvent(SocialEventRecognizer.EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem) =>
        On.LizardAI.socialEvent.Chain((self, id, subject, obj, item) => self.React(subject, obj))(this, ID, subjectCrit, objectCrit, involvedItem);

    // The game's attitude: a lizard eats players and slugpups and ignores the rest.
    CreatureTemplate.Relationship IUseARelationshipTracker.UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation) =>
        On.LizardAI.updateDynamicRelationship.Chain((self, rel) => new CreatureTemplate.Relationship(
            rel.trackerRep.representedCreature.creatureTemplate.type is CreatureTemplate.Type.Slugcat or CreatureTemplate.Type.SlugNPC
                ? CreatureTemplate.Relationship.Type.Eats
                : CreatureTemplate.Relationship.Type.Ignores, 0.5f))(this, dRelation);
}

public class ScavengerAI : ArtificialIntelligence
{
    public ScavengerAI(AbstractCreature creature) : base(creature, CreatureCommunities.CommunityID.Scavengers)
    {
    }

    public void SocialEvent(SocialEventRecognizer.EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem) =>
        On.ScavengerAI.socialEvent.Chain((self, id, subject, obj, item) => self.React(subject, obj))(this, ID, subjectCrit, objectCrit, involvedItem);
}

public class SeedCob : PhysicalObject
{
    public class AbstractSeedCob
    {
        public bool opened, dead;
    }

    public AbstractSeedCob AbstractCob = new AbstractSeedCob();

    public void spawnUtilityFoods()
    {
    }
}

public class Oracle : PhysicalObject
{
    public class OracleID
    {
        public static readonly OracleID SL = new OracleID();
    }

    public OracleID ID;
    public OracleBehavior oracleBehavior;
    public float health;
    public int glowers;
    public List<OracleSwarmer> mySwarmers = new List<OracleSwarmer>();
    public bool Consious;
}

public class OracleSwarmer
{
    public void ExplodeSwarmer()
    {
    }
}

public class OracleBehavior
{
}

public class SLOracleBehaviorHasMark : OracleBehavior
{
    public DialogBox dialogBox;
    public Conversation currentConversation;
}

public class DialogBox
{
    public void Interrupt(string text, int extraLinger)
    {
    }
}

public class Conversation
{
    public void Destroy()
    {
    }
}

public class ShockWave
{
    public ShockWave(Vector2 pos, float size, float intensity, int lifeTime)
    {
    }
}

public class Explosion
{
    public class ExplosionLight
    {
        public ExplosionLight(Vector2 pos, float rad, float alpha, int lifeTime, Color color)
        {
        }
    }
}

namespace RWCustom
{
    public static class Custom
    {
        public static RainWorld rainWorld;

        public static bool DistLess(Vector2 a, Vector2 b, float dist) => (a - b).magnitude < dist;

        // A random vector of length 1.
        public static Vector2 RNV()
        {
            var angle = UnityEngine.Random.value * 2f * MathF.PI;
            return new Vector2(MathF.Cos(angle), MathF.Sin(angle));
        }
    }
}

namespace MoreSlugcats
{
    public static class MoreSlugcatsEnums
    {
        public static class SlugcatStatsName
        {
            public static readonly string Saint = "Saint";
        }

        public static class CreatureTemplateType
        {
            public static readonly CreatureTemplate.Type SlugNPC = CreatureTemplate.Type.SlugNPC;
        }

        public static class OracleID
        {
            public static readonly Oracle.OracleID CL = new Oracle.OracleID(), ST = new Oracle.OracleID();
        }
    }

    public class CLOracleBehavior : OracleBehavior
    {
        public DialogBox dialogBox;
        public Conversation currentConversation;
    }

    public class STOracleBehavior : OracleBehavior
    {
        public void AdvancePhase()
        {
        }
    }
}
