/*
 * Hooks game code through MonoMod so that players and creatures that like them stop hurting each
 * other. The plugin constructor creates the options object and subscribes only to
 * RainWorld.OnModsInit; that handler registers the options with the Remix menu and installs every
 * other hook. Projectile hits are filtered after the game traces them, and spear social events are
 * dropped before well-liked lizards or scavengers can react. Tamed lizards stop treating live
 * slugpups as food, and Saint's burst skips protected targets, either through an IL patch or, if
 * that patch fails, through an On hook that performs the burst itself. Every hook reads the shared
 * option fields at the moment it fires.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using BepInEx;
using RWCustom;
using UnityEngine;
using Menu.Remix.MixedUI;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using Object = System.Object;

namespace renlenor.NoFriendFire;

/// <summary>
/// The first argument is the plugin GUID, reused as the Remix registration id in OnModsInit.
/// </summary>
[BepInPlugin("renlenor.nofriendfire", "No Friend Fire", "1.0.6")]
public class NoFriendFireMod : BaseUnityPlugin
{
    /// <summary>
    /// Shared by all hooks; created in the constructor so the Configurables exist before any hook
    /// reads them.
    /// </summary>
    public NoFireOptions option;

    public NoFriendFireMod()
    {
        this.option = new NoFireOptions();
        // Only this hook is installed here; the rest are added from within it.
        On.RainWorld.OnModsInit += RainWorld_OnModsInit;
    }

    /// <summary>
    /// Runs the game's trace first, then may clear the hit object, returning a collision with no
    /// object just as the trace does when nothing is struck. exemptObject is treated as the
    /// shooter. The branches form one else-if chain tested in order, so at most one rule applies to
    /// a hit; a lizard hit while NoTLizardFire is off, or one with no friend, still reaches the
    /// reputation check.
    /// </summary>
    private SharedPhysics.CollisionResult SharedPhysics_TraceProjectileAgainstBodyChunks(
        On.SharedPhysics.orig_TraceProjectileAgainstBodyChunks orig, SharedPhysics.IProjectileTracer projTracer,
        Room room, Vector2 lastPos, ref Vector2 pos, float rad, int collisionLayer, PhysicalObject exemptObject, bool hitAppendages)
    {
        var result = orig.Invoke(projTracer, room, lastPos, ref pos, rad, collisionLayer, exemptObject, hitAppendages);
        if (result.obj == null)
        {
            return result;
        }
        // Any lizard with a non-null friend is spared, whichever creature that friend is.
        if (option.NoTLizardFire.Value &&result.obj is Lizard && exemptObject is Player &&
            (result.obj as Lizard).AI.friendTracker.friend != null)
        {
            result.obj = null;
        }
        else if(option.NoHighLizardFire.Value && result.obj is Lizard liz && exemptObject is Player)
        {
            // Finds this lizard's relationship entry for the shooting player, and a LikeOfPlayer
            // above 0.5 clears the hit. A like of 0.6 spares the lizard, while exactly 0.5 does
            // not, because the test is strict.
            foreach (var tracker in liz.AI.relationshipTracker.relationships.Where(i => 
                         i.trackerRep.representedCreature == (exemptObject as Player).abstractCreature))
            {
                if (liz.AI.LikeOfPlayer(tracker.trackerRep) > 0.5f)
                {
                    result.obj = null;
                }
            }
        }
        else if (option.NoScavengerFire.Value &&result.obj is Scavenger && exemptObject is Player)
        {
           // Reputation comes from the session's scavenger community, using the current region
           // number and the shooter's player number.
           if(result.obj.abstractCreature.world.game.session.creatureCommunities.LikeOfPlayer(
                  CreatureCommunities.CommunityID.Scavengers, 
                  (result.obj as Scavenger).abstractCreature.world.game.world.RegionNumber, 
                  (exemptObject as Player).playerState.playerNumber) > 0.5f)
           {
               result.obj = null;
           }
        }
        else if (option.NoScavengerFire.Value && exemptObject is Scavenger && result.obj is Player)
        {
            if((exemptObject as Scavenger).abstractCreature.world.game.session.creatureCommunities.LikeOfPlayer(
                   CreatureCommunities.CommunityID.Scavengers, 
                   (exemptObject as Scavenger).abstractCreature.world.game.world.RegionNumber, 
                   (result.obj as Player).playerState.playerNumber) > 0.5f)
            {
                result.obj = null;
            }
        }
        return result;
    }

    /// <summary>
    /// Calls orig first, then registers the options under the plugin GUID and installs the
    /// remaining hooks.
    /// </summary>
    private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
    {
        orig(self);
        
        MachineConnector.SetRegisteredOI("renlenor.nofriendfire", option);
        
        //hook
        On.SharedPhysics.TraceProjectileAgainstBodyChunks += SharedPhysics_TraceProjectileAgainstBodyChunks;
        
        // Adding an IL hook runs the manipulator right away, so a failed pattern match throws
        // here; the catch logs it and installs the On hook below, which performs the burst itself.
        try
        {
            IL.Player.ClassMechanicsSaint += Player_ClassMechanicsSaintIL;
        }
        catch(Exception e)
        {
            Debug.Log("IL Hook for Player.ClassMechanicsSaint Failed, use old on hook");
            Debug.LogException(e);
            On.Player.ClassMechanicsSaint += Player_ClassMechanicsSaint;
        }
        On.LizardAI.IUseARelationshipTracker_UpdateDynamicRelationship += LizardAI_IUseARelationshipTracker_UpdateDynamicRelationship;
        On.LizardAI.SocialEvent += LizardAI_SocialEvent;
        On.ScavengerAI.SocialEvent += ScavengerAI_SocialEvent;
    }

    /// <summary>
    /// Wraps the first call to Creature.Die in ClassMechanicsSaint with a check. At that point the
    /// creature reference is on the stack: Dup copies it, and the delegate consumes the copy and
    /// returns true for protected creatures. On false, execution falls through to the Die call and
    /// then jumps to endlabel. On true, it jumps to label, where Pop discards the leftover
    /// reference so the stack stays balanced and Die is skipped.
    /// </summary>
    private void Player_ClassMechanicsSaintIL(ILContext il)
    {
        // Write the IL Hook
        var cursor = new ILCursor(il);
        cursor.GotoNext(i => i.MatchCallOrCallvirt<Creature>(nameof(Creature.Die)));
        cursor.Emit(OpCodes.Dup);
        cursor.EmitDelegate<Func<Creature, bool>>((creature) =>
        {
            // Protected means NoSaintFire is on and the creature is a Player or its real AI has a
            // friend; the null-conditional chain makes creatures without an AI or friend tracker
            // count as unprotected.
            return option.NoSaintFire.Value
                   && (creature.abstractCreature.abstractAI?.RealAI?.friendTracker?.friend != null || creature is Player);
        });
        var label = cursor.DefineLabel();
        var endlabel = cursor.DefineLabel();
        cursor.Emit(OpCodes.Brtrue, label);
        // Moves to just after the Die call, where the skip branch and the pop target are placed.
        cursor.GotoNext(MoveType.After, i => i.MatchCallOrCallvirt<Creature>(nameof(Creature.Die)));
        cursor.Emit(OpCodes.Br, endlabel);
        cursor.MarkLabel(label);
        cursor.Emit(OpCodes.Pop);
        cursor.MarkLabel(endlabel);
    }

    /// <summary>
    /// Drops the social event entirely, so the scavenger AI never sees it, when a player's spear
    /// involves a scavenger and that player's regional scavenger reputation exceeds 0.5. Every
    /// other event passes to orig unchanged.
    /// </summary>
    private void ScavengerAI_SocialEvent(On.ScavengerAI.orig_SocialEvent orig, ScavengerAI self,
        SocialEventRecognizer.EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem)
    {
        if (involvedItem is Spear && subjectCrit is Player player && option.NoScavengerFire.Value &&
            objectCrit is Scavenger scavenger &&
            objectCrit.abstractCreature.world.game.session.creatureCommunities.LikeOfPlayer(
                CreatureCommunities.CommunityID.Scavengers,
                scavenger.abstractCreature.world.game.world.RegionNumber,
                player.playerState.playerNumber) > 0.5f)
        {
            return;
        }
        orig(self, ID, subjectCrit, objectCrit, involvedItem);
    }

    /// <summary>
    /// Same idea for lizards, but the test uses the receiving lizard's own like of the player, and
    /// objectCrit is not checked, so this lizard ignores any spear event from a player it likes
    /// above 0.5.
    /// </summary>
    private void LizardAI_SocialEvent(On.LizardAI.orig_SocialEvent orig, LizardAI self,
        SocialEventRecognizer.EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem)
    {
        if (involvedItem is Spear && subjectCrit is Player player && option.NoHighLizardFire.Value)
        {
            foreach (var tracker in self.relationshipTracker.relationships.Where(i => 
                         i.trackerRep.representedCreature == player.abstractCreature))
            {
                if (self.LikeOfPlayer(tracker.trackerRep) > 0.5f)
                {
                    return;
                }
            }
        }
        orig(self, ID, subjectCrit, objectCrit, involvedItem);
    }

    /// <summary>
    /// Lets the game compute the relationship, then overrides one case only. With lizardsIgnorePup
    /// on, a lizard whose friend is a Player and that would eat a living slugpup ignores it
    /// instead, with intensity 0. All other relationships are returned as orig produced them.
    /// </summary>
    private CreatureTemplate.Relationship LizardAI_IUseARelationshipTracker_UpdateDynamicRelationship(
        On.LizardAI.orig_IUseARelationshipTracker_UpdateDynamicRelationship orig, LizardAI self,
        RelationshipTracker.DynamicRelationship dRelation)
    {
        var result = orig(self, dRelation);
        if (self.friendTracker.friend != null && self.friendTracker.friend is Player)
        {
            if (option.lizardsIgnorePup.Value && result.type == CreatureTemplate.Relationship.Type.Eats)
            {
                if (dRelation.trackerRep.representedCreature.creatureTemplate.type ==
                    MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.SlugNPC)
                {
                    // Dead slugpups keep the Eats relationship so lizards may still eat the
                    // bodies.
                    if (!dRelation.trackerRep.representedCreature.state.dead)
                    {
                        result = new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f);
                    }
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Used only when the IL hook could not be applied. With NoSaintFire off it defers entirely to
    /// orig; otherwise it performs the burst while skipping protected targets, then marks the
    /// charge as spent before calling orig.
    /// </summary>
    private void Player_ClassMechanicsSaint(On.Player.orig_ClassMechanicsSaint orig, Player self)
    {
        #region Old Hook

        if (option.NoSaintFire.Value == false)
        {
            orig(self);
            return;
        }
        else
        {
            // Charge starts at killFac and is cut by 20% while throw is released without
            // forceBurst. For example, killFac 1.2 drops to 0.96, and the 0.025 bonus below (given
            // when killWait is at least 0.965) only brings it to 0.985, so no burst fires.
            float charge = self.killFac;
            if (!self.input[0].thrw && !self.forceBurst)
            {
                charge *= 0.8f;
            }
            bool saintStory = self.abstractCreature.world.game.IsStorySession && self.abstractCreature.world.game.StoryCharacter == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Saint;
            // Aiming constants: velocity is capped at ±10 and the offset from the body at ±400;
            // steering adds 1 per call and coasting removes 2.
            float maxSpeed = 10f;
            float maxOffset = 400f;
            float acceleration = 1f;
            float deceleration = 2f;
            float burstX = self.burstX;
            float burstY = self.burstY;
            float burstVelX = self.burstVelX;
            float burstVelY = self.burstVelY;
            if (!self.killPressed)
            {
                if (!self.forceBurst && Mathf.Min(self.killWait + 0.035f, 1f) == 1f)
                {
                    charge += 0.025f;
                }
                // With input, velocity grows and is clamped. Without input, it falls by 2 toward
                // zero and snaps to 0 once within ±2, so 3 becomes 1 and then 0.
                if (self.input[0].x != 0)
                {
                    burstVelX = Mathf.Clamp(burstVelX + self.input[0].x * acceleration, -maxSpeed, maxSpeed);
                }
                else if (burstVelX < -deceleration)
                {
                    burstVelX += deceleration;
                }
                else if (burstVelX > deceleration)
                {
                    burstVelX -= deceleration;
                }
                else
                {
                    burstVelX = 0f;
                }
                if (self.input[0].y != 0)
                {
                    burstVelY = Mathf.Clamp(burstVelY + self.input[0].y * acceleration, -maxSpeed, maxSpeed);
                }
                else if (burstVelY < -deceleration)
                {
                    burstVelY += deceleration;
                }
                else if (burstVelY > deceleration)
                {
                    burstVelY -= deceleration;
                }
                else
                {
                    burstVelY = 0f;
                }
                // Offsets follow velocity only without forceBurst; with forceBurst in Saint's
                // story, the offset is pulled toward wormCutsceneTarget instead.
                if (!self.forceBurst)
                {
                    burstX = Mathf.Clamp(burstX + burstVelX, -maxOffset, maxOffset);
                    burstY = Mathf.Clamp(burstY + burstVelY, -maxOffset, maxOffset);
                }
                else if (saintStory)
                {
                    // The target is compared with the burst point, which sits 60 above the main
                    // body chunk plus the offsets, matching p below.
                    float toTargetX = self.wormCutsceneTarget.x - (self.mainBodyChunk.pos.x + burstX);
                    float toTargetY = self.wormCutsceneTarget.y - (self.mainBodyChunk.pos.y + burstY + 60f);
                    if (Custom.DistLess(Vector2.zero, new Vector2(toTargetX, toTargetY), 450f))
                    {
                        // Each step moves a fraction of the remaining distance, clamped to at
                        // least 2.5 and at most 10 (100 once locked on). With toTargetX 300, a
                        // rate of 0.02 gives 6, and the locked rate of 0.25 gives 75; toTargetX 50
                        // gives 1, which is raised to 2.5.
                        float homingRate = 0.02f;
                        if (self.wormCutsceneLockon)
                        {
                            homingRate = 0.25f;
                        }
                        if (toTargetX > 0f)
                        {
                            burstX += Mathf.Clamp(toTargetX * homingRate, 2.5f, self.wormCutsceneLockon ? 100f : 10f);
                        }
                        else
                        {
                            burstX += Mathf.Clamp(toTargetX * homingRate, self.wormCutsceneLockon ? -100f : -10f, -2.5f);
                        }
                        if (toTargetY > 0f)
                        {
                            burstY += Mathf.Clamp(toTargetY * homingRate, 2.5f, self.wormCutsceneLockon ? 100f : 10f);
                        }
                        else
                        {
                            burstY += Mathf.Clamp(toTargetY * homingRate, self.wormCutsceneLockon ? -100f : -10f, -2.5f);
                        }
                        // Within 40 units and with killWait full, killFac itself is raised and
                        // lockon is latched, so later steps use the faster rate.
                        if (Custom.DistLess(Vector2.zero, new Vector2(toTargetX, toTargetY), 40f) && self.killWait == 1f)
                        {
                            self.killFac += 0.025f;
                            self.wormCutsceneLockon = true;
                        }
                    }
                }
            }
            if (charge >= 1f)
            {
                // Objects are affected when any body chunk lies within this radius plus that
                // chunk's own radius of p and is in visual contact with it.
                float num14 = 60f;
                Vector2 p = new Vector2(self.mainBodyChunk.pos.x + burstX, self.mainBodyChunk.pos.y + burstY + 60f);
                bool loudBurst = false;
                for (int i = 0; i < self.room.physicalObjects.Length; i++)
                {
                    // Iterates each list backwards; the guard below pulls j back to the last valid
                    // index if the list has shrunk since the previous step.
                    for (int j = self.room.physicalObjects[i].Count - 1; j >= 0; j--)
                    {
                        if (j >= self.room.physicalObjects[i].Count)
                        {
                            j = self.room.physicalObjects[i].Count - 1;
                        }
                        PhysicalObject val9 = self.room.physicalObjects[i][j];
                        if (val9 == self)
                        {
                            continue;
                        }

                        // Because && binds tighter than ||, this skips lizards with a friend and
                        // every Player, which are the targets the option protects.
                        if(val9 is Lizard && (val9 as Lizard).AI.friendTracker.friend != null || val9 is Player)
                        {
                            continue;
                        }
                        for (int k = 0; k < val9.bodyChunks.Length; k++)
                        {
                            if (Custom.DistLess(val9.bodyChunks[k].pos, p, num14 + val9.bodyChunks[k].rad) && self.room.VisualContact(val9.bodyChunks[k].pos, p))
                            {
                                val9.bodyChunks[k].vel += Custom.RNV() * 36f;
                                // Only creatures that were alive make the burst loud; already-dead
                                // ones are still sent to Die.
                                if (val9 is Creature)
                                {
                                    if (!(val9 as Creature).dead)
                                    {
                                        loudBurst = true;
                                    }
                                    (val9 as Creature).Die();
                                }
                                if (val9 is SeedCob && !(val9 as SeedCob).AbstractCob.opened && !(val9 as SeedCob).AbstractCob.dead)
                                {
                                    (val9 as SeedCob).spawnUtilityFoods();
                                }
                                // In the story, each oracle effect here runs once: it is guarded
                                // by, and then sets, the ripPebbles or ripMoon save flag.
                                if (self.room.game.session is StoryGameSession && val9 is Oracle && saintStory)
                                {
                                    if ((val9 as Oracle).ID == MoreSlugcats.MoreSlugcatsEnums.OracleID.CL && !(self.room.game.session as StoryGameSession).saveState.deathPersistentSaveData.ripPebbles)
                                    {
                                        (self.room.game.session as StoryGameSession).saveState.deathPersistentSaveData.ripPebbles = true;
                                        self.room.PlaySound(SoundID.SS_AI_Talk_1, self.mainBodyChunk, loop: false, 1f, 0.4f);
                                        Vector2 pos = (val9 as Oracle).bodyChunks[0].pos;
                                        self.room.AddObject(new ShockWave(pos, 500f, 0.75f, 18));
                                        self.room.AddObject(new Explosion.ExplosionLight(pos, 320f, 1f, 5, Color.white));
                                        Debug.Log("Ascend saint pebbles");
                                        ((val9 as Oracle).oracleBehavior as MoreSlugcats.CLOracleBehavior).dialogBox.Interrupt("...", 1);
                                        if (((val9 as Oracle).oracleBehavior as MoreSlugcats.CLOracleBehavior).currentConversation != null)
                                        {
                                            ((val9 as Oracle).oracleBehavior as MoreSlugcats.CLOracleBehavior).currentConversation.Destroy();
                                        }
                                        (val9 as Oracle).health = 0f;
                                        loudBurst = true;
                                    }
                                    if ((val9 as Oracle).ID == Oracle.OracleID.SL && !(self.room.game.session as StoryGameSession).saveState.deathPersistentSaveData.ripMoon && (val9 as Oracle).glowers > 0 && (val9 as Oracle).mySwarmers.Count > 0)
                                    {
                                        for (int m = 0; m < (val9 as Oracle).mySwarmers.Count; m++)
                                        {
                                            (val9 as Oracle).mySwarmers[m].ExplodeSwarmer();
                                        }
                                        (self.room.game.session as StoryGameSession).saveState.deathPersistentSaveData.ripMoon = true;
                                        Debug.Log("Ascend saint moon");
                                        ((val9 as Oracle).oracleBehavior as SLOracleBehaviorHasMark).dialogBox.Interrupt("...", 1);
                                        if (((val9 as Oracle).oracleBehavior as SLOracleBehaviorHasMark).currentConversation != null)
                                        {
                                            ((val9 as Oracle).oracleBehavior as SLOracleBehaviorHasMark).currentConversation.Destroy();
                                        }
                                        Vector2 pos = (val9 as Oracle).bodyChunks[0].pos;
                                        self.room.AddObject(new ShockWave(pos, 500f, 0.75f, 18));
                                        self.room.AddObject(new Explosion.ExplosionLight(pos, 320f, 1f, 5, Color.white));
                                        loudBurst = true;
                                    }
                                }
                                // This case has no story or save-flag check and applies whenever
                                // that oracle is conscious.
                                if (val9 is Oracle && (val9 as Oracle).ID == MoreSlugcats.MoreSlugcatsEnums.OracleID.ST && (val9 as Oracle).Consious)
                                {
                                    Vector2 pos = (val9 as Oracle).bodyChunks[0].pos;
                                    self.room.AddObject(new ShockWave(pos, 500f, 0.75f, 18));
                                    ((val9 as Oracle).oracleBehavior as MoreSlugcats.STOracleBehavior).AdvancePhase();
                                    self.bodyChunks[0].vel = Vector2.zero;
                                    loudBurst = true;
                                }
                            }
                        }
                    }
                }
                // The loud sounds play if a living creature or an oracle was affected, or while
                // the void scene timer runs; otherwise a quiet pop plays.
                if (loudBurst || self.voidSceneTimer > 0)
                {
                    self.room.PlaySound(SoundID.Firecracker_Bang, self.mainBodyChunk, loop: false, 1f, 0.75f + UnityEngine.Random.value);
                    self.room.PlaySound(SoundID.SS_AI_Give_The_Mark_Boom, self.mainBodyChunk, loop: false, 1f, 0.5f + UnityEngine.Random.value * 0.5f);
                }
                else
                {
                    self.room.PlaySound(SoundID.Snail_Pop, self.mainBodyChunk, loop: false, 1f, 1.5f + UnityEngine.Random.value);
                }
                // Clearing killFac and killWait and setting killPressed before orig runs means
                // orig is called with the charge already spent.
                self.killFac = 0f;
                self.killWait = 0f;
                self.killPressed = true;
            }
            orig.Invoke(self);
        }

        #endregion
    }

}
