/*
 * Drives the plugin through the same Awake, Update and OnDestroy messages the engine sends, with
 * stub game objects standing in for real ones. Start points the config path at this test's own
 * temporary folder before Awake loads from it, then sets the local player the patches compare
 * against. Exit saves through OnDestroy and reads the file back with a fresh StatsStore, so the
 * assertions check what reached disk rather than memory.
 */
using System.Globalization;
using BepInEx;
using UnityEngine;
using ValheimSagaStats;
using Xunit;

// One class, so the tests run one at a time: Plugin.Store, m_localPlayer and the patches are shared.
public class PluginTests
{
    readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    readonly Player _player = new Player();

    string StatsDir => Path.Combine(_dir, "ValheimSagaStats");

    Plugin Start()
    {
        Paths.ConfigPath = _dir;
        var plugin = new Plugin();
        plugin.SendMessage("Awake");
        Player.m_localPlayer = _player;
        return plugin;
    }

    StatsData Exit(Plugin plugin)
    {
        plugin.SendMessage("OnDestroy");
        // A new store over the same folder sees only what Save wrote.
        var store = new StatsStore(StatsDir);
        store.Load();
        return store.Data;
    }

    static HitData Hit(Character attacker, float damage) => new HitData { m_attacker = attacker, m_damage = damage };

    [Fact]
    public void StartLoadsTheSavedTotalsAndExitSavesThem()
    {
        Directory.CreateDirectory(StatsDir);
        File.WriteAllText(Path.Combine(StatsDir, "stats.json"), "{ \"Kills\": 3, \"SessionSeconds\": 9 }");
        var plugin = Start();
        var loaded = (Plugin.Store.Data.Kills, Plugin.Store.Data.SessionSeconds);
        Plugin.Store.Data.Deaths = 1;
        var saved = Exit(plugin);
        // Kills comes back from the file, but the saved 9 session seconds are expected not to be
        // loaded, so SessionSeconds starts at 0.
        Assert.Equal((3, 0L), loaded);
        Assert.Equal((3, 1), (saved.Kills, saved.Deaths));
    }

    [Fact]
    public void OnlyTheLocalPlayersHeldBlocksCountAsParries()
    {
        var plugin = Start();
        // The stub blocks when damage is at most its block power of 10: 5 is blocked and 50 is
        // not, and the Humanoid is not the local player, so one parry is expected.
        _player.BlockAttack(Hit(null, 5), null);
        _player.BlockAttack(Hit(null, 50), null);
        new Humanoid().BlockAttack(Hit(null, 5), null);
        Assert.Equal(1, Exit(plugin).Parries);
    }

    [Fact]
    public void KillsCountWhenThePlayerHitLastAndDeathsNeverAsKills()
    {
        var plugin = Start();
        var other = new Character();
        // Each wolf's last hit comes from the player before it dies, giving 2 kills under "Wolf".
        for (int i = 0; i < 2; i++)
        {
            var wolf = new Character { m_name = "Wolf" };
            wolf.Damage(Hit(_player, 1));
            wolf.OnDeath();
        }
        var boar = new Character { m_name = "Boar" };
        boar.Damage(Hit(_player, 1));
        // The second hit comes from another character, so DamagePatch drops the boar's entry and
        // its death is not a kill.
        boar.Damage(Hit(other, 1));
        boar.OnDeath();
        // The player hitting itself is counted as damage taken, and its death is expected to count
        // only as a death.
        _player.Damage(Hit(_player, 1));
        _player.OnDeath();
        var data = Exit(plugin);
        Assert.Equal((2, 1), (data.Kills, data.Deaths));
        Assert.Equal(new Dictionary<string, int> { ["Wolf"] = 2 }, data.KillsByCreature);
    }

    [Fact]
    public void DamageDealtAndTakenAreThePlayersOwn()
    {
        var plugin = Start();
        var troll = new Character();
        troll.Damage(Hit(_player, 30));
        _player.Damage(Hit(troll, 12));
        // Neither side is the local player, so DamagePatch adds to neither total.
        new Character().Damage(Hit(troll, 100));
        var data = Exit(plugin);
        Assert.Equal((30L, 12L), (data.DamageDealt, data.DamageTaken));
    }

    [Fact]
    public void PlayTimeCarriesFractionsAndDistanceIsMeasuredBetweenFrames()
    {
        var plugin = Start();
        // The four frames add 0.6 each, and whole seconds are taken at 1.2 and 1.4, giving 2 with
        // 0.4 still pending. The first frame records the origin, the second measures 5 to (3, 4,
        // 0), and the rest add nothing.
        Time.deltaTime = 0.6f;
        plugin.SendMessage("Update");
        _player.transform.position = new Vector3(3, 4, 0);
        for (int i = 0; i < 3; i++) plugin.SendMessage("Update");
        long session = Plugin.Store.Data.SessionSeconds;
        var data = Exit(plugin);
        Assert.Equal((2L, 2L), (data.PlaySeconds, session));
        Assert.Equal(5, data.DistanceMeters, 3);
    }

    [Fact]
    public void TheStoreRoundTripsAndReadsBadValuesAsDocumented()
    {
        var culture = CultureInfo.CurrentCulture;
        // Under this culture the decimal separator is a comma, yet 12.5 is expected to come back
        // unchanged.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var store = new StatsStore(_dir);
            store.Data.DistanceMeters = 12.5;
            store.Data.KillsByCreature["Say \"hi\" \\o/"] = 2;
            store.Save();
            var back = new StatsStore(_dir);
            back.Load();
            Assert.Equal(12.5, back.Data.DistanceMeters);
            Assert.Equal(2, back.Data.KillsByCreature["Say \"hi\" \\o/"]);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        // A string where a number belongs reads as 0, and a missing field stays 0. A creature
        // count beyond the int range drops only that entry.
        File.WriteAllText(Path.Combine(_dir, "stats.json"), "{ \"Kills\": \"x\", \"Deaths\": 4, \"KillsByCreature\": { \"Troll\": 99999999999, \"Neck\": 1 } }");
        var bad = new StatsStore(_dir);
        bad.Load();
        Assert.Equal((0, 4, 0L), (bad.Data.Kills, bad.Data.Deaths, bad.Data.DamageDealt));
        Assert.Equal(new Dictionary<string, int> { ["Neck"] = 1 }, bad.Data.KillsByCreature);

        bad.Reset();
        var reset = new StatsStore(_dir);
        reset.Load();
        Assert.Equal(0, reset.Data.Deaths);
    }
}
