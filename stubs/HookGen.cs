// Stand-in for MonoMod HookGen's generated On. and IL. namespaces. `On.T.M += hook` makes the
// stand-in game's T.M run through the hook, with orig the game's own code; `IL.T.M += manipulator`
// patches the game's code for T.M at once through the MonoMod.Cil replacement.
using System;
using System.Collections.Generic;
using System.Reflection;
using MonoMod.Cil;
using UnityEngine;

namespace On
{
    // The hooks on one method: the last added runs first, each handed the next as orig, and the
    // game's own code comes last.
    internal sealed class HookList<THook, TOrig>
    {
        private readonly List<THook> hooks = new List<THook>();
        private readonly Func<THook, TOrig, TOrig> wrap;

        internal HookList(Func<THook, TOrig, TOrig> wrap) => this.wrap = wrap;

        internal void Add(THook hook) => this.hooks.Add(hook);

        internal void Remove(THook hook) => this.hooks.Remove(hook);

        internal TOrig Chain(TOrig game)
        {
            var orig = game;
            foreach (var hook in this.hooks)
            {
                orig = this.wrap(hook, orig);
            }
            return orig;
        }
    }

    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        internal static readonly HookList<hook_OnModsInit, orig_OnModsInit> onModsInit = new((hook, orig) => self => hook(orig, self));
        public static event hook_OnModsInit OnModsInit { add => onModsInit.Add(value); remove => onModsInit.Remove(value); }
    }

    public static class SharedPhysics
    {
        public delegate global::SharedPhysics.CollisionResult orig_TraceProjectileAgainstBodyChunks(global::SharedPhysics.IProjectileTracer projTracer,
            global::Room room, Vector2 lastPos, ref Vector2 pos, float rad, int collisionLayer, global::PhysicalObject exemptObject, bool hitAppendages);
        public delegate global::SharedPhysics.CollisionResult hook_TraceProjectileAgainstBodyChunks(orig_TraceProjectileAgainstBodyChunks orig,
            global::SharedPhysics.IProjectileTracer projTracer, global::Room room, Vector2 lastPos, ref Vector2 pos, float rad, int collisionLayer,
            global::PhysicalObject exemptObject, bool hitAppendages);
        internal static readonly HookList<hook_TraceProjectileAgainstBodyChunks, orig_TraceProjectileAgainstBodyChunks> trace = new((hook, orig) =>
            (global::SharedPhysics.IProjectileTracer projTracer, global::Room room, Vector2 lastPos, ref Vector2 pos, float rad, int collisionLayer,
                global::PhysicalObject exemptObject, bool hitAppendages) =>
                hook(orig, projTracer, room, lastPos, ref pos, rad, collisionLayer, exemptObject, hitAppendages));
        public static event hook_TraceProjectileAgainstBodyChunks TraceProjectileAgainstBodyChunks { add => trace.Add(value); remove => trace.Remove(value); }
    }

    public static class Player
    {
        public delegate void orig_ClassMechanicsSaint(global::Player self);
        public delegate void hook_ClassMechanicsSaint(orig_ClassMechanicsSaint orig, global::Player self);
        internal static readonly HookList<hook_ClassMechanicsSaint, orig_ClassMechanicsSaint> classMechanicsSaint = new((hook, orig) => self => hook(orig, self));
        public static event hook_ClassMechanicsSaint ClassMechanicsSaint { add => classMechanicsSaint.Add(value); remove => classMechanicsSaint.Remove(value); }
    }

    public static class LizardAI
    {
        public delegate global::CreatureTemplate.Relationship orig_IUseARelationshipTracker_UpdateDynamicRelationship(global::LizardAI self,
            global::RelationshipTracker.DynamicRelationship dRelation);
        public delegate global::CreatureTemplate.Relationship hook_IUseARelationshipTracker_UpdateDynamicRelationship(
            orig_IUseARelationshipTracker_UpdateDynamicRelationship orig, global::LizardAI self, global::RelationshipTracker.DynamicRelationship dRelation);
        internal static readonly HookList<hook_IUseARelationshipTracker_UpdateDynamicRelationship, orig_IUseARelationshipTracker_UpdateDynamicRelationship>
            updateDynamicRelationship = new((hook, orig) => (self, dRelation) => hook(orig, self, dRelation));
        public static event hook_IUseARelationshipTracker_UpdateDynamicRelationship IUseARelationshipTracker_UpdateDynamicRelationship
        {
            add => updateDynamicRelationship.Add(value);
            remove => updateDynamicRelationship.Remove(value);
        }

        public delegate void orig_SocialEvent(global::LizardAI self, global::SocialEventRecognizer.EventID ID, global::Creature subjectCrit,
            global::Creature objectCrit, global::PhysicalObject involvedItem);
        public delegate void hook_SocialEvent(orig_SocialEvent orig, global::LizardAI self, global::SocialEventRecognizer.EventID ID,
            global::Creature subjectCrit, global::Creature objectCrit, global::PhysicalObject involvedItem);
        internal static readonly HookList<hook_SocialEvent, orig_SocialEvent> socialEvent = new((hook, orig) =>
            (self, ID, subjectCrit, objectCrit, involvedItem) => hook(orig, self, ID, subjectCrit, objectCrit, involvedItem));
        public static event hook_SocialEvent SocialEvent { add => socialEvent.Add(value); remove => socialEvent.Remove(value); }
    }

    public static class ScavengerAI
    {
        public delegate void orig_SocialEvent(global::ScavengerAI self, global::SocialEventRecognizer.EventID ID, global::Creature subjectCrit,
            global::Creature objectCrit, global::PhysicalObject involvedItem);
        public delegate void hook_SocialEvent(orig_SocialEvent orig, global::ScavengerAI self, global::SocialEventRecognizer.EventID ID,
            global::Creature subjectCrit, global::Creature objectCrit, global::PhysicalObject involvedItem);
        internal static readonly HookList<hook_SocialEvent, orig_SocialEvent> socialEvent = new((hook, orig) =>
            (self, ID, subjectCrit, objectCrit, involvedItem) => hook(orig, self, ID, subjectCrit, objectCrit, involvedItem));
        public static event hook_SocialEvent SocialEvent { add => socialEvent.Add(value); remove => socialEvent.Remove(value); }
    }
}

namespace IL
{
    public static class Player
    {
        // The game's burst code, the method that holds its Creature.Die call.
        public static event ILContext.Manipulator ClassMechanicsSaint
        {
            add => ILContext.Apply(typeof(global::Player).GetMethod(nameof(global::Player.SaintBurst), BindingFlags.NonPublic | BindingFlags.Instance), value);
            // Removing a manipulator does nothing in this stub, so the patch stays in place; the
            // real HookGen IL event's remove undoes it.
            remove { }
        }
    }
}
