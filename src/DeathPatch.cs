/*
 * Updates death and kill totals after Character.OnDeath runs. A death of the instance equal to
 * GameReflection.LocalPlayer counts as a player death and stops there. Any other character whose
 * last hit DamagePatch.WasLastHitFromPlayer reports adds one kill overall and one under its
 * creature name. Exceptions are caught and logged instead of escaping into the game's call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ValheimSagaStats
{
    [HarmonyPatch]
    static class DeathPatch
    {
        static IEnumerable<MethodBase> TargetMethods()
        {
            var t = AccessTools.TypeByName("Character");
            if (t == null) yield break;

            foreach (MethodInfo m in AccessTools.GetDeclaredMethods(t))
            {
                if (m.Name != "OnDeath") continue;
                yield return m;
            }
        }

        static void Postfix(object __instance)
        {
            try
            {
                if (Plugin.Store == null || __instance == null) return;

                if (__instance == GameReflection.LocalPlayer)
                {
                    Plugin.Store.Data.Deaths++;
                    return;
                }

                if (DamagePatch.WasLastHitFromPlayer(__instance))
                {
                    Plugin.Store.Data.Kills++;
                    string creature = GameReflection.CreatureName(__instance);
                    int count;
                    // TryGetValue leaves count at 0 for a creature not seen yet, so its first kill
                    // stores 1.
                    Plugin.Store.Data.KillsByCreature.TryGetValue(creature, out count);
                    Plugin.Store.Data.KillsByCreature[creature] = count + 1;
                }
            }
            catch (Exception e)
            {
                if (Plugin.Instance != null) Plugin.DebugLog("DeathPatch: " + e.Message);
            }
        }
    }
}
