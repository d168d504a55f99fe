/*
 * Places a target as the mirror image of a source across the plane through planeTransform's
 * position, using its forward axis as the normal. Position, forward and up are each reflected, and
 * the handedness flip goes into the scale.
 */
using UnityEngine;

namespace BetterMirrors
{
    public static class MirrorMath
    {
        public static void ReflectOverTransformXYPlane(Transform original, Transform target, Transform planeTransform)
        {
            Vector3 originalPosition = original.position;
            Quaternion originalRotation = original.rotation;

            // Get the normal of the plane and the point where the transform lies.
            Vector3 planeNormal = planeTransform.forward;
            Vector3 planePoint = planeTransform.position;

            // Calculate the reflected position
            Vector3 pointToPlane = originalPosition - planePoint;
            float distanceToPlane = Vector3.Dot(pointToPlane, planeNormal);
            // Example: with the plane at the origin, normal (0,0,1) and point (1,2,3), the
            // distance is 3 and the result is (1,2,-3).
            Vector3 reflectedPosition = originalPosition - 2 * distanceToPlane * planeNormal;

            // Calculate the reflected rotation
            Vector3 originalForward = originalRotation * Vector3.forward;
            Vector3 originalUp = originalRotation * Vector3.up;

            // Reflect the forward and up directions
            Vector3 reflectedForward = originalForward - 2 * Vector3.Dot(originalForward, planeNormal) * planeNormal;
            Vector3 reflectedUp = originalUp - 2 * Vector3.Dot(originalUp, planeNormal) * planeNormal;

            // Construct the reflected rotation
            Quaternion reflectedRotation = Quaternion.LookRotation(reflectedForward, reflectedUp);

            // Set the reflected transform
            target.position = reflectedPosition;
            target.rotation = reflectedRotation;

            // A reflection flips handedness, which a rotation cannot hold, so the x scale is
            // negated; a lossyScale of (2,2,2) gives (-2,2,2).
            target.localScale = Vector3.Scale(original.lossyScale, new Vector3(-1, 1, 1));
        }
    }
}
