/*
 * Runs xUnit tests of the mirror mod against a host that stands in for the game. The static
 * constructor loads the mods once, and each test instance first clears the scene. Helpers raise
 * the level-loaded hook, fire zone trigger events and compare vectors within a tolerance. Tests
 * run one at a time because they share the scene, the loaded mod and the redirected Console.Error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BetterMirrors;
using BetterMirrors.Syncing;
using BoneLib;
using Il2CppPuppetMasta;
using Il2CppSLZ.Bonelab;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Combat;
using Il2CppSLZ.Marrow.Interaction;
using Il2CppSLZ.Marrow.Zones;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MirrorTests
{
    // The mod is loaded once per process, as the loader does.
    static MirrorTests() => Host.LoadMods(false);

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test.
    /// </summary>
    public MirrorTests()
    {
        // Destroys every root object so that mirrors and crates from earlier tests are not
        // extended or mirrored again.
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
            if (t.parent == null) UnityEngine.Object.Destroy(t.gameObject);
    }

    /// <summary>
    /// The level-loaded hook is what attaches extensions, so a mirror passed in gets them. Returns
    /// the first ItemMirrorExtension under the mirror, or null if none was added.
    /// </summary>
    static ItemMirrorExtension Extend(Mirror mirror)
    {
        Hooking.RaiseLevelLoaded(new LevelInfo());
        return mirror.GetComponentInChildren<ItemMirrorExtension>();
    }

    /// <summary>
    /// Sends the entity's first collider to the extension's zone as an enter or exit event. Returns
    /// the clone recorded for the entity, or null when no pair exists.
    /// </summary>
    static GameObject Enter(ItemMirrorExtension extension, MarrowEntity entity, bool leave = false)
    {
        var zone = extension.GetComponent<Zone>();
        if (leave) zone.OnTriggerExit(entity.GetComponentInChildren<Collider>());
        else zone.OnTriggerEnter(entity.GetComponentInChildren<Collider>());
        return extension.EntityMirroredPairs.GetValueOrDefault(entity);
    }

    /// <summary>
    /// Each component is compared to three decimal places to absorb rounding in the reflection
    /// math, so 0.99996 matches 1.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
        Assert.Equal(expected.z, actual.z, 3);
    }

    /// <summary>
    /// The finally block puts the real error stream back even if the action throws, so later tests
    /// still log normally.
    /// </summary>
    static string Errors(Action action)
    {
        var errors = new StringWriter();
        var console = Console.Error;
        Console.SetError(errors);
        try { action(); } finally { Console.SetError(console); }
        return errors.ToString();
    }

    [Fact]
    public void InitRegistersSyncersInOrderWithoutFusion()
    {
        // The order of the syncer types is part of what is checked, not only which types are
        // present.
        Assert.Equal(new[] { typeof(BlendShapeSync), typeof(GunSync), typeof(LaserSync), typeof(PowerLegsSync), typeof(VisualDamageSync) }, BetterMirrors.BetterMirrors.SyncTypes);
        // This process never loads Fusion; the Fusion case runs in a child process further down.
        Assert.False(BetterMirrors.BetterMirrors.FusionLoaded);
    }

    [Fact]
    public void LevelLoadExtendsEveryMirrorOnce()
    {
        var mirrors = new[] { Host.BuildMirror(), Host.BuildMirror() };
        // The hook fires here and again inside Extend, so the single-extension checks below show
        // that a second level load adds nothing.
        Hooking.RaiseLevelLoaded(new LevelInfo());
        foreach (var mirror in mirrors)
        {
            var extension = Extend(mirror);
            Assert.Single(mirror.GetComponentsInChildren<ItemMirrorExtension>());
            Assert.Single(mirror.GetComponentsInChildren<PlayerMirrorExtension>());
            // Both the child object's name and its layer, 29, are checked.
            Assert.Equal(("Mirror Extension", 29), (extension.gameObject.name, extension.gameObject.layer));
            Assert.Same(mirror.transform, extension.transform.parent);
            var trigger = extension.GetComponent<BoxCollider>();
            Assert.True(trigger.isTrigger);
            // The trigger copies the mirror's own box, so both cover the same volume.
            Assert.Equal(mirror.GetComponent<BoxCollider>().center, trigger.center);
            Assert.Equal(mirror.GetComponent<BoxCollider>().extents, trigger.extents);
            Assert.Same(extension.GetComponent<Zone>(), extension.GetComponent<ZoneEvents>()._zone);
            Assert.Same(mirror, extension.mirror);
            Assert.Same(mirror, mirror.GetComponent<PlayerMirrorExtension>().mirror);
        }
    }

    [Fact]
    public void MirrorMadeAfterLevelLoadIsExtendedOnTriggerEnter()
    {
        Hooking.RaiseLevelLoaded(new LevelInfo());
        var mirror = Host.BuildMirror();
        // A mirror built after the level load gets no extensions until its trigger fires; a null
        // collider is enough.
        mirror.OnTriggerEnter(null);
        Assert.NotNull(mirror.GetComponentInChildren<ItemMirrorExtension>());
        Assert.NotNull(mirror.GetComponent<PlayerMirrorExtension>());
    }

    [Fact]
    public void EnteringEntityGetsOneCleanClone()
    {
        var extension = Extend(Host.BuildMirror());
        var crate = Host.BuildCrate();
        var clone = Enter(extension, crate);
        // Entering again returns the recorded clone instead of making a second one.
        Assert.Same(clone, Enter(extension, crate));
        // Passing true includes inactive children, so no collider, rigidbody or MarrowBody remains
        // anywhere in the clone.
        Assert.Empty(clone.GetComponentsInChildren<Collider>(true));
        Assert.Empty(clone.GetComponentsInChildren<Rigidbody>(true));
        Assert.Empty(clone.GetComponentsInChildren<MarrowBody>(true));
        Assert.Null(clone.GetComponent<MarrowEntity>());
        Assert.Same(clone, extension.BodyMirroredPairs[crate.gameObject]);
        // A non-root body maps to a copy parented directly under the clone's root.
        Assert.Same(clone.transform, extension.BodyMirroredPairs[crate.Bodies[1].gameObject].transform.parent);
        Assert.Equal(4, extension.EntityMirrorSyncs[crate].Count);
    }

    [Fact]
    public void OnlyUntaggedOrBeingEntitiesWithoutMirrorsAreCloned()
    {
        var extension = Extend(Host.BuildMirror());
        Assert.True(extension.ShouldInstantiate(Host.BuildTagged("Untagged")));
        Assert.True(extension.ShouldInstantiate(Host.BuildTagged("Being", "SLZ.Marrow.BoneTag.Being")));
        Assert.False(extension.ShouldInstantiate(Host.BuildTagged("Other", "SLZ.Marrow.BoneTag.Other")));
        // Carrying Being does not help once another tag is also present, so nothing is recorded
        // and Enter returns null.
        Assert.Null(Enter(extension, Host.BuildTagged("Two", "SLZ.Marrow.BoneTag.Being", "SLZ.Marrow.BoneTag.Other")));
        var holder = Host.BuildTagged("Holder");
        Host.BuildMirror().transform.parent = holder.transform;
        // An entity that contains a mirror in its hierarchy is rejected even though it is
        // untagged.
        Assert.False(extension.ShouldInstantiate(holder));
    }

    [Fact]
    public void LeavingHidesTheCloneAndEnteringShowsItAgain()
    {
        var extension = Extend(Host.BuildMirror());
        var crate = Host.BuildCrate();
        var clone = Enter(extension, crate);
        // After the exit event the clone is still recorded but inactive.
        Assert.False(Enter(extension, crate, leave: true).active);
        Assert.Same(clone, Enter(extension, crate));
        Assert.True(clone.active);
    }

    [Fact]
    public void FrameReflectsBodiesAndSyncsState()
    {
        var extension = Extend(Host.BuildMirror());
        var crate = Host.BuildCrate();
        var clone = Enter(extension, crate);
        crate.transform.position = new Vector3(1, 2, 3);
        crate.Bodies[1].transform.localRotation = Quaternion.AngleAxis(30, Vector3.up);
        var skin = crate.GetComponent<SkinnedMeshRenderer>();
        skin.SetBlendShapeWeight(1, 40);
        crate.GetComponentInChildren<SLZ_LaserPointer>().gameObject.SetActive(false);
        var damage = crate.GetComponent<VisualDamageController>();
        damage.impactManager.hitDataMatrixArray = new[] { 1f, 2f };
        var legs = crate.GetComponent<BehaviourPowerLegs>();
        legs.handPoser.leftHandRefs[0].localRotation = legs.ik.neck2.localRotation = Quaternion.AngleAxis(20, Vector3.forward);
        // The state changed above reaches the clone only after a frame runs the update loop.
        PlayerLoop.RunFrame();

        foreach (var body in crate.Bodies)
        {
            var p = body.transform.position;
            // Here the mirror reflects across z, so a body at (1, 2, 3) is expected at (1, 2, -3).
            Near(new Vector3(p.x, p.y, -p.z), extension.BodyMirroredPairs[body.gameObject].transform.position);
        }
        // A negative x scale flips the clone's handedness to match the reflected positions.
        Assert.Equal(new Vector3(-1, 1, 1), clone.transform.localScale);
        Assert.Equal(40, clone.GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(1));
        Assert.False(clone.GetComponentsInChildren<SLZ_LaserPointer>(true)[0].gameObject.active);
        Assert.Equal(damage.impactManager.hitDataMatrixArray, clone.GetComponent<VisualDamageController>().impactManager.hitDataMatrixArray);
        // The hit data is also written into the original skin's first material under "_HitData".
        Assert.Equal(damage.impactManager.hitDataMatrixArray, skin.materials[0].GetFloatArray("_HitData"));
        var cloneLegs = clone.GetComponent<BehaviourPowerLegs>();
        // The clone's legs behaviour stays disabled, and its pose comes only from the copied
        // rotations.
        Assert.False(cloneLegs.enabled);
        Assert.Equal(legs.handPoser.leftHandRefs[0].localRotation, cloneLegs.handPoser.leftHandRefs[0].localRotation);
        Assert.Equal(legs.ik.neck2.localRotation, cloneLegs.ik.neck2.localRotation);
    }

    [Fact]
    public void ReflectedEyesLookAlongTheLineFromTheRealHead()
    {
        var mirror = Host.BuildMirror();
        Extend(mirror);
        PlayerLoop.RunFrame();
        var head = mirror.rigManager.controllerRig.m_head.position;
        foreach (var bone in new[] { HumanBodyBones.LeftEye, HumanBodyBones.RightEye })
        {
            var eye = mirror.Reflection.animator.GetBoneTransform(bone);
            var direction = eye.position - head;
            // The direction is normalised with a square root of its dot product, and each eye's
            // right axis must point along it.
            Near(direction / MathF.Sqrt(Vector3.Dot(direction, direction)), eye.right);
        }
    }

    [Fact]
    public void PlayerExtensionLogsAndRecoversFromErrors()
    {
        var mirror = Host.BuildMirror();
        Extend(mirror);
        var extension = mirror.GetComponent<PlayerMirrorExtension>();
        // Clearing the reference is logged as "Mirror is NULL", and the extension then finds its
        // mirror again.
        extension.mirror = null;
        Assert.Contains("Mirror is NULL", Errors(extension.AfterFixedUpdate));
        Assert.Same(mirror, extension.mirror);
        // Without the head bone the update fails. The error is logged instead of thrown, since
        // Errors has no catch and a thrown exception would fail the test.
        mirror.Reflection.animator.bones.Remove(HumanBodyBones.Head);
        Assert.Contains("ERROR in PlayerMirrorExtension.AfterFixedUpdate", Errors(mirror.LateUpdate));
    }

    [Fact]
    public void UnderFusionNetworkedMirrorsGetNoItemExtension()
    {
        // FusionLoaded is fixed once the mods load in a process, so this case runs example.dll
        // with a "fusion" argument in a separate dotnet process.
        var run = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "example.dll")}\" fusion") { RedirectStandardOutput = true });
        // Standard output is read to the end before waiting, so a full pipe cannot stall the child
        // process.
        var output = run.StandardOutput.ReadToEnd();
        run.WaitForExit();
        Assert.Contains("LabFusion loaded: True", output);
        // The trailing newline makes sure nothing follows PlayerMirrorExtension in the list, so no
        // item extension was added.
        Assert.Contains("Mirror behaviours: Mirror, PlayerMirrorExtension" + Environment.NewLine, output);
        Assert.Contains("Extension added under DestroyOnDisconnect destroyed its object: True", output);
    }

    [Fact]
    public void ReflectionAcrossARotatedPlane()
    {
        var plane = new GameObject("Plane").transform;
        plane.position = new Vector3(1, 0, 0);
        // Turning the plane 90° about y points its forward axis along +x, so its local XY plane is
        // x = 1. The point (3, 2, 1) therefore reflects to (-1, 2, 1).
        plane.rotation = Quaternion.AngleAxis(90, Vector3.up);
        var original = new GameObject("Original").transform;
        original.position = new Vector3(3, 2, 1);
        original.rotation = Quaternion.AngleAxis(90, Vector3.up);
        original.localScale = new Vector3(2, 2, 2);
        var target = new GameObject("Target").transform;
        MirrorMath.ReflectOverTransformXYPlane(original, target, plane);
        Near(new Vector3(-1, 2, 1), target.position);
        Near(new Vector3(-1, 0, 0), target.forward);
        Near(Vector3.up, target.up);
        // Only the x scale is negated: (2, 2, 2) becomes (-2, 2, 2).
        Assert.Equal(new Vector3(-2, 2, 2), target.localScale);
    }

    class Counts : Dictionary<int, int> { }

    [Fact]
    public void InheritsFromGenericTypeMatchesInterfacesAndBaseClasses()
    {
        Assert.True(typeof(List<int>).InheritsFromGenericType(typeof(IEnumerable<>)));
        Assert.True(typeof(Counts).InheritsFromGenericType(typeof(Dictionary<,>)));
        Assert.False(typeof(string).InheritsFromGenericType(typeof(List<>)));
        Assert.False(((Type)null).InheritsFromGenericType(typeof(List<>)));
        // A closed generic argument such as List<int> is rejected with an ArgumentException.
        Assert.Throws<ArgumentException>(() => typeof(Counts).InheritsFromGenericType(typeof(List<int>)));
    }

    [Fact]
    public void DisablingTheExtensionDestroysItsClones()
    {
        var extension = Extend(Host.BuildMirror());
        var crate = Host.BuildCrate();
        var clone = Enter(extension, crate);
        // Disabling the extension destroys its clones and empties all three maps.
        extension.enabled = false;
        // Unity's overloaded == treats a destroyed object as null, which Assert.Null would not
        // use.
        Assert.True(clone == null);
        Assert.Empty(extension.EntityMirroredPairs);
        Assert.Empty(extension.BodyMirroredPairs);
        Assert.Empty(extension.EntityMirrorSyncs);
    }
}
