/*
 * Holds the version string as a compile-time constant.
 */
namespace FiendGetConfigured {
    internal static class VersionInfo { internal const string Version = "1.0.0"; }
}
