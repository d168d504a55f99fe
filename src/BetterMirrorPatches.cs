/*
 * Harmony postfixes wire the extensions into the game's Mirror and ZoneEvents. A mirror's trigger
 * entry adds any missing extension, zone enters and exits go to the ItemMirrorExtension on the
 * same object, and the mirror's LateUpdate drives the eye adjustment of the player's reflection.
 */
using HarmonyLib;
using LabFusion.MonoBehaviours;
using MelonLoader;
using System;
using UnityEngine;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Zones;
namespace BetterMirrors
{
    [HarmonyPatch(typeof(Mirror), nameof(Mirror.OnTriggerEnter))]
    public static class MirrorEnterRegister
    {
        public static void Postfix(Mirror __instance)
        {
            // The LabFusion check is needed here because PlayerMirrorExtension.ExtendMirror has no
            // such check of its own.
            if (BetterMirrors.FusionLoaded)
                if (IsFusionMirror(__instance))
                    return;

            // The item extension sits on a child object, hence the search through children.
            if (__instance.GetComponentInChildren<ItemMirrorExtension>() == null)
            {
                ItemMirrorExtension.ExtendMirror(__instance);
            }

            if (__instance.GetComponentInChildren<PlayerMirrorExtension>() == null)
            {
                PlayerMirrorExtension.ExtendMirror(__instance);
            }
        }

        static bool IsFusionMirror(Mirror m)
        {
            return m.GetComponentInParent<DestroyOnDisconnect>() != null;
        }
    }

    [HarmonyPatch(typeof(ZoneEvents), nameof(ZoneEvents.OnEnter))]
    public static class ZoneEnterForward
    {
        public static void Postfix(ZoneEvents __instance, Il2CppSLZ.Marrow.Interaction.MarrowEntity activatorEntity)
        {
            
            // Only ZoneEvents created by ItemMirrorExtension.ExtendMirror carry this component;
            // all other zones pass through unchanged.
            if(__instance.TryGetComponent<ItemMirrorExtension>(out var comp)) {
                comp.OnEnter(activatorEntity);
            }
        }
    }

    [HarmonyPatch(typeof(ZoneEvents), nameof(ZoneEvents.OnExit))]
    public static class ZoneExitForward
    {
        public static void Postfix(ZoneEvents __instance, Il2CppSLZ.Marrow.Interaction.MarrowEntity activatorEntity)
        {
            if (__instance.TryGetComponent<ItemMirrorExtension>(out var comp))
            {
                comp.OnExit(activatorEntity);
            }
        }
    }

    [HarmonyPatch(typeof(Mirror), nameof(Mirror.LateUpdate))]
    public static class MirrorUpdate
    {

        public static void Postfix(Mirror __instance)
        {
            // The player extension is on the mirror's own object. Errors are logged by message
            // only and not rethrown, so the game's LateUpdate path goes on.
            if (__instance.TryGetComponent<PlayerMirrorExtension>(out var comp))
            {
                try
                {
                    comp.AfterFixedUpdate();
                }
                catch (Exception e)
                {
                    MelonLogger.Error($"ERROR in PlayerMirrorExtension.AfterFixedUpdate: {e.Message}");
                }
            }
        }
    }
}
