// GENERAL BUILD INFORMATION
[assembly: MelonLoader.MelonInfo(typeof(QUATATIX.Thrusters.Main), QUATATIX.Thrusters.BuildInfo.Name, QUATATIX.Thrusters.BuildInfo.Version, QUATATIX.Thrusters.BuildInfo.Author, QUATATIX.Thrusters.BuildInfo.DownloadLink)]

namespace QUATATIX.Thrusters
{
    public static class BuildInfo
    {
        public const string Name = "Thrusters";
        public const string Author = "Sample Mod Works";
        public const string Company = "Sample Mod Works";
        public const string Version = "1.0.0";
        /// <summary>
        /// Passed to MelonInfo as the download link; no link is given.
        /// </summary>
        public const string DownloadLink = null;
    }

    /// <summary>
    /// Member order sets the mode cycle of ThrusterSpawner, which casts a running index to this
    /// enum.
    /// </summary>
    public enum SpawnerMode
    {
        Spawner,
        Selector,
        Remover,
    }
}
