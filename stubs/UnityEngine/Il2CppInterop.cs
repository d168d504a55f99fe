/*
 * Stand-in for the IL2CPP interop layer: Il2CppType.From wraps a managed type as the runtime's
 * Il2CppSystem.Type, which the engine stand-in's type-based lookups take.
 */
namespace Il2CppSystem
{
    public class Type
    {
        public Type(System.Type type) { SystemType = type; }
        public System.Type SystemType { get; }
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type From(System.Type type) => new(type);
    }
}
