/*
 * Turns the eyes of the mirror's reflected player avatar every frame. The component lives on the
 * mirror's own object and reads the rig, avatar and bones through the mirror on each access. The
 * Harmony postfix on Mirror.LateUpdate calls AfterFixedUpdate, so these rotations are written
 * after the mirror's own LateUpdate has run.
 */
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Interaction;
using Il2CppSLZ.VRMK;
using MelonLoader;
using System;
using UnityEngine;

namespace BetterMirrors
{
    [RegisterTypeInIl2Cpp]
    internal class PlayerMirrorExtension : MonoBehaviour
    {
        public Mirror mirror;
        public RigManager rig
        {
            get => mirror.rigManager;
        }
        public Il2CppSLZ.VRMK.Avatar reflection
        {
            get => mirror.Reflection;
        }
        /// <summary>
        /// These are humanoid bone lookups that return null when the avatar's rig has no such bone.
        /// </summary>
        public Transform leftEye
        {
            get => reflection.animator.GetBoneTransform(HumanBodyBones.LeftEye);
        }
        public Transform rightEye
        {
            get => reflection.animator.GetBoneTransform(HumanBodyBones.RightEye);
        }
        public Transform head
        {
            get => reflection.animator.GetBoneTransform(HumanBodyBones.Head);
        }

        private Transform _leftEye;
        private Transform _rightEye;
        private Transform _head;
        public GameObject clonedPouch;
        public PlayerMirrorExtension(IntPtr ptr) : base(ptr) { }

        public static void ExtendMirror(Mirror m)
        {
            if (m.GetComponentInChildren<PlayerMirrorExtension>() != null)
                return;

            MelonLogger.Msg("Extending Mirror: " + m.gameObject.name);

            var extension = m.gameObject.AddComponent<PlayerMirrorExtension>();
            extension.mirror = m;
        }
        
        public void AfterFixedUpdate() {
            try
            {
                if (mirror == null)
                {
                    MelonLogger.Error("Mirror is NULL!!! This is Big Bad News. Contact Solvator Dev, also known as Solvator Developer :warning:");
                    // The reference is recovered from the same object, and this frame is skipped.
                    TryGetComponent<Mirror>(out this.mirror);
                    return;
                }
            }
            catch
            {
                MelonLogger.Error("Yo Ass fumbled on the STUPID. Why is this happening");
                return;
            }
            // If no avatar is shown, or it is hidden, there are no eyes to turn.
            if (reflection == null)
                return;
            if (!reflection.gameObject.active)
                return;
            // This is the player's real tracked head, not the reflected one.
            var headPosition = rig.controllerRig.m_head.position;
            var leftEye = this.leftEye; var rightEye = this.rightEye;
            var headUp = head.up;

            if (leftEye != null)
            {
                // The direction runs from the real head through the reflected eye. The up vector
                // is the reflected head's negated right axis, and the -90° turn about the eye's
                // own Y axis gives the final pose. Each eye is handled on its own, so a missing
                // one does not stop the other.
                Vector3 directionFromHead = leftEye.position - headPosition;

                Quaternion targetRotation = Quaternion.LookRotation(directionFromHead, -head.right); // Use the head's negated right as up
                leftEye.rotation = targetRotation;

                // Apply an additional 90-degree rotation around the local Y-axis
                leftEye.Rotate(Vector3.up, -90, Space.Self);
            }

            if (rightEye != null)
            {
                Vector3 directionFromHead = rightEye.position - headPosition;

                Quaternion targetRotation = Quaternion.LookRotation(directionFromHead, -head.right); // Use the head's negated right as up
                rightEye.rotation = targetRotation;

                // Apply an additional 90-degree rotation around the local Y-axis
                rightEye.Rotate(Vector3.up, -90, Space.Self);
            }
        }
    }
}
