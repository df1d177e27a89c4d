/*
 * Bridges the enemy AI type by reflection and applies Settings around its original methods.
 * Initialize must run first: it resolves every field and method by name and throws on the first
 * one that is missing. The entry points then call the originals through MethodInfo.Invoke,
 * adjusting arguments or results. Per-instance TrackingState is shared between those calls through
 * a weak table. It holds the last target, where and when that target was seen, whether the enemy
 * is chasing from memory, and the next allowed attack time.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AI;

namespace FiendGetConfigured {
    internal static class Runtime {
        internal static Action<string> Warning;
        internal static Type FiendType,PlayerType;
        internal static MethodInfo ChooseOriginal,NavigateOriginal,VisibilityOriginal,TargetableOriginal,GrabClient,ResolveReference;
        internal static FieldInfo Target,Agent,Legacy,State,Seeking,Rage,Funky,Apparatus,Look,Breaker,Dead,Controlled;
        private static PropertyInfo isServer;
        /// <summary>
        /// Both are replaceable delegates; Current invokes SettingsProvider on every access, so
        /// each hook sees settings afresh, and Clock defaults to Unity's Time.time.
        /// </summary>
        internal static Func<Settings> SettingsProvider=()=>new Settings(); internal static Func<float> Clock=()=>Time.time;
        /// <summary>
        /// Keyed weakly by AI instance, so an enemy's tracking goes away with it; entries are
        /// created lazily by GetOrCreateValue.
        /// </summary>
        private static ConditionalWeakTable<object,TrackingState> tracking=new ConditionalWeakTable<object,TrackingState>();
        internal static Settings Current { get { return SettingsProvider(); } }
        /// <summary>
        /// PlayerType is the declared type of targetPlayer, and ResolveReference is the
        /// two-parameter TryGet on the type of GrabClientRpc's only parameter; the tracking table
        /// is reset on each call.
        /// </summary>
        internal static void Initialize(Type type){if(type==null)throw new MissingMemberException("TheFiendAI was not found.");FiendType=type;
            Target=NeedField(type,"targetPlayer");PlayerType=Target.FieldType;Agent=NeedField(type,"agent");Legacy=NeedField(type,"enableLegacy");
            State=NeedField(type,"StateOfMind");Seeking=NeedField(type,"Seeking");Rage=NeedField(type,"RageMode");Funky=NeedField(type,"Funky");
            Apparatus=NeedField(type,"LungApparatusWillRage");Look=NeedField(type,"TargetLook");Breaker=NeedField(type,"breakerBox");
            Dead=NeedField(PlayerType,"isPlayerDead");Controlled=NeedField(PlayerType,"isPlayerControlled");
            ChooseOriginal=NeedMethod(type,"TargetClosestPlayer",6);NavigateOriginal=NeedMethod(type,"SetDestinationToPosition",2);
            VisibilityOriginal=NeedMethod(type,"CheckLineOfSightForPosition",5);TargetableOriginal=NeedMethod(type,"PlayerIsTargetable",4);
            GrabClient=NeedMethod(type,"GrabClientRpc",1);ResolveReference=NeedMethod(GrabClient.GetParameters()[0].ParameterType,"TryGet",2);
            isServer=AccessTools.Property(type,"IsServer");if(isServer==null)throw new MissingMemberException("IsServer is missing.");tracking=new ConditionalWeakTable<object,TrackingState>();}
        internal static FieldInfo NeedField(Type type,string name){var f=AccessTools.Field(type,name);if(f==null)throw new MissingFieldException(type.FullName,name);return f;}
        /// <summary>
        /// Walks up from type through its base types and returns the first non-generic method with
        /// that name and parameter count, whatever its visibility or static-ness; overloads are
        /// told apart only by count.
        /// </summary>
        internal static MethodInfo NeedMethod(Type type,string name,int parameters){for(Type t=type;t!=null;t=t.BaseType)foreach(var m in t.GetMethods(BindingFlags.DeclaredOnly|BindingFlags.Public|BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Static))
            if(m.Name==name&&m.GetParameters().Length==parameters&&!m.IsGenericMethodDefinition)return m;throw new MissingMethodException(type.FullName,name);}
        /// <summary>
        /// Reads the Value property of the networked wrapper held in field; a null wrapper yields
        /// null here, and SetNetworkValue then does nothing.
        /// </summary>
        internal static object NetworkValue(FieldInfo field,object instance){var v=field.GetValue(instance);if(v==null)return null;return v.GetType().GetProperty("Value").GetValue(v,null);}
        internal static void SetNetworkValue(FieldInfo field,object instance,object value){var v=field.GetValue(instance);if(v!=null)v.GetType().GetProperty("Value").SetValue(v,value,null);}
        internal static bool Server(object instance){return (bool)isServer.GetValue(instance,null);}
        /// <summary>
        /// On the server the apparatus rage flag is written only when it differs from the setting.
        /// </summary>
        internal static void Prepare(object instance){Legacy.SetValue(instance,false);
            if(!Current.BreakerBoxDestructionEnabled)Breaker.SetValue(instance,null);
            if(Server(instance)){bool v=Current.ApparatusRageEnabled;if(!Equals(NetworkValue(Apparatus,instance),v))SetNetworkValue(Apparatus,instance,v);}}
        /// <summary>
        /// The original targetability check gets the player plus the fixed flags false, false,
        /// true.
        /// </summary>
        private static bool Valid(object instance,Component player){return player!=null&&player.gameObject.activeInHierarchy&&!(bool)Dead.GetValue(player)
            &&(bool)Controlled.GetValue(player)&&(bool)TargetableOriginal.Invoke(instance,new object[]{player,false,false,true});}
        /// <summary>
        /// The caller's sight and width are replaced: RequireLineOfSight is passed as sight with
        /// buffer 0, and the width is half the field of view (140 gives 70).
        /// </summary>
        internal static bool ChooseTarget(object instance,float buffer,bool sight,float width,bool ground,bool path,bool mineshaft){Settings s=Current;TrackingState state=tracking.GetOrCreateValue(instance);
            bool ok=(bool)ChooseOriginal.Invoke(instance,new object[]{s.RequireLineOfSight?0f:buffer,s.RequireLineOfSight,s.FieldOfViewDegrees/2f,ground,path,mineshaft});
            Component player=Target.GetValue(instance) as Component,enemy=(Component)instance;
            // Range is compared squared, so a DetectionRange of 30 accepts squared distances up to
            // 900; a fresh sighting refreshes memory and clears UsingMemory.
            if(ok&&Valid(instance,player)&&Policy.IsInRange((player.transform.position-enemy.transform.position).sqrMagnitude,s.DetectionRange))
            {state.LastTarget=player;state.LastPosition=player.transform.position;state.LastSeen=Clock();state.UsingMemory=false;return true;}
            // Only when line of sight is required is the last target kept without a fresh
            // sighting: seen at 10 with 8 memory seconds, it is kept through 18.
            if(s.RequireLineOfSight&&Valid(instance,state.LastTarget)&&Policy.CanRemember(Clock(),state.LastSeen,s.TargetMemorySeconds))
            {Target.SetValue(instance,state.LastTarget);state.UsingMemory=true;return true;}
            // Any other case clears memory and the target, returning false even when the original
            // chooser succeeded but the player was out of range.
            state.LastTarget=null;state.UsingMemory=false;Target.SetValue(instance,null);return false;}
        /// <summary>
        /// While on memory, a destination within 0.01 units of the target's current position
        /// (0.0001 squared) is swapped for the last seen position.
        /// </summary>
        internal static Vector3 Destination(object instance,Vector3 requested){TrackingState s;return tracking.TryGetValue(instance,out s)&&s.UsingMemory
            &&s.LastTarget!=null&&(requested-s.LastTarget.transform.position).sqrMagnitude<0.0001f?s.LastPosition:requested;}
        internal static bool Navigate(object instance,Vector3 destination,bool checkPath){return (bool)NavigateOriginal.Invoke(instance,new object[]{Destination(instance,destination),checkPath});}
        /// <summary>
        /// Clears TargetLook only while the target is held from memory.
        /// </summary>
        internal static void AfterAi(object instance){TrackingState s;if(tracking.TryGetValue(instance,out s)&&s.UsingMemory)Look.SetValue(instance,null);}
        internal static void SetSpeed(NavMeshAgent agent,float requested,object instance){agent.speed=Policy.Speed(Current,requested,(int)NetworkValue(State,instance),(bool)NetworkValue(Seeking,instance),(bool)NetworkValue(Rage,instance),(int)NetworkValue(Funky,instance));}
        /// <summary>
        /// Contact needs a valid player within AttackDistance; with line of sight required, the
        /// player's gameplayCamera position, or 1.5 units above the player if there is none, must
        /// also pass the original visibility check.
        /// </summary>
        internal static bool CanContact(object instance,Component player){if(!Valid(instance,player))return false;Settings s=Current;Vector3 delta=player.transform.position-((Component)instance).transform.position;
            if(!Policy.IsInRange(delta.sqrMagnitude,s.AttackDistance))return false;if(!s.RequireLineOfSight)return true;
            FieldInfo cameraField=AccessTools.Field(PlayerType,"gameplayCamera");Camera camera=cameraField==null?null:cameraField.GetValue(player) as Camera;
            Vector3 origin=camera==null?player.transform.position+Vector3.up*1.5f:camera.transform.position;
            // Passes 180 and a range of AttackDistance plus 3 rounded up, at least 1: a distance
            // of 2 gives 5.
            return (bool)VisibilityOriginal.Invoke(instance,new object[]{origin,180f,Math.Max(1,Mathf.CeilToInt(s.AttackDistance+3f)),-1f,false});}
        /// <summary>
        /// A null collider refuses contact, colliders without a player component are allowed, and
        /// only player colliders go through CanContact.
        /// </summary>
        internal static bool ContactPrefix(object instance,Collider collider){if(collider==null)return false;Legacy.SetValue(instance,false);
            Component player=collider.gameObject.GetComponent(PlayerType);return player==null||CanContact(instance,player);}
        /// <summary>
        /// TryGet writes its result into args[0]; an unresolved reference, a non-server instance, a
        /// failed contact check or an active cooldown each drop the grab without a call.
        /// </summary>
        internal static void SendGrab(object instance,object reference){object[] args=new object[2];if(!(bool)ResolveReference.Invoke(reference,args))return;
            Component component=args[0] as Component,player=component==null?null:component.GetComponent(PlayerType);
            if(!Server(instance)||!CanContact(instance,player))return;TrackingState s=tracking.GetOrCreateValue(instance);
            // The cooldown is checked last, so only grabs that pass every other check use it up.
            if(!Policy.CanStartAttack(Clock(),ref s.NextAttack,Current.AttackCooldownSeconds))return;
            GrabClient.Invoke(instance,new object[]{reference});}
    }
}
