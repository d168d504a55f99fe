/*
 * Constants giving the mod's name, author, company, version and download link, with the company
 * and link left null.
 */
namespace BetterMirrors
{
    /// <summary>
    /// Just some things that describe your mod!
    /// </summary>
    public static class BuildInfo
    {
        public const string Name = "BetterMirrors"; // Name of the Mod.  (MUST BE SET)
        public const string Author = "SolvatorDev"; // Author of the Mod.  (Set as null if none)
        public const string Company = null; // Company that made the Mod.  (Set as null if none)
        public const string Version = "1.0.4"; // Version of the Mod.  (MUST BE SET)
        public const string DownloadLink = null; // Download Link for the Mod.  (Set as null if none)
    }
}
