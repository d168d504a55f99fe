/*
 * Stand-in for the mod loader's API: the mod base class, the assembly the loader hands the mod,
 * the mod's info attribute, type registration and the console logger.
 */
using System;
using System.Reflection;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        /// <summary>Set by whatever loads the mod, before OnInitializeMelon.</summary>
        public MelonAssembly MelonAssembly { get; set; }

        public virtual void OnInitializeMelon() { }
    }

    public class MelonAssembly
    {
        public Assembly Assembly { get; set; }
    }

    /// <summary>Names the mod type of an assembly, which is how the loader finds it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type; Name = name; Version = version;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterTypeInIl2Cpp : Attribute { }

    public static class MelonLogger
    {
        public static void Msg(string message) => Console.WriteLine(message);
        public static void Error(string message) => Console.Error.WriteLine(message);
    }
}
