/*
 * Plays the host's part for the example and the tests: the mod loader, which finds the mod by its
 * MelonInfo, patches and initialises it, and a level of the game with one mirror, the player's
 * rig and reflection, and two entities.
 */
using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using Il2CppPuppetMasta;
using Il2CppSLZ.Bonelab;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Combat;
using Il2CppSLZ.Marrow.Interaction;
using MelonLoader;
using UnityEngine;

public static class Host
{
    /// <summary>Loads the mod; with fusion, first the multiplayer mod from the mods folder.</summary>
    public static Assembly LoadMods(bool fusion)
    {
        var fusionAssembly = fusion ? Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Mods", "LabFusion.dll")) : null;
        var modAssembly = Assembly.Load("BetterMirrors");
        var info = modAssembly.GetCustomAttribute<MelonInfoAttribute>();
        var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        mod.MelonAssembly = new MelonAssembly { Assembly = modAssembly };
        new Harmony(info.Name).PatchAll(modAssembly);
        mod.OnInitializeMelon();
        MelonLogger.Msg($"Loaded {info.Name} {info.Version}");
        return fusionAssembly;
    }

    static Transform Point(string name, Transform parent, Vector3 position)
    {
        var t = new GameObject(name).transform;
        t.parent = parent;
        t.position = position;
        return t;
    }

    static T Add<T>(string name, Transform parent, Vector3 position) where T : Component =>
        Point(name, parent, position).gameObject.AddComponent<T>();

    /// <summary>
    /// A mirror at the origin facing +z, the player's head in front of it and the reflection
    /// behind it; with a networked marker type, the mirror sits under an object carrying it.
    /// </summary>
    public static Mirror BuildMirror(Type networkedMarker = null)
    {
        Transform network = null;
        if (networkedMarker != null)
        {
            network = new GameObject("Networked Player").transform;
            typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(networkedMarker).Invoke(network.gameObject, null);
        }
        var mirror = Add<Mirror>("Mirror", network, Vector3.zero);
        var box = mirror.gameObject.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 1, 1);
        box.extents = new Vector3(1, 1, 1);
        mirror._reflectTran = Point("Reflect Plane", mirror.transform, Vector3.zero);
        mirror.rigManager = Add<RigManager>("Rig", null, Vector3.zero);
        mirror.rigManager.controllerRig = Add<ControllerRig>("Controller Rig", mirror.rigManager.transform, Vector3.zero);
        mirror.rigManager.controllerRig.m_head = Point("Head", null, new Vector3(0.2f, 1.7f, 1.5f));
        mirror.Reflection = Add<Il2CppSLZ.VRMK.Avatar>("Reflection", null, Vector3.zero);
        var animator = mirror.Reflection.animator = mirror.Reflection.gameObject.AddComponent<Animator>();
        var head = Point("Reflected Head", mirror.Reflection.transform, new Vector3(0.2f, 1.7f, -1.5f));
        head.rotation = Quaternion.AngleAxis(180, Vector3.up);
        animator.bones[HumanBodyBones.Head] = head;
        animator.bones[HumanBodyBones.LeftEye] = Point("Left Eye", head, new Vector3(0.17f, 1.75f, -1.42f));
        animator.bones[HumanBodyBones.RightEye] = Point("Right Eye", head, new Vector3(0.23f, 1.75f, -1.42f));
        return mirror;
    }

    /// <summary>
    /// An untagged crate: a root body and a child lid body with a collider, blend shapes, a
    /// laser on a child, visual damage and power legs.
    /// </summary>
    public static MarrowEntity BuildCrate()
    {
        var crate = Add<MarrowEntity>("Crate", null, new Vector3(0.5f, 1, 1));
        var lid = Add<MarrowBody>("Lid", crate.transform, new Vector3(0.5f, 1.5f, 1.2f));
        lid.gameObject.AddComponent<Rigidbody>();
        lid.gameObject.AddComponent<BoxCollider>();
        crate.Bodies.Add(crate.gameObject.AddComponent<MarrowBody>());
        crate.Bodies.Add(lid);
        var skin = crate.gameObject.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = new Mesh { blendShapeCount = 2 };
        skin.materials = new[] { new Material() };
        Add<SLZ_LaserPointer>("Laser", crate.transform, new Vector3(0.5f, 1, 1.4f));
        var damage = crate.gameObject.AddComponent<VisualDamageController>();
        damage.Renderers.Add(skin);
        var legs = crate.gameObject.AddComponent<BehaviourPowerLegs>();
        legs.handPoser.leftHandRefs.Add(Point("Left Hand", crate.transform, Vector3.zero));
        legs.handPoser.rightHandRefs.Add(Point("Right Hand", crate.transform, Vector3.zero));
        legs.ik.neck1 = Point("Neck 1", crate.transform, Vector3.zero);
        legs.ik.neck2 = Point("Neck 2", legs.ik.neck1, Vector3.zero);
        return crate;
    }

    /// <summary>An entity carrying the given tags, with a collider on its root.</summary>
    public static MarrowEntity BuildTagged(string name, params string[] tags)
    {
        var entity = Add<MarrowEntity>(name, null, new Vector3(-0.5f, 1, 1));
        entity.gameObject.AddComponent<BoxCollider>();
        foreach (var tag in tags)
            entity.Tags.Tags.Add(new BoneTagReference { Barcode = new Barcode { ID = tag } });
        return entity;
    }
}
