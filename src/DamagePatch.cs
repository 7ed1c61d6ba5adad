using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;

namespace ValheimSagaStats
{
    /// <summary>
    /// Patches the game's Character.Damage(HitData), found by name at runtime: adds the local
    /// player's damage dealt and taken, and remembers which characters the player hit last.
    /// </summary>
    [HarmonyPatch]
    static class DamagePatch
    {
        // Holds an entry for each character whose last hit came from the local player; a weak table,
        // so dead characters are not kept alive.
        static readonly ConditionalWeakTable<object, object> LastHitFromPlayer = new ConditionalWeakTable<object, object>();

        static IEnumerable<MethodBase> TargetMethods()
        {
            var character = AccessTools.TypeByName("Character");
            var hitData = AccessTools.TypeByName("HitData");
            if (character == null || hitData == null) yield break;

            var m = AccessTools.DeclaredMethod(character, "Damage", new[] { hitData });
            if (m != null) yield return m;
        }

        public static bool WasLastHitFromPlayer(object character)
        {
            object entry;
            return LastHitFromPlayer.TryGetValue(character, out entry);
        }

        // A prefix, so the hit is recorded before the game applies it and a killing blow that ends
        // in OnDeath already counts as the player's.
        static void Prefix(object __instance, object[] __args)
        {
            try
            {
                if (Plugin.Store == null || __instance == null || __args[0] == null) return;
                object player = GameReflection.LocalPlayer;
                var hit = Traverse.Create(__args[0]);
                bool fromPlayer = player != null && hit.Method("GetAttacker").GetValue() == player;
                long amount = Convert.ToInt64(hit.Method("GetTotalDamage").GetValue<float>());

                if (__instance == player) Plugin.Store.Data.DamageTaken += amount;
                else if (fromPlayer) Plugin.Store.Data.DamageDealt += amount;

                LastHitFromPlayer.Remove(__instance);
                if (fromPlayer) LastHitFromPlayer.Add(__instance, null);
            }
            catch (Exception e)
            {
                if (Plugin.Instance != null) Plugin.DebugLog("DamagePatch: " + e.Message);
            }
        }
    }
}
