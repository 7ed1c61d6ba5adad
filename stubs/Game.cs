// Stand-in for the game's own classes, which can't be had here: the members the plugin finds by
// name and its host calls, and no other game logic. The patched methods are kept from inlining.
using System.Runtime.CompilerServices;
using UnityEngine;

public class HitData
{
    public Character m_attacker;
    public float m_damage;

    public Character GetAttacker() { return m_attacker; }
    public float GetTotalDamage() { return m_damage; }
}

public class Character : MonoBehaviour
{
    public string m_name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath() { }
}

public class Humanoid : Character
{
    public float m_blockPower = 10;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool BlockAttack(HitData hit, Character attacker) { return hit.GetTotalDamage() <= m_blockPower; }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
}
