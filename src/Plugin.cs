using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace ValheimSagaStats
{
    /// <summary>
    /// The class BepInEx creates inside the game: loads the totals, applies the patches, counts play
    /// time and distance each frame, and saves the totals when the game closes.
    /// </summary>
    [BepInPlugin(Guid, "Valheim Saga Stats", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        const string Guid = "valheimsagastats";

        public static Plugin Instance { get; private set; }
        public static StatsStore Store { get; private set; }

        private Harmony _harmony;
        private Vector3? _lastPosition;
        private float _pendingSeconds;

        void Awake()
        {
            Instance = this;
            Store = new StatsStore(Path.Combine(Paths.ConfigPath, "ValheimSagaStats"));
            Store.Load();
            _harmony = new Harmony(Guid);
            _harmony.PatchAll(Assembly.GetExecutingAssembly());
        }

        void Update()
        {
            var player = GameReflection.LocalPlayer as Component;
            if (player == null)
            {
                _lastPosition = null;
                return;
            }

            // Whole seconds are counted; the fraction is carried to the next frame.
            _pendingSeconds += Time.deltaTime;
            int seconds = (int)_pendingSeconds;
            _pendingSeconds -= seconds;
            Store.Data.PlaySeconds += seconds;
            Store.Data.SessionSeconds += seconds;

            Vector3 position = player.transform.position;
            if (_lastPosition.HasValue) Store.Data.DistanceMeters += Vector3.Distance(_lastPosition.Value, position);
            _lastPosition = position;
        }

        void OnDestroy()
        {
            Store.Save();
            _harmony.UnpatchAll(Guid);
        }

        public static void DebugLog(string message)
        {
            Debug.Log("[Valheim Saga Stats] " + message);
        }
    }
}
