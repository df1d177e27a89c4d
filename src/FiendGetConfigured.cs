/*
 * Makes The Fiend enemy configurable by rewriting its methods with Harmony at load time.
 * Plugin.Awake reads the BepInEx settings once, checks that The Fiend 1.1.6 is loaded, hands the
 * settings to Runtime and then calls Patches.Install. Install first runs Validate, which dry-runs
 * every transpiler on the unpatched IL, so a count mismatch throws before any patch is applied;
 * the catch in Awake then removes anything this Harmony instance did patch. The transpilers swap
 * hard-coded literals and calls for calls to small getters here or in Runtime, and prefixes gate
 * server RPCs on settings read through Runtime.Current. TrackingState holds each Fiend's target
 * memory and attack timing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Bootstrap = BepInEx.Bootstrap;

namespace FiendGetConfigured
{
/// <summary>
/// Holds the Harmony patch handlers and the IL transpilers. Each transpiler counts its matches and
/// throws through Count instead of returning a partially rewritten method.
/// </summary>
internal static class Patches
{
    /// <summary>
    /// Read by Count and set by Validate, so Validate must run before any transpiler does; Install
    /// guarantees this by calling it first.
    /// </summary>
    static bool strict = true;

    internal static void Install(Harmony harmony, bool requireKnownCounts)
    {
        // Validation happens here, before the first harmony.Patch call, so a failed match leaves
        // every target unpatched.
        MethodInfo[] targets = Validate(requireKnownCounts);
        // The order must match the array that Validate returns.
        MethodInfo ai = targets[0], grab = targets[1], contact = targets[2], rpc = targets[3], awake = targets[4], spawn = targets[5];
        // Awake and OnNetworkSpawn both get the Prepare postfix and the transpiler that replaces
        // the legacy-behaviour flag.
        harmony.Patch(awake, postfix: H("Prepare"), transpiler: H("ModernInstructions"));
        harmony.Patch(spawn, postfix: H("Prepare"), transpiler: H("ModernInstructions"));
        // DoAIInterval is bracketed by Runtime.Prepare before and Runtime.AfterAi after, around
        // the rewritten body.
        harmony.Patch(ai, prefix: H("Prepare"), postfix: H("AfterAi"), transpiler: H("AiInstructions"));
        harmony.Patch(grab, transpiler: H("GrabInstructions"));
        harmony.Patch(contact, prefix: H("Contact"), transpiler: H("ContactInstructions"));
        harmony.Patch(rpc, transpiler: H("RpcInstructions"));
        // Each of these prefixes returns a setting; a Harmony prefix that returns false skips the
        // original RPC, so a disabled ability never runs its server side.
        harmony.Patch(Runtime.NeedMethod(Runtime.FiendType, "TeleportServerRpc", 0), prefix: H("Teleport"));
        harmony.Patch(Runtime.NeedMethod(Runtime.FiendType, "SetLungLightServerRpc", 0), prefix: H("Apparatus"));
        harmony.Patch(Runtime.NeedMethod(Runtime.FiendType, "BreakDoorServerRpc", 0), prefix: H("Doors"));
        harmony.Patch(Runtime.NeedMethod(Runtime.FiendType, "BreakerBoxBreakServerRpc", 0), prefix: H("Breaker"));
        // The Fear prefix does not skip the RPC; it only rewrites the first argument.
        harmony.Patch(Runtime.NeedMethod(Runtime.FiendType, "FearedServerRpc", 2), prefix: H("Fear"));
    }

    /// <summary>Resolves every patch target and dry-runs each transpiler so that a mismatch fails before anything is patched.</summary>
    internal static MethodInfo[] Validate(bool requireKnownCounts)
    {
        // Plugin passes true, so every transpiler must find its exact expected count.
        strict = requireKnownCounts;
        MethodInfo ai = Runtime.NeedMethod(Runtime.FiendType, "DoAIInterval", 0);
        // Single throws if no nested type, or more than one, has a name starting with
        // "<Grabbing>"; that type's MoveNext holds the grab logic.
        Type grabbing = Runtime.FiendType.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic).Single(t => t.Name.StartsWith("<Grabbing>"));
        MethodInfo grab = Runtime.NeedMethod(grabbing, "MoveNext", 0);
        MethodInfo contact = Runtime.NeedMethod(Runtime.FiendType, "OnTriggerStay", 1);
        MethodInfo rpc = Runtime.NeedMethod(Runtime.FiendType, "GrabServerRpc", 1);
        MethodInfo awake = Runtime.NeedMethod(Runtime.FiendType, "Awake", 0);
        MethodInfo spawn = Runtime.NeedMethod(Runtime.FiendType, "OnNetworkSpawn", 0);
        // Dry runs on the original IL. Their output is discarded; they are called only so that
        // Count can throw here.
        AiInstructions(PatchProcessor.GetOriginalInstructions(ai)).ToList();
        GrabInstructions(PatchProcessor.GetOriginalInstructions(grab)).ToList();
        ContactInstructions(PatchProcessor.GetOriginalInstructions(contact)).ToList();
        RpcInstructions(PatchProcessor.GetOriginalInstructions(rpc)).ToList();
        ModernInstructions(PatchProcessor.GetOriginalInstructions(awake)).ToList();
        ModernInstructions(PatchProcessor.GetOriginalInstructions(spawn)).ToList();
        return new[] { ai, grab, contact, rpc, awake, spawn };
    }

    /// <summary>
    /// Harmony looks up these handlers by name on Patches, so renaming a handler without updating
    /// its string breaks Install.
    /// </summary>
    static HarmonyMethod H(string name) { return new HarmonyMethod(typeof(Patches), name); }
    /// <summary>
    /// Own resolves a getter in Patches and Run one in Runtime; the transpilers use both as new
    /// call targets.
    /// </summary>
    static MethodInfo Own(string name) { return AccessTools.Method(typeof(Patches), name); }
    static MethodInfo Run(string name) { return AccessTools.Method(typeof(Runtime), name); }

    static void Prepare(object __instance) { Runtime.Prepare(__instance); }
    static void AfterAi(object __instance) { Runtime.AfterAi(__instance); }
    /// <summary>
    /// __0 is Harmony's name for the original method's first argument, the collider. A false result
    /// skips the original OnTriggerStay.
    /// </summary>
    static bool Contact(object __instance, Collider __0) { return Runtime.ContactPrefix(__instance, __0); }
    static bool Teleport() { return Runtime.Current.TeleportEnabled; }
    static bool Apparatus() { return Runtime.Current.ApparatusRageEnabled; }
    static bool Doors() { return Runtime.Current.BreakDoorsEnabled; }
    static bool Breaker() { return Runtime.Current.BreakerBoxDestructionEnabled; }
    /// <summary>
    /// Ref lets the prefix overwrite the argument before the original runs; when temporary rage is
    /// disabled the RPC still runs, but with false.
    /// </summary>
    static void Fear(ref bool __0) { if (!Runtime.Current.TemporaryRageEnabled) __0 = false; }

    /// <summary>
    /// These getters stand in for IL literals. Each takes no arguments and returns the literal's
    /// type, so the stack stays balanced after the swap.
    /// </summary>
    static int Damage() { return Runtime.Current.Damage; }
    static int ExecutionThreshold() { return Runtime.Current.ExecutionHealthThreshold; }
    static float AttackDistance() { return Runtime.Current.AttackDistance; }
    static float Cooldown() { return Runtime.Current.AttackCooldownSeconds; }
    static float Knockback() { return Runtime.Current.KnockbackForce; }
    static bool ApparatusRage() { return Runtime.Current.ApparatusRageEnabled; }
    /// <summary>
    /// With the boost disabled this returns int.MaxValue, a value no hour reaches, so comparisons
    /// against it keep the boost off.
    /// </summary>
    static int LateHour() { return Runtime.Current.LateGameBoostEnabled ? Runtime.Current.LateGameStartHour : int.MaxValue; }
    static int LateMultiplier() { return Runtime.Current.LateGameMultiplier; }

    /// <summary>
    /// Matches by method name only, so overloads or a same-named method on another type also match.
    /// </summary>
    static bool IsCall(CodeInstruction code, string name)
    {
        MethodInfo method = code.operand as MethodInfo;
        return (code.opcode == OpCodes.Call || code.opcode == OpCodes.Callvirt) && method != null && method.Name == name;
    }
    static bool IsField(CodeInstruction code, string name)
    {
        FieldInfo field = code.operand as FieldInfo;
        return field != null && field.Name == name;
    }
    /// <summary>
    /// ldc.i4.s carries an sbyte operand, hence Convert.ToInt32. Small constants use short opcodes,
    /// and only ldc.i4.2 is recognised for them, so Integer(code, 2) matches but Integer(code, 3)
    /// would not match an ldc.i4.3.
    /// </summary>
    static bool Integer(CodeInstruction code, int number)
    {
        if (code.opcode == OpCodes.Ldc_I4 || code.opcode == OpCodes.Ldc_I4_S) return Convert.ToInt32(code.operand) == number;
        return number == 2 && code.opcode == OpCodes.Ldc_I4_2;
    }
    /// <summary>
    /// Exact float equality suffices because the operand is the literal stored in the IL, e.g. 4f.
    /// </summary>
    static bool Single(CodeInstruction code, float number) { return code.opcode == OpCodes.Ldc_R4 && (float)code.operand == number; }
    /// <summary>
    /// Rewrites the instruction in place, so its labels and exception blocks stay on it and
    /// branches that targeted the literal now reach the call.
    /// </summary>
    static void Call(CodeInstruction instruction, MethodInfo method) { instruction.opcode = OpCodes.Call; instruction.operand = method; }

    static void Count(string label, int actual, int expected)
    {
        // Strict mode needs an exact count, e.g. 9 speed calls; lenient mode only needs one. A
        // count of 0 fails in both modes.
        if ((strict && actual != expected) || (!strict && actual < 1))
            throw new InvalidOperationException(label + ": expected " + (strict ? expected.ToString() : "at least 1") + ", found " + actual + ". Refusing a partial patch.");
    }

    /// <summary>Copies the instructions and widens short branches, since inserted instructions may push targets out of short range.</summary>
    static List<CodeInstruction> Copy(IEnumerable<CodeInstruction> instructions)
    {
        // Works on copies, so rewriting one list never touches the instructions Harmony passed in,
        // including those used by Validate's dry runs.
        List<CodeInstruction> codes = instructions.Select(code => new CodeInstruction(code)).ToList();
        var widen = new Dictionary<OpCode, OpCode>
        {
            { OpCodes.Br_S, OpCodes.Br }, { OpCodes.Brfalse_S, OpCodes.Brfalse }, { OpCodes.Brtrue_S, OpCodes.Brtrue },
            { OpCodes.Beq_S, OpCodes.Beq }, { OpCodes.Bne_Un_S, OpCodes.Bne_Un }, { OpCodes.Bge_S, OpCodes.Bge },
            { OpCodes.Bge_Un_S, OpCodes.Bge_Un }, { OpCodes.Bgt_S, OpCodes.Bgt }, { OpCodes.Bgt_Un_S, OpCodes.Bgt_Un },
            { OpCodes.Ble_S, OpCodes.Ble }, { OpCodes.Ble_Un_S, OpCodes.Ble_Un }, { OpCodes.Blt_S, OpCodes.Blt },
            { OpCodes.Blt_Un_S, OpCodes.Blt_Un }, { OpCodes.Leave_S, OpCodes.Leave }
        };
        OpCode wide;
        // Every short branch is widened, even ones whose distance stays small; this is valid IL
        // and avoids computing offsets.
        foreach (CodeInstruction code in codes)
            if (widen.TryGetValue(code.opcode, out wide)) code.opcode = wide;
        return codes;
    }

    static IEnumerable<CodeInstruction> ModernInstructions(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> codes = Copy(instructions);
        int found = 0;
        foreach (CodeInstruction code in codes)
        {
            // Replaces the field load with the constant 0; exactly one such load must exist in
            // each of Awake and OnNetworkSpawn.
            if (code.opcode == OpCodes.Ldsfld && IsField(code, "EnableLegacyBehaviourConfig"))
            { code.opcode = OpCodes.Ldc_I4_0; code.operand = null; found++; }
        }
        Count("modern behavior", found, 1);
        return codes;
    }

    static IEnumerable<CodeInstruction> AiInstructions(IEnumerable<CodeInstruction> instructions)
    {
        // AiInstructions builds a new list because it inserts instructions; the other transpilers
        // that only swap in place return the copy itself.
        List<CodeInstruction> codes = Copy(instructions), result = new List<CodeInstruction>();
        int targets = 0, speeds = 0, navigation = 0, hours = 0, factors = 0, rage = 0;
        for (int index = 0; index < codes.Count; index++)
        {
            CodeInstruction code = codes[index];
            if (IsCall(code, "TargetClosestPlayer")) { Call(code, Run("ChooseTarget")); targets++; }
            else if (IsCall(code, "SetDestinationToPosition")) { Call(code, Run("Navigate")); navigation++; }
            else if (IsCall(code, "set_speed"))
            {
                // set_speed is an instance call on the agent, so with the Fiend loaded as well,
                // SetSpeed receives (agent, value, fiend) in that order.
                var self = new CodeInstruction(OpCodes.Ldarg_0);
                // Moving labels and blocks onto the inserted ldarg.0 makes any branch that
                // targeted set_speed load the Fiend first, keeping three values on the stack for
                // SetSpeed.
                self.labels.AddRange(code.labels); code.labels.Clear();
                self.blocks.AddRange(code.blocks); code.blocks.Clear();
                result.Add(self);
                Call(code, Run("SetSpeed")); speeds++;
            }
            else if (Integer(code, 15) && index > 0 && IsField(codes[index - 1], "hour")) { Call(code, Own("LateHour")); hours++; }
            else if (Integer(code, 2) && index > 0 && IsField(codes[index - 1], "Funky") && index + 1 < codes.Count && IsCall(codes[index + 1], "set_Value"))
            { Call(code, Own("LateMultiplier")); factors++; }
            else if (code.opcode == OpCodes.Ldsfld && IsField(code, "WillRageAfterApparatusConfig")) { Call(code, Own("ApparatusRage")); rage++; }
            result.Add(code);
        }
        // Expected counts for the supported Fiend version: 5 target calls, 9 speed sets, 6
        // navigation calls, and 2 each for hour, factor and rage.
        Count("target acquisition", targets, 5);
        Count("movement", speeds, 9);
        Count("last-seen navigation", navigation, 6);
        Count("late-game hour", hours, 2);
        Count("late-game factor", factors, 2);
        Count("apparatus rage", rage, 2);
        return result;
    }

    static IEnumerable<CodeInstruction> ContactInstructions(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> codes = Copy(instructions);
        int found = 0;
        // Starts at 1 because each match inspects the previous instruction.
        for (int index = 1; index < codes.Count; index++)
        {
            // The 4f must directly follow a Distance call, which picks out the contact-range
            // comparison.
            if (Single(codes[index], 4f) && IsCall(codes[index - 1], "Distance")) { Call(codes[index], Own("AttackDistance")); found++; }
        }
        Count("contact distance", found, 1);
        return codes;
    }

    static IEnumerable<CodeInstruction> GrabInstructions(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> codes = Copy(instructions);
        int thresholds = 0, damages = 0, cooldowns = 0, knockbacks = 0;
        for (int index = 1; index < codes.Count; index++)
        {
            // Runs before the DamagePlayer search in the same pass, so the threshold 50 is already
            // a call by the time a later DamagePlayer looks backward and cannot be taken as the
            // damage literal.
            if (Integer(codes[index], 50) && IsField(codes[index - 1], "health")) { Call(codes[index], Own("ExecutionThreshold")); thresholds++; }
            if (IsCall(codes[index], "StartCooldown"))
            {
                // Looks back at most four instructions, index - 1 down to index - 4, clamped at 0,
                // for the 1f cooldown argument.
                int low = Math.Max(0, index - 4), at = index - 1;
                while (at >= low && !Single(codes[at], 1f)) at--;
                if (at < low) throw new InvalidOperationException("Original hit cooldown literal not found.");
                Call(codes[at], Own("Cooldown")); cooldowns++;
            }
            if (IsCall(codes[index], "DamagePlayer"))
            {
                // Damage gets a wider window of sixteen instructions before the call, taking the
                // nearest 50.
                int low = Math.Max(0, index - 16), at = index - 1;
                while (at >= low && !Integer(codes[at], 50)) at--;
                if (at < low) throw new InvalidOperationException("Original Fiend damage literal not found.");
                Call(codes[at], Own("Damage")); damages++;
                // Scans up to 39 instructions after DamagePlayer. The bound codes.Count - 1 keeps
                // next + 1 in range, and break stops at the first 30f that is followed by
                // op_Multiply.
                for (int next = index + 1; next < Math.Min(codes.Count - 1, index + 40); next++)
                {
                    if (Single(codes[next], 30f) && IsCall(codes[next + 1], "op_Multiply")) { Call(codes[next], Own("Knockback")); knockbacks++; break; }
                }
            }
        }
        // Each grab value must be found exactly once in strict mode.
        Count("execution threshold", thresholds, 1);
        Count("normal damage", damages, 1);
        Count("hit cooldown", cooldowns, 1);
        Count("normal-hit knockback", knockbacks, 1);
        return codes;
    }

    /// <summary>
    /// Redirects the client broadcast in GrabServerRpc to Runtime.SendGrab, inserting a box first.
    /// </summary>
    static IEnumerable<CodeInstruction> RpcInstructions(IEnumerable<CodeInstruction> instructions)
    {
        var result = new List<CodeInstruction>();
        int found = 0;
        foreach (CodeInstruction code in Copy(instructions))
        {
            if (IsCall(code, "GrabClientRpc"))
            {
                // The struct type comes from GrabClientRpc's first parameter; box acts on the
                // value on top of the stack, which is the argument pushed just before the call.
                Type reference = ((MethodInfo)code.operand).GetParameters()[0].ParameterType;
                if (!reference.IsValueType) throw new InvalidOperationException("Expected network reference struct.");
                var box = new CodeInstruction(OpCodes.Box, reference);
                // As with set_speed, jumps that targeted the call now land on the box.
                box.labels.AddRange(code.labels); code.labels.Clear();
                box.blocks.AddRange(code.blocks); code.blocks.Clear();
                result.Add(box);
                Call(code, Run("SendGrab")); found++;
            }
            result.Add(code);
        }
        Count("server attack gate", found, 1);
        return result;
    }
}

/// <summary>Boots after The Fiend, reads the settings once and installs the patches only if the exact supported version is present.</summary>
[BepInPlugin(Id, "FiendGetConfigured", VersionInfo.Version)]
[BepInDependency("com.TheFiend", "1.1.6")]
public sealed class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Also the Harmony instance id, so UnpatchSelf removes only this plugin's patches.
    /// </summary>
    public const string Id = "TelriVan.FiendGetConfigured";
    Harmony harmony;

    void Awake()
    {
        // Read before building Settings, but Settings is still built when disabled; only the early
        // return below prevents patching.
        bool enabled = Config.Bind("General", "Enabled", true, "Enable FiendGetConfigured. Restart the game after changing any setting. Install the same version and config on ALL players.").Value;
        var settings = new Settings
        {
            WalkSpeed = Float("Movement", "WalkSpeed", 3f, 0f, 100f, "Movement speed while roaming or walking."),
            StalkSpeed = Float("Movement", "StalkSpeed", 1f, 0f, 100f, "Movement speed in the Fiend's seeking/stalking mode."),
            ChaseSpeed = Float("Movement", "ChaseSpeed", 5.5f, 0f, 100f, "Movement speed during a normal chase."),
            RageSpeed = Float("Movement", "RageSpeed", 7f, 0f, 100f, "Movement speed during a rage chase."),
            Damage = Integer("Combat", "Damage", 25, 0, 1000, "Damage of a normal hit. The execution threshold is configured separately."),
            ExecutionHealthThreshold = Integer("Combat", "ExecutionHealthThreshold", 25, -1, 100, "Use the original lethal grab when the victim has at most this many HP BEFORE a hit. -1 disables the execution grab; normal damage can still kill."),
            AttackDistance = Float("Combat", "AttackDistance", 2f, 0.1f, 10f, "Maximum center-to-center contact attack distance in meters. The original contact collider is still required; increasing this does not enlarge it."),
            AttackCooldownSeconds = Float("Combat", "AttackCooldownSeconds", 2f, 0.1f, 60f, "Minimum seconds between accepted attacks. Also replaces the original normal-hit cooldown. An execution animation may take longer."),
            KnockbackForce = Float("Combat", "KnockbackForce", 15f, 0f, 100f, "Knockback of a normal hit. Does not change death-body effects."),
            RequireLineOfSight = Config.Bind("Perception", "RequireLineOfSight", true, "Require visibility when acquiring a player and before a contact attack. The Fiend searches the LAST seen position during target memory.").Value,
            DetectionRange = Float("Perception", "DetectionRange", 30f, 0.5f, 40f, "Maximum distance for acquiring a player in meters. The v81 base game's target selector has a 40-meter visibility limit."),
            FieldOfViewDegrees = Float("Perception", "FieldOfViewDegrees", 140f, 10f, 360f, "Full field of view used for player acquisition."),
            TargetMemorySeconds = Float("Perception", "TargetMemorySeconds", 8f, 0f, 120f, "How long to search the last seen position after losing visibility. 0 forgets immediately. Dead players and players leaving the valid area are forgotten."),
            TeleportEnabled = Config.Bind("Abilities", "TeleportEnabled", false, "Allow the original random player teleport ability.").Value,
            ApparatusRageEnabled = Config.Bind("Abilities", "ApparatusRageEnabled", false, "Allow rage when the apparatus is removed. Overrides the original Fiend setting while this addon is enabled.").Value,
            TemporaryRageEnabled = Config.Bind("Abilities", "TemporaryRageEnabled", false, "Allow temporary rage triggered through the original feared/seeking behavior. Flashlight fear/stun itself is preserved.").Value,
            BreakDoorsEnabled = Config.Bind("Abilities", "BreakDoorsEnabled", true, "Allow the original door-breaking ability. When false, closed doors can obstruct the Fiend.").Value,
            BreakerBoxDestructionEnabled = Config.Bind("Abilities", "BreakerBoxDestructionEnabled", true, "Allow targeting and destroying the breaker box.").Value,
            LateGameBoostEnabled = Config.Bind("LateGame", "Enabled", false, "Allow the original late-game speed AND random-ability frequency multiplier.").Value,
            LateGameStartHour = Integer("LateGame", "StartHour", 15, 0, 24, "Original TimeOfDay.hour value that activates the boost. This is the mod's original game-time field."),
            LateGameMultiplier = Integer("LateGame", "Multiplier", 2, 1, 5, "Multiplier applied to the configured movement speeds and original random-ability frequency while boosted.")
        };
        // Returning here leaves harmony null, so OnDestroy does nothing.
        if (!enabled) { Logger.LogInfo("FiendGetConfigured is disabled."); return; }
        harmony = new Harmony(Id);
        try
        {
            PluginInfo fiend;
            // Requires exactly 1.1.6, while the dependency attribute above only sets a minimum.
            if (!Bootstrap.Chainloader.PluginInfos.TryGetValue("com.TheFiend", out fiend) || fiend.Metadata.Version.ToString() != "1.1.6")
                throw new NotSupportedException("This release supports AuroraBytes-The_Fiend 1.1.6 exactly. No patches were applied.");
            // The provider and warning hook are set before Initialize and Install, so Runtime can
            // read settings and log as soon as the patches exist.
            Runtime.SettingsProvider = () => settings; Runtime.Warning = m => Logger.LogWarning(m);
            Runtime.Initialize(AccessTools.TypeByName("TheFiendAI")); Patches.Install(harmony, true);
            Logger.LogInfo("FiendGetConfigured " + VersionInfo.Version + " active for The Fiend 1.1.6: modern behavior, damage=" + settings.Damage + ", chase=" + settings.ChaseSpeed + ", sight=" + settings.RequireLineOfSight + ". Same config required on all players; restart to change settings.");
        }
        catch (Exception e) { harmony.UnpatchSelf(); Logger.LogError("FiendGetConfigured disabled because compatibility checks failed. The original Fiend remains active: " + e); }
    }

    float Float(string section,string key,float value,float min,float max,string description)
    {
        // AcceptableValueRange keeps the stored value within min and max, and the description gets
        // a restart note appended.
        float v = Config.Bind(section,key,value,new ConfigDescription(description + " Restart required.", new AcceptableValueRange<float>(min,max))).Value;
        // A NaN or infinite value falls back to the default, e.g. a config reading NaN for
        // ChaseSpeed yields 5.5.
        return (float.IsNaN(v) || float.IsInfinity(v)) ?value : v;
    }
    int Integer(string section,string key,int value,int min,int max,string description)
    { return Config.Bind(section,key,value,new ConfigDescription(description + " Restart required.", new AcceptableValueRange<int>(min,max))).Value; }

    void OnDestroy() { if(harmony!=null)harmony.UnpatchSelf(); }
}

/// <summary>Per-Fiend record of the last seen target and the next allowed attack time.</summary>
internal sealed class TrackingState
{
    internal Component LastTarget;
    internal Vector3 LastPosition;
    /// <summary>
    /// Negative infinity compares as earlier than any game time, so a fresh Fiend has no pending
    /// attack cooldown.
    /// </summary>
    internal float LastSeen, NextAttack = float.NegativeInfinity;
    internal bool UsingMemory;
}
}
