// Stands in for the world around the player and what the player reads of itself: the verbs weather (the host sets
// the weather), biome (of the ground around the player), fall (from a height), and status (place and biome, status
// effects, armour, comfort, the explored map).
using System;
using System.Linq;
using UnityEngine;

public partial class World
{
    private void RegisterSurroundingsVerbs()
    {
        Verbs["weather"] = args => Act(() => Weather(args));
        Verbs["biome"] = args => Act(() => Biome(args));
        Verbs["fall"] = args => Act(() => Fall(args));
        Verbs["status"] = args => Status();
    }

    /// <summary>weather [cold] [freezing] [wet] [night]: the weather from now on (none of them: fair); a moment passes.</summary>
    private void Weather(string[] args)
    {
        EnvMan env = EnvMan.instance;
        env.m_cold = args.Any(a => Same(a, "cold"));
        env.m_freezing = args.Any(a => Same(a, "freezing"));
        env.m_wet = args.Any(a => Same(a, "wet"));
        env.m_night = args.Any(a => Same(a, "night"));
        foreach (string word in args.Where(a => !new[] { "cold", "freezing", "wet", "night" }.Any(w => Same(a, w))))
            throw Fail("unknown weather: " + word + " (cold, freezing, wet, night)");
        EngineLoop.Run(0.5f);
        Say("weather: " + (args.Length == 0 ? "fair" : string.Join(", ", args.Select(a => a.ToLowerInvariant()))));
        Status();
    }

    /// <summary>
    /// biome &lt;biome&gt;: the ground 10 m around where the player stands is of the biome (so is what is spawned in
    /// front of it), over any biome given before.
    /// </summary>
    private void Biome(string[] args)
    {
        string name = args.Length > 0 ? args[0] : throw Fail("a biome is missing");
        if (!Enum.TryParse(name, true, out Heightmap.Biome biome) || int.TryParse(name, out _))
            throw Fail("unknown biome: " + name + " (" + string.Join(", ", Enum.GetNames(typeof(Heightmap.Biome)).Skip(1)) + ")");
        MakeBiome(LocalPlayer().transform.position, biome);
        Say("the ground around " + Place(LocalPlayer().transform.position) + " is " + biome);
    }

    /// <summary>The ground 10 m around <paramref name="at"/> is of the biome, over any biome given there before.</summary>
    public static void MakeBiome(Vector3 at, Heightmap.Biome biome) =>
        WorldGenerator.instance.m_regions.Insert(0, new WorldGenerator.BiomeRegion { m_center = at, m_radius = 10f, m_biome = biome });

    /// <summary>fall &lt;metres&gt;: the player is that high above the ground and falls until it lands.</summary>
    private void Fall(string[] args)
    {
        Player player = LocalPlayer();
        float height = args.Length > 0 ? Float(args[0]) : throw Fail("a height is missing");
        player.transform.position += Vector3.up * height;
        for (float t = 0f; t < 10f && (t == 0f || !player.IsOnGround()); t += 0.02f) EngineLoop.Frame();
        Say("landed after a fall of " + Number(height) + " m");
    }

    /// <summary>
    /// status: the player's place (its biome, on the ground or in the air, and its emote), status effects (with their
    /// time), armour, comfort and how many map cells are explored.
    /// </summary>
    private void Status()
    {
        Player player = LocalPlayer();
        Say("at " + Place(player.transform.position) + " in " + player.GetCurrentBiome()
            + (player.IsOnGround() ? " on the ground" : " in the air") + (player.InEmote() ? ", " + player.m_emote : ""));
        var effects = player.GetSEMan().m_statusEffects
            .Select(e => e.name + (e.m_ttl > 0f ? " " + Number(e.m_time) + "/" + Number(e.m_ttl) + " s" : ""));
        Say("effects: " + (effects.Any() ? string.Join(", ", effects) : "none"));
        Say("armour " + Number(player.GetBodyArmor()) + ", comfort " + player.GetComfortLevel()
            + (Minimap.instance != null ? ", map cells explored " + Minimap.instance.m_explored.Count : ""));
    }
}
