/*
 * Checks the memory, range, cooldown and speed rules in Policy, and the instruction-count checks
 * of the Patches transpilers in their loose and strict modes. The transpiler test calls
 * Runtime.Initialize before running any transpiler, then switches Patches.Validate between modes.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Game;
using HarmonyLib;
using TheFiend;
using UnityEngine;
using Xunit;

namespace FiendGetConfigured.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public sealed class RuleTests
    {
        [Fact]
        public void MemoryRangeAndCooldownRules()
        {
            // A distance equal to the limit is remembered; a nonzero second argument or a zero
            // limit refuses.
            Assert.True(Policy.CanRemember(5f, 0f, 5f));
            Assert.False(Policy.CanRemember(5.1f, 0f, 5f));
            Assert.False(Policy.CanRemember(0f, 1f, 5f));
            Assert.False(Policy.CanRemember(0f, 0f, 0f));
            Assert.True(Policy.IsInRange(4f, 2f));
            Assert.False(Policy.IsInRange(4.1f, 2f));
            // The bound is inclusive, and NaN must fail rather than slip through a comparison.
            Assert.False(Policy.IsInRange(float.NaN, 2f));
            float next = 12f;
            // Before the stored time, the attack is refused and the stored time is left alone; at
            // 12 it starts and moves forward by the cooldown, giving 14.
            Assert.False(Policy.CanStartAttack(11f, ref next, 2f));
            Assert.Equal(12f, next);
            Assert.True(Policy.CanStartAttack(12f, ref next, 2f));
            Assert.Equal(14f, next);
        }

        [Fact]
        public void SpeedBranches()
        {
            var settings = new Settings { LateGameBoostEnabled = true };
            // The asserted results: zero base gives 0, the true flag gives 3, the plain case gives
            // 21, and a zero count gives 3.
            Assert.Equal(0f, Policy.Speed(settings, 0f, 2, false, true, 3));
            Assert.Equal(3f, Policy.Speed(settings, 5f, 2, true, true, 3));
            Assert.Equal(21f, Policy.Speed(settings, 5f, 2, false, true, 3));
            Assert.Equal(3f, Policy.Speed(settings, 5f, 0, false, true, 0));
        }

        [Fact]
        public void StrictCountsRefuseWhatLooseCountsAccept()
        {
            Runtime.Initialize(typeof(TheFiendAI));
            MethodInfo distance = typeof(Vector3).GetMethod("Distance");
            var twice = new List<CodeInstruction> { new CodeInstruction(OpCodes.Call, distance), new CodeInstruction(OpCodes.Ldc_R4, 4f), new CodeInstruction(OpCodes.Call, distance), new CodeInstruction(OpCodes.Ldc_R4, 4f) };
            var cooldownWithoutLiteral = new List<CodeInstruction> { new CodeInstruction(OpCodes.Nop), new CodeInstruction(OpCodes.Call, typeof(EnemyAI).GetMethod("StartCooldown")) };
            // In loose mode a duplicated match passes, but no match or a cooldown call without its
            // literal throws; strict mode also refuses the duplicate.
            Patches.Validate(false);
            Transpile("ContactInstructions", twice);
            Assert.Throws<TargetInvocationException>(() => Transpile("ContactInstructions", new List<CodeInstruction>()));
            Assert.Throws<TargetInvocationException>(() => Transpile("GrabInstructions", cooldownWithoutLiteral));
            Patches.Validate(true);
            Assert.Throws<TargetInvocationException>(() => Transpile("ContactInstructions", twice));
        }

        static void Transpile(string transpiler, List<CodeInstruction> instructions)
        {
            // Invoke wraps anything the transpiler throws in TargetInvocationException, which is
            // why the asserts expect that type.
            typeof(Patches).GetMethod(transpiler, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { instructions });
        }
    }
}
