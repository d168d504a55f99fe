/*
 * Stand-in for the Unity engine's physics, camera, rendering and animation components: plain data
 * holders, with no physics, rendering or animation of their own.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component { public bool isTrigger; }
    public class BoxCollider : Collider { public Vector3 center, extents; }
    public class Rigidbody : Component { }
    public class ConfigurableJoint : Component { }
    public class Camera : Behaviour { }

    public class Material : Object
    {
        readonly Dictionary<string, float[]> floatArrays = new();

        public void SetFloatArray(string name, float[] values) => floatArrays[name] = values;
        public float[] GetFloatArray(string name) => floatArrays.GetValueOrDefault(name);
    }

    public class Renderer : Component { public Material[] materials = new Material[0]; }

    public class Mesh : Object { public int blendShapeCount; }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        List<float> weights = new();

        public float GetBlendShapeWeight(int index) => index < weights.Count ? weights[index] : 0;

        public void SetBlendShapeWeight(int index, float value)
        {
            while (weights.Count <= index) weights.Add(0);
            weights[index] = value;
        }
    }

    public enum HumanBodyBones { Head, LeftEye, RightEye }

    public class Animator : Behaviour
    {
        /// <summary>
        /// The humanoid bone map the engine builds from the avatar; set directly here.
        /// </summary>
        public Dictionary<HumanBodyBones, Transform> bones = new();

        public Transform GetBoneTransform(HumanBodyBones bone) => bones.GetValueOrDefault(bone);
    }
}
