// The host's part, as the loader and the game play it: starts the plugin on the folder given as the
// first argument, plays the game events read from standard input, one a line, then closes the game
// and prints stats.json.
using System.Globalization;
using BepInEx;
using UnityEngine;
using ValheimSagaStats;

Paths.ConfigPath = args[0];
var plugin = new Plugin();
plugin.SendMessage("Awake");
var player = new Player { m_name = "Player" };
Player.m_localPlayer = player;
plugin.SendMessage("Update");

var creatures = new Dictionary<string, Character>();
Character Creature(string name) => creatures.TryGetValue(name, out var c) ? c : creatures[name] = new Character { m_name = name };
float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

string line;
while ((line = Console.ReadLine()) != null)
{
    try
    {
        switch (line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            case ["hit", var name, var amount]: Creature(name).Damage(new HitData { m_attacker = player, m_damage = Number(amount) }); break;
            case ["bite", var name, var amount]: player.Damage(new HitData { m_attacker = Creature(name), m_damage = Number(amount) }); break;
            case ["block", var amount]: player.BlockAttack(new HitData { m_damage = Number(amount) }, null); break;
            case ["kill", var name]: Creature(name).OnDeath(); creatures.Remove(name); break;
            case ["die"]: player.OnDeath(); break;
            case ["walk", var meters]:
                player.transform.position = new Vector3(player.transform.position.x + Number(meters), 0, 0);
                Time.deltaTime = 1;
                plugin.SendMessage("Update");
                break;
            default: throw new FormatException();
        }
    }
    catch (FormatException)
    {
        Console.WriteLine("skipped unknown event: " + line);
    }
}

plugin.SendMessage("OnDestroy");
Console.Write(File.ReadAllText(Path.Combine(args[0], "ValheimSagaStats", "stats.json")));
