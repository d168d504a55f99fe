/*
 * Copies state from components on a source entity to their counterparts on its mirror clone. A
 * throwaway instance of each sync type lists the components of its type on both the source and the
 * clone. ItemMirrorExtension pairs those components by index, binds each pair with Setup on a
 * fresh instance and calls Sync every frame.
 */
using LabFusion;
using UnityEngine;

namespace BetterMirrors
{
    public interface IMirrorSyncable
    {
        void Sync();
        void Setup(Component source, Component target);
        Component[] GetComponentsInChildrenOfMyType(GameObject obj);
    }

    /// <summary>
    /// Any type used here needs a public parameterless constructor, since instances are made with
    /// Activator.CreateInstance.
    /// </summary>
    public class MirrorSyncable<T> : IMirrorSyncable where T : Component
    {
        public T Source;
        public T Target;

        public void Setup(Component source, Component target)
        {
            // The casts use as, so a component of another type leaves that side null.
            Source = source as T; Target = target as T;
        }

        public Component[] GetComponentsInChildrenOfMyType(GameObject obj) {
            // Inactive objects are included so the source and clone lists keep the same length and
            // order for pairing by index.
            return obj.GetComponentsInChildren<T>(true);
        }

        public virtual void Sync() { }
    }
}

namespace BetterMirrors.Syncing
{
    using Il2CppPuppetMasta;
    using Il2CppSLZ.Bonelab;
    using Il2CppSLZ.Marrow;
    using Il2CppSLZ.Marrow.Combat;
    using Il2CppSLZ.Marrow.Interaction;
    using Il2CppSLZ.Marrow.Utilities;
    using UnityEngine;

    internal class PowerLegsSync : MirrorSyncable<BehaviourPowerLegs>
    {
        public override void Sync()
        {
            // The clone's behaviour is turned off so that only the rotations copied below pose it;
            // hand refs are matched by index.
            Target.enabled = false;

            for (int i = 0; i < Target.handPoser.leftHandRefs.Count; i++)
            {
                var t = Target.handPoser.leftHandRefs[i];
                var s = Source.handPoser.leftHandRefs[i];

                t.localRotation = s.localRotation;
            }
            for (int i = 0; i < Target.handPoser.rightHandRefs.Count; i++)
            {
                var t = Target.handPoser.rightHandRefs[i];
                var s = Source.handPoser.rightHandRefs[i];

                t.localRotation = s.localRotation;
            }

            Target.ik.neck1.localRotation = Source.ik.neck1.localRotation;
            Target.ik.neck2.localRotation = Source.ik.neck2.localRotation;
        }
    }

    internal class LaserSync : MirrorSyncable<SLZ_LaserPointer>
    {
        public override void Sync()
        {
            // The clone's laser is shown only while the source's laser is active.
            Target.gameObject.SetActive(Source.gameObject.active);
        }
    }

    public class VisualDamageSync : MirrorSyncable<VisualDamageController>
    {
        public override void Sync()
        {
            // This compares references: impacts are copied and reapplied to every material only
            // when the source holds a different array.
            if (Target.impactManager.hitDataMatrixArray == Source.impactManager.hitDataMatrixArray)
                return;

            Target.impactManager.hitDataMatrixArray = Source.impactManager.hitDataMatrixArray;

            foreach (var renderer in Target.Renderers)
            {
                foreach (var material in renderer.materials)
                {
                    Target.impactManager.SetImpactsOnMaterial(material);
                }
            }
        }
    }

    public class GunSync : MirrorSyncable<Gun>
    {
        public override void Sync()
        {
        }
    }

    public class BlendShapeSync : MirrorSyncable<SkinnedMeshRenderer>
    {
        public override void Sync()
        {
            for (int i = 0; i < Target.sharedMesh.blendShapeCount; i++)
                Target.SetBlendShapeWeight(i, Source.GetBlendShapeWeight(i));
        }
    }
}
