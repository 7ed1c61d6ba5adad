/*
 * Counts the local player's successful blocks as parries. Harmony patches each declared Humanoid
 * method named BlockAttack or BlockAttackNoStamina that takes parameters and returns bool. After
 * each call, the patch adds one to the stored Parries total when the call ran on the player and
 * returned true.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace ValheimSagaStats
{
    [HarmonyPatch]
    static class BlockPatch
    {
        /// <summary>
        /// When the type cannot be found, this yields no targets, so Harmony patches nothing and
        /// nothing is thrown.
        /// </summary>
        static IEnumerable<MethodBase> TargetMethods()
        {
            var humanoid = AccessTools.TypeByName("Humanoid");
            if (humanoid == null) yield break;

            foreach (MethodInfo m in AccessTools.GetDeclaredMethods(humanoid))
            {
                if (m.Name != "BlockAttack" && m.Name != "BlockAttackNoStamina") continue;
                if (m.GetParameters().Length == 0 || m.ReturnType != typeof(bool)) continue;
                yield return m;
            }
        }

        static void Postfix(object __instance, object __result)
        {
            try
            {
                if (Plugin.Store == null) return;
                if (__instance != GameReflection.LocalPlayer) return;

                // __result arrives boxed, so the type test guards the unboxing cast; a false
                // result leaves the count unchanged.
                if (__result is bool && (bool)__result)
                {
                    Plugin.Store.Data.Parries++;
                }
            }
            catch (Exception e)
            {
                if (Plugin.Instance != null) Plugin.DebugLog("BlockPatch: " + e.Message);
            }
        }
    }
}
