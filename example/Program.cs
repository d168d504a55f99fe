/*
 * The start: loads the mod as the loader does (with `fusion`, the multiplayer mod first), builds a
 * level, raises the game's events and runs frames, then prints what the mod did to the objects.
 */
using System;
using System.Linq;
using BetterMirrors;
using BoneLib;
using Il2CppPuppetMasta;
using Il2CppSLZ.Bonelab;
using Il2CppSLZ.Marrow.Combat;
using Il2CppSLZ.Marrow.Zones;
using UnityEngine;

// With fusion, Host.LoadMods first loads LabFusion.dll from the Mods folder beside the executable
// and returns that assembly; otherwise it returns null.
bool fusion = args.Contains("fusion");
var fusionAssembly = Host.LoadMods(fusion);
Console.WriteLine($"LabFusion loaded: {BetterMirrors.BetterMirrors.FusionLoaded}");

// Without fusion, null is passed and the mirror has no parent; with fusion, the mirror sits under
// an object carrying DestroyOnDisconnect.
var mirror = Host.BuildMirror(fusionAssembly?.GetType("LabFusion.MonoBehaviours.DestroyOnDisconnect"));
var crate = Host.BuildCrate();
var tagged = Host.BuildTagged("Tagged", "SLZ.Marrow.BoneTag.Being", "SLZ.Marrow.BoneTag.Other");
// Mirror.OnTriggerEnter has an empty body, so any effect of these two calls comes from
// OnLevelLoaded subscribers and the Harmony patches LoadMods applied.
Hooking.RaiseLevelLoaded(new LevelInfo());
mirror.OnTriggerEnter(null);
var extension = mirror.GetComponentInChildren<ItemMirrorExtension>();
Console.WriteLine("Mirror behaviours: " + string.Join(", ", mirror.GetComponentsInChildren<MonoBehaviour>().Select(b => b.GetType().Name)));

if (extension != null)
{
    var zone = extension.GetComponent<Zone>();
    // Zone reports the MarrowEntity above the collider. The crate root has no collider, so the
    // lid's collider is found and the crate is reported.
    zone.OnTriggerEnter(crate.GetComponentInChildren<Collider>());
    zone.OnTriggerEnter(tagged.GetComponent<Collider>());
    Console.WriteLine("Cloned: " + string.Join(", ", extension.EntityMirroredPairs.Keys.Select(e => e.name)));
}
else
{
    // An extension enabled under the multiplayer mod's networked objects removes its own object.
    var probe = new GameObject("Probe");
    probe.transform.parent = mirror.transform;
    probe.AddComponent<ItemMirrorExtension>();
    // Object's == treats a destroyed object as null, so this is true once Destroy has run on the
    // probe.
    Console.WriteLine($"Extension added under DestroyOnDisconnect destroyed its object: {probe == null}");
}

var skin = crate.GetComponent<SkinnedMeshRenderer>();
var damage = crate.GetComponent<VisualDamageController>();
var laser = crate.GetComponentInChildren<SLZ_LaserPointer>().gameObject;
// Each frame changes the source before Update and LateUpdate run. After frame 3 the crate has
// moved (0.3, 0, 0.6) and the lid has turned 45 degrees. The weights are then 75 and 25, the hit
// data is {3, 1.5} and the laser is off.
for (int frame = 1; frame <= 3; frame++)
{
    crate.transform.position = crate.transform.position + new Vector3(0.1f, 0, 0.2f);
    crate.Bodies[1].transform.localRotation = Quaternion.AngleAxis(15 * frame, Vector3.up);
    crate.GetComponent<BehaviourPowerLegs>().ik.neck1.localRotation = Quaternion.AngleAxis(10 * frame, Vector3.forward);
    skin.SetBlendShapeWeight(0, 25 * frame);
    skin.SetBlendShapeWeight(1, 100 - 25 * frame);
    damage.impactManager.hitDataMatrixArray = new float[] { frame, 0.5f * frame };
    laser.SetActive(frame != 3);
    PlayerLoop.RunFrame();
}

if (extension != null && extension.EntityMirroredPairs.TryGetValue(crate, out var clone))
{
    foreach (var body in crate.Bodies)
        Console.WriteLine($"Body {body.name} at {body.transform.position}, clone at {extension.BodyMirroredPairs[body.gameObject].transform.position}");
    var cloneSkin = clone.GetComponent<SkinnedMeshRenderer>();
    Console.WriteLine($"Clone blend shapes: {cloneSkin.GetBlendShapeWeight(0)}, {cloneSkin.GetBlendShapeWeight(1)}");
    // The true argument includes inactive objects, since the source laser is off after frame 3.
    // Without it, [0] would throw if the clone's laser were also off.
    Console.WriteLine($"Clone laser active: {clone.GetComponentsInChildren<SLZ_LaserPointer>(true)[0].gameObject.active} (source {laser.active})");
    var cloneDamage = clone.GetComponent<VisualDamageController>();
    Console.WriteLine($"Clone visual damage: {string.Join(", ", cloneDamage.impactManager.hitDataMatrixArray)}, on material: {string.Join(", ", cloneSkin.materials[0].GetFloatArray("_HitData"))}");
    extension.GetComponent<Zone>().OnTriggerExit(crate.GetComponentInChildren<Collider>());
    Console.WriteLine($"After leaving, clone active: {clone.active}");
    extension.GetComponent<Zone>().OnTriggerEnter(crate.GetComponentInChildren<Collider>());
    Console.WriteLine($"After entering again, same clone: {extension.EntityMirroredPairs[crate] == clone}, active: {clone.active}");
}

var head = mirror.rigManager.controllerRig.m_head;
var animator = mirror.Reflection.animator;
foreach (var bone in new[] { HumanBodyBones.LeftEye, HumanBodyBones.RightEye })
{
    var eye = animator.GetBoneTransform(bone);
    // As built, the left eye at (0.17, 1.75, -1.42) minus the head at (0.2, 1.7, 1.5) gives
    // (-0.03, 0.05, -2.92), which the next line normalises.
    var fromHead = eye.position - head.position;
    Console.WriteLine($"{bone} right axis {eye.right}, direction from the head {fromHead / MathF.Sqrt(Vector3.Dot(fromHead, fromHead))}");
}
