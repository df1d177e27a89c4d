/*
 * Drives each job of the plug-in: every test writes config lines, loads the plug-in through
 * Hosted, and spawns a Fiend at Origin and players through Host. It then calls DoAIInterval, a
 * contact or an RPC method and checks targets, speeds, health or flags. Health tells which grab
 * ran: the Fiend's own grab takes 50, while the plug-in's default Damage of 25 leaves 75.
 * Harmony.HasAnyPatches(Plugin.Id) shows whether the plug-in's patches are installed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Game;
using HarmonyLib;
using Netcode;
using TheFiend;
using UnityEngine;
using Xunit;

namespace FiendGetConfigured.Tests
{
    /// <summary>Each job of the plug-in, run on the Fiend stand-in as the example runs it.</summary>
    public sealed class JobTests : Hosted
    {
        /// <summary>
        /// Fiends spawn here facing +z, so a player's z is its distance ahead and its x is the
        /// offset that decides the view cone.
        /// </summary>
        static readonly Vector3 Origin = new Vector3();

        /// <summary>
        /// Only 1.1.6 with Enabled true gives 75 health and patches; 1.1.7, no registered Fiend, or
        /// Enabled false each leave the Fiend's own 50-point grab and no patches.
        /// </summary>
        [Theory]
        [InlineData("1.1.6", true, "active for The Fiend 1.1.6", 75)]
        [InlineData("1.1.7", true, "disabled because compatibility checks failed", 50)]
        [InlineData(null, true, "disabled because compatibility checks failed", 50)]
        [InlineData("1.1.6", false, "FiendGetConfigured is disabled.", 50)]
        public void StartPatchesOnlyTheSupportedFiendWhenEnabled(string version, bool enabled, string logged, int health)
        {
            Load(version == null ? null : new BepInPlugin("com.TheFiend", "The Fiend", version), "[General]", "Enabled = " + enabled);
            Player player = Host.Player(new Vector3(0f, 0f, 1f));
            Touch(Host.Spawn(Origin), player);
            Assert.Contains(logged, Log.ToString());
            Assert.Equal(health, player.health);
            Assert.Equal(health == 75, Harmony.HasAnyPatches(Plugin.Id));
        }

        /// <summary>
        /// enableLegacy is set again before the interval and the contact; the Fiend's own code
        /// would then return at once, so the expected target and 75 health need the modern AI to
        /// run anyway.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ModernBehaviourDespiteTheLegacyConfig(bool abilities)
        {
            TheFiendAI.EnableLegacyBehaviourConfig = true;
            Load("[Abilities]", "ApparatusRageEnabled = " + abilities, "BreakerBoxDestructionEnabled = " + abilities);
            TheFiendAI fiend = Host.Spawn(Origin);
            Assert.False(fiend.enableLegacy);
            // With the legacy config on, the Fiend's Awake skips the breaker box, so the box is
            // expected only when BreakerBoxDestructionEnabled is true.
            Assert.Equal(abilities ? Round.BreakerBox : null, fiend.breakerBox);
            Assert.Equal(abilities, fiend.LungApparatusWillRage.Value);
            Player player = Host.Player(new Vector3(0f, 0f, 1.5f));
            fiend.enableLegacy = true;
            fiend.DoAIInterval();
            Assert.Same(player, fiend.targetPlayer);
            fiend.enableLegacy = true;
            Touch(fiend, player);
            Assert.Equal(75, player.health);
        }

        /// <summary>
        /// The 60 degrees are the whole cone: (5, 10) lies about 26.6 degrees off +z and is
        /// acquired, but (10, 10) at 45 degrees is not. Straight ahead at 35 is beyond the default
        /// reach. Being uncontrolled or inactive also excludes a player, though the Fiend's own
        /// check looks only at death.
        /// </summary>
        [Theory]
        [InlineData(5f, 10f, false, true, true, true)]
        [InlineData(0f, 35f, false, true, true, false)]
        [InlineData(10f, 10f, false, true, true, false)]
        [InlineData(5f, 10f, true, true, true, false)]
        [InlineData(5f, 10f, false, false, true, false)]
        [InlineData(5f, 10f, false, true, false, false)]
        public void AcquiresOnlyALiveControlledActivePlayerInRangeAndCone(float x, float z, bool dead, bool controlled, bool active, bool acquired)
        {
            Load("[Perception]", "FieldOfViewDegrees = 60");
            Player player = Host.Player(new Vector3(x, 0f, z));
            player.isPlayerDead = dead;
            player.isPlayerControlled = controlled;
            player.gameObject.activeInHierarchy = active;
            TheFiendAI fiend = Host.Spawn(Origin);
            fiend.DoAIInterval();
            Assert.Equal(acquired ? player : null, fiend.targetPlayer);
        }

        /// <summary>
        /// The first interval picks the player at 5, and the second player then comes 0.5 nearer.
        /// The Fiend's 1.5 buffer would keep the first (5 ≤ 4.5 + 1.5), which is expected only when
        /// line of sight is not required.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RequiringLineOfSightPassesNoBuffer(bool sight)
        {
            Load("[Perception]", "RequireLineOfSight = " + sight);
            Player first = Host.Player(new Vector3(0f, 0f, 5f)), second = Host.Player(new Vector3(0f, 0f, 6f));
            TheFiendAI fiend = Host.Spawn(Origin);
            fiend.DoAIInterval();
            second.transform.position = new Vector3(0f, 0f, 4.5f);
            fiend.DoAIInterval();
            Assert.Same(sight ? second : first, fiend.targetPlayer);
        }

        /// <summary>
        /// The player is seen at t = 0 at (1, 0, 8) and is behind the Fiend at t = 1. With 8
        /// seconds of memory and the player alive, it stays the target, is not looked at, and the
        /// Fiend heads to where it was seen. At t = 9.5, the 9.5 seconds since the sighting exceed
        /// 8.
        /// </summary>
        [Theory]
        [InlineData(8f, false, true)]
        [InlineData(8f, true, false)]
        [InlineData(0f, false, false)]
        public void KeepsALostTargetForTargetMemorySecondsHeadingToWhereItWasSeen(float memory, bool dies, bool kept)
        {
            Load("[Perception]", "TargetMemorySeconds = " + memory);
            Player player = Host.Player(new Vector3(1f, 0f, 8f));
            TheFiendAI fiend = Host.Spawn(Origin);
            fiend.DoAIInterval();
            Time.time = 1f;
            player.transform.position = new Vector3(0f, 0f, -6f);
            player.isPlayerDead = dies;
            fiend.DoAIInterval();
            Assert.Equal(kept ? player : null, fiend.targetPlayer);
            Assert.Null(fiend.TargetLook);
            if (kept) Assert.Equal(new Vector3(1f, 0f, 8f), fiend.agent.destination);
            Time.time = 9.5f;
            fiend.DoAIInterval();
            Assert.Null(fiend.targetPlayer);
        }

        /// <summary>
        /// The Fiend walks with no player, stalks one seen at 20, chases at 5 (under the Fiend's
        /// 10-unit switch), rages, then stands still during a grab. These speeds replace the
        /// Fiend's own 3, 1, 5.5, 7 and 0.
        /// </summary>
        [Fact]
        public void SetsTheConfiguredSpeedForEachMovement()
        {
            Load("[Movement]", "WalkSpeed = 2", "StalkSpeed = 4", "ChaseSpeed = 6", "RageSpeed = 8");
            TheFiendAI fiend = Host.Spawn(Origin);
            var speeds = new List<float>();
            void Interval() { fiend.DoAIInterval(); speeds.Add(fiend.agent.speed); }
            Interval();
            Player player = Host.Player(new Vector3(0f, 0f, 20f));
            Interval();
            player.transform.position = new Vector3(0f, 0f, 5f);
            Interval();
            fiend.RageMode.Value = true;
            Interval();
            fiend.inGrab = true;
            Interval();
            Assert.Equal(new[] { 2f, 4f, 6f, 8f, 0f }, speeds);
        }

        /// <summary>
        /// Hour 9 comes before StartHour 10, giving Funky 1 and a walk of 3. Hour 10 gives Funky 3
        /// and a walk of 3 × 3 = 9. When disabled, Funky stays 1 at hour 23, though the Fiend's own
        /// code sets 2 from hour 15.
        /// </summary>
        [Theory]
        [InlineData(true, 9, 1, 3f)]
        [InlineData(true, 10, 3, 9f)]
        [InlineData(false, 23, 1, 3f)]
        public void LateGameBoostsFromTheStartHourOnlyWhenEnabled(bool enabled, int hour, int funky, float speed)
        {
            Load("[LateGame]", "Enabled = " + enabled, "StartHour = 10", "Multiplier = 3");
            TimeOfDay.Instance.hour = hour;
            TheFiendAI fiend = Host.Spawn(Origin);
            fiend.DoAIInterval();
            Assert.Equal(funky, fiend.Funky.Value);
            Assert.Equal(speed, fiend.agent.speed);
        }

        /// <summary>
        /// The far player at 3 is within the Fiend's own 4-unit reach yet is expected untouched; a
        /// null collider must not throw; the near player at 1.5 loses 25.
        /// </summary>
        [Fact]
        public void ContactGrabsOnlyAPlayerWithinAttackDistance()
        {
            Load();
            TheFiendAI fiend = Host.Spawn(Origin);
            Player near = Host.Player(new Vector3(0f, 0f, 1.5f)), far = Host.Player(new Vector3(0f, 0f, 3f));
            Touch(fiend, far);
            fiend.SendMessage("OnTriggerStay", null);
            Touch(fiend, near);
            Assert.Equal(new[] { 75, 100 }, new[] { near.health, far.health });
        }

        /// <summary>
        /// Grabs refused for distance (z = 3) or off the server start no cooldown, so the next grab
        /// at t = 0 hits. A grab at t = 1.9 is refused and one at t = 2 lands, which makes the
        /// default cooldown 2 seconds rather than the Fiend's 1.
        /// </summary>
        [Fact]
        public void ServerGrabGateSpendsTheCooldownOnAcceptedGrabsOnly()
        {
            Load();
            TheFiendAI fiend = Host.Spawn(Origin);
            Player player = Host.Player(new Vector3(0f, 0f, 3f));
            var healths = new List<int>();
            void Grab(float time, bool server) { Time.time = time; fiend.IsServer = server; fiend.GrabServerRpc(new NetworkObjectReference(player.NetworkObject)); healths.Add(player.health); }
            Grab(0f, true);
            player.transform.position = new Vector3(0f, 0f, 1f);
            Grab(0f, false);
            Grab(0f, true);
            Grab(1.9f, true);
            Grab(2f, true);
            Assert.Equal(new[] { 100, 100, 75, 75, 50 }, healths);
        }

        /// <summary>
        /// The player starts with 10 health. A threshold of 10 executes it, since 10 ≤ 10.
        /// Thresholds 9 and −1 give a hit instead, leaving 10 − 5 = 5 health, a push of (0, 0, 1) ×
        /// 10 and a cooldown until 1 + 3 = 4.
        /// </summary>
        [Theory]
        [InlineData(10, 0)]
        [InlineData(9, 5)]
        [InlineData(-1, 5)]
        public void AHitDamagesAndKnocksBackOrExecutesAtTheThreshold(int threshold, int health)
        {
            Load("[Combat]", "Damage = 5", "KnockbackForce = 10", "ExecutionHealthThreshold = " + threshold, "AttackCooldownSeconds = 3");
            Player player = Host.Player(new Vector3(0f, 0f, 1f));
            player.health = 10;
            TheFiendAI fiend = Host.Spawn(Origin);
            Time.time = 1f;
            Touch(fiend, player);
            Assert.Equal(health, player.health);
            if (health > 0) Assert.Equal((new Vector3(0f, 0f, 10f), 4f), (player.externalForces, fiend.cooldownUntil));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AbilitiesRunOnlyWhenEnabled(bool enabled)
        {
            Load("[Abilities]", "TeleportEnabled = " + enabled, "ApparatusRageEnabled = " + enabled, "BreakDoorsEnabled = " + enabled, "BreakerBoxDestructionEnabled = " + enabled, "TemporaryRageEnabled = " + enabled);
            Player player = Host.Player(new Vector3(5f, 0f, 5f));
            TheFiendAI fiend = Host.Spawn(Origin);
            // Assigned by hand so that only the setting can keep the power on.
            fiend.breakerBox = Round.BreakerBox;
            fiend.TeleportServerRpc();
            fiend.BreakDoorServerRpc();
            fiend.BreakerBoxBreakServerRpc();
            Assert.Equal(enabled ? player.transform.position : Origin, fiend.transform.position);
            Assert.Equal((enabled ? 1 : 0, !enabled), (fiend.doorsBroken, Round.BreakerBox.isPowerOn));
            fiend.FearedServerRpc(true, 5f);
            Assert.Equal((5f, enabled), (fiend.fearedUntil, fiend.RageMode.Value));
            // RageMode is reset so that each check sees only the rage caused by that call.
            fiend.RageMode.Value = false;
            fiend.SetLungLightServerRpc();
            Assert.Equal(enabled, fiend.RageMode.Value);
            // In the AI, ApparatusRageEnabled stands for The Fiend's own WillRageAfterApparatusConfig.
            TheFiendAI.WillRageAfterApparatusConfig = !enabled;
            fiend.RageMode.Value = false;
            fiend.apparatusTaken = true;
            fiend.DoAIInterval();
            Assert.Equal(enabled, fiend.RageMode.Value);
        }

        [Fact]
        public void SettingsComeFromTheConfigFileAtEachStartClampedToRange()
        {
            Load();
            string[] written = File.ReadAllLines(ConfigPath);
            // Section headers and ## description lines fail this test, so the 22 counted lines are
            // the Key = Value defaults.
            Assert.Equal(22, written.Count(line => !line.StartsWith("#") && line.Contains(" = ")));
            Assert.Contains("Damage = 25", written);
            // Damage 40 leaves 60 health; −5 is clamped to 0 and leaves 100.
            foreach (int damage in new[] { 40, -5 })
            {
                Load(written.Select(line => line.StartsWith("Damage = ") ? "Damage = " + damage : line).ToArray());
                Player player = Host.Player(new Vector3(0f, 0f, 1f));
                Touch(Host.Spawn(Origin), player);
                Assert.Equal(100 - Math.Max(0, damage), player.health);
            }
        }

        [Fact]
        public void AFailedCheckLeavesTheOriginalFiendAndDestroyUnpatches()
        {
            Load();
            Assert.True(Harmony.HasAnyPatches(Plugin.Id));
            // Dispose sends OnDestroy, after which none of the plug-in's patches may remain.
            Dispose();
            Assert.False(Harmony.HasAnyPatches(Plugin.Id));
            // A prefix on Runtime.NeedMethod throws as if FearedServerRpc were absent; that load
            // must log the failure, install no patches and leave the 50-point grab.
            var faults = new Harmony("tests.faults");
            faults.Patch(AccessTools.Method(typeof(Runtime), "NeedMethod"), prefix: new HarmonyMethod(typeof(JobTests), nameof(MissingFear)));
            try { Load(); }
            finally { faults.UnpatchSelf(); }
            Assert.Contains("disabled because compatibility checks failed", Log.ToString());
            Assert.False(Harmony.HasAnyPatches(Plugin.Id));
            Player player = Host.Player(new Vector3(0f, 0f, 1f));
            Touch(Host.Spawn(Origin), player);
            Assert.Equal(50, player.health);
        }

        /// <summary>
        /// Harmony fills name from the patched method's argument of that name; only FearedServerRpc
        /// throws.
        /// </summary>
        static void MissingFear(string name) { if (name == "FearedServerRpc") throw new MissingMethodException("TheFiendAI", name); }
    }
}
