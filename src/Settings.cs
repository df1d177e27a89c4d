/*
 * Holds the tunable values read by Runtime and Policy; the default provider builds a new instance
 * on each read, so these defaults apply unless SettingsProvider is replaced.
 */
namespace FiendGetConfigured {
    internal sealed class Settings {
        internal bool TeleportEnabled;
        internal bool ApparatusRageEnabled;
        internal bool TemporaryRageEnabled;
        internal bool LateGameBoostEnabled;
        /// <summary>
        /// Policy.Speed picks walk, stalk, chase or rage speed from the enemy's state and the
        /// Seeking and RageMode flags.
        /// </summary>
        internal float WalkSpeed = 3f;
        internal float StalkSpeed = 1f;
        internal float ChaseSpeed = 5.5f;
        internal float RageSpeed = 7f;
        internal int Damage = 25;
        internal int ExecutionHealthThreshold = 25;
        /// <summary>
        /// Compared against squared distance, so 2 means within 2 units; it also sets the
        /// visibility range to 5.
        /// </summary>
        internal float AttackDistance = 2f;
        internal float AttackCooldownSeconds = 2f;
        internal float KnockbackForce = 15f;
        internal bool RequireLineOfSight = true;
        internal float DetectionRange = 30f;
        /// <summary>
        /// Halved before being passed to the original target chooser.
        /// </summary>
        internal float FieldOfViewDegrees = 140f;
        /// <summary>
        /// Used only while RequireLineOfSight is on.
        /// </summary>
        internal float TargetMemorySeconds = 8f;
        internal bool BreakDoorsEnabled = true;
        internal bool BreakerBoxDestructionEnabled = true;
        internal int LateGameStartHour = 15;
        internal int LateGameMultiplier = 2;
    }
}
