/*
 * Stand-in for the helper library's level-load hook and assembly check.
 */
using System;
using System.Linq;

namespace BoneLib
{
    public class LevelInfo { }

    public static class Hooking
    {
        public static event Action<LevelInfo> OnLevelLoaded;

        /// <summary>Called by the game side once a level has loaded.</summary>
        public static void RaiseLevelLoaded(LevelInfo level) => OnLevelLoaded?.Invoke(level);
    }

    public static class HelperMethods
    {
        public static bool CheckIfAssemblyLoaded(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name);
    }
}
