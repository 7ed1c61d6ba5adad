using System.Reflection;
using HarmonyLib;

namespace ValheimSagaStats
{
    /// <summary>
    /// Reads the game's fields by name at runtime, as the patches find their types.
    /// </summary>
    static class GameReflection
    {
        static readonly FieldInfo LocalPlayerField = AccessTools.Field(AccessTools.TypeByName("Player"), "m_localPlayer");

        /// <summary>The game's local player, or null while there is none.</summary>
        public static object LocalPlayer
        {
            get { return LocalPlayerField == null ? null : LocalPlayerField.GetValue(null); }
        }

        public static string CreatureName(object character)
        {
            return Traverse.Create(character).Field("m_name").GetValue<string>();
        }
    }
}
