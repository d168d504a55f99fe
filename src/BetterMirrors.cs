/*
 * Mod entry point: at init it hooks level loads, records whether LabFusion is loaded and registers
 * the sync types. Each level load then adds both extensions to every Mirror found.
 */
using BoneLib;
using MelonLoader;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[assembly: MelonInfo(typeof(BetterMirrors.BetterMirrors), BetterMirrors.BuildInfo.Name, BetterMirrors.BuildInfo.Version, BetterMirrors.BuildInfo.Author, BetterMirrors.BuildInfo.DownloadLink)]

namespace BetterMirrors;
public class BetterMirrors : MelonMod
{
    public static Assembly ass;

    public override void OnInitializeMelon()
    {
        BoneLib.Hooking.OnLevelLoaded += Hooking_OnLevelLoaded;
        FusionLoaded = BoneLib.HelperMethods.CheckIfAssemblyLoaded("LabFusion");
        ass = MelonAssembly.Assembly;
        // ItemMirrorExtension creates syncers in this list's order, so their Sync calls run in the
        // same order.
        SyncTypes.Add(typeof(Syncing.BlendShapeSync));
        SyncTypes.Add(typeof(Syncing.GunSync));
        SyncTypes.Add(typeof(Syncing.LaserSync));
        SyncTypes.Add(typeof(Syncing.PowerLegsSync));
        SyncTypes.Add(typeof(Syncing.VisualDamageSync));
    }

    private void Hooking_OnLevelLoaded(BoneLib.LevelInfo obj)
    {
        foreach (var m in UnityEngine.Object.FindObjectsOfType<Il2CppSLZ.Marrow.Mirror>())
        {
            ItemMirrorExtension.ExtendMirror(m);
            PlayerMirrorExtension.ExtendMirror(m);
        }
    }

    public static bool FusionLoaded { get; private set; } = false;

    public static List<Type> SyncTypes = new();
}
