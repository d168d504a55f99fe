/*
 * Stand-in for the game's own types that the mod uses: the mirror and player rig, Marrow entities
 * and bodies, zones, visual damage, the laser pointer, the power legs and the avatar. Plain data
 * holders, except Zone and ZoneEvents, which deliver entity enters and exits as the game does.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppSLZ.Marrow.Interaction;
using UnityEngine;

namespace Il2CppSLZ.Marrow
{
    public class Mirror : MonoBehaviour
    {
        /// <summary>The mirror plane; its forward axis is the plane's normal.</summary>
        public Transform _reflectTran;
        public RigManager rigManager;
        public VRMK.Avatar Reflection;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnTriggerEnter(Collider other) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LateUpdate() { }
    }

    public class RigManager : MonoBehaviour { public ControllerRig controllerRig; }
    /// <summary>m_head is the player's real, tracked head.</summary>
    public class ControllerRig : MonoBehaviour { public Transform m_head; }
    public class Grip : MonoBehaviour { }
    public class Gun : MonoBehaviour { }
}

namespace Il2CppSLZ.Marrow.Pool
{
    public class Poolee : MonoBehaviour { }
}

namespace Il2CppSLZ.Marrow.Interaction
{
    public class MarrowEntity : MonoBehaviour
    {
        public List<MarrowBody> Bodies = new();
        public TagList Tags = new();
    }

    public class TagList { public List<BoneTagReference> Tags = new(); }
    public class BoneTagReference { public Barcode Barcode = new(); }
    public class Barcode { public string ID; }
    public class MarrowBody : MonoBehaviour { }
    public class MarrowJoint : MonoBehaviour { }
    public class Tracker : MonoBehaviour { }
    public class ForcePullGrip : MonoBehaviour { }
}

namespace Il2CppSLZ.Interaction
{
    public class InteractableIcon : MonoBehaviour { }
}

namespace Il2CppSLZ.Marrow.Utilities
{
    public class ComponentCache<T> { }
}

namespace Il2CppSLZ.Marrow.Zones
{
    /// <summary>
    /// A trigger volume: an entity whose collider enters or leaves it is reported to every
    /// ZoneEvents registered with it.
    /// </summary>
    public class Zone : MonoBehaviour
    {
        internal readonly List<ZoneEvents> events = new();

        public void OnTriggerEnter(Collider other) => Report(other, e => e.OnEnter);
        public void OnTriggerExit(Collider other) => Report(other, e => e.OnExit);

        void Report(Collider other, System.Func<ZoneEvents, System.Action<MarrowEntity>> handler)
        {
            var entity = other.GetComponentInParent<MarrowEntity>();
            if (entity == null)
                return;
            foreach (var e in events.ToArray())
                handler(e)(entity);
        }
    }

    public class ZoneEvents : MonoBehaviour
    {
        public Zone _zone;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnable()
        {
            if (_zone != null && !_zone.events.Contains(this))
                _zone.events.Add(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnter(MarrowEntity activatorEntity) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnExit(MarrowEntity activatorEntity) { }
    }
}

namespace Il2CppSLZ.Marrow.Combat
{
    public class VisualDamageController : MonoBehaviour
    {
        public List<Renderer> Renderers = new();
        public ImpactManager impactManager = new();
    }

    public class ImpactManager
    {
        public float[] hitDataMatrixArray;

        public void SetImpactsOnMaterial(Material material) => material.SetFloatArray("_HitData", hitDataMatrixArray);
    }
}

namespace Il2CppSLZ.Bonelab
{
    public class SLZ_LaserPointer : MonoBehaviour { }
}

namespace Il2CppPuppetMasta
{
    public class BehaviourPowerLegs : MonoBehaviour
    {
        public HandPoser handPoser = new();
        public NeckIK ik = new();
    }

    public class HandPoser
    {
        public List<Transform> leftHandRefs = new(), rightHandRefs = new();
    }

    public class NeckIK { public Transform neck1, neck2; }
}

namespace Il2CppSLZ.VRMK
{
    public class Avatar : MonoBehaviour { public Animator animator; }
}
