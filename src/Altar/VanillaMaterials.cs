using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace RunasDeYggdrasil.Altar;

/// <summary>
/// Materiais do jogo nos modelos do mod: um material do modelo com o mesmo nome de um material
/// vanilla é só um marcador, trocado pelo material do jogo, achado nos renderers das prefabs
/// vanilla.
/// </summary>
internal static class VanillaMaterials
{
    private const string InstanceSuffix = " (Instance)";

    /// <summary>Nomes pedidos pelos modelos que passaram por <see cref="Apply"/>.</summary>
    private static readonly HashSet<string> Wanted = new();
    private static readonly Dictionary<string, Material> Found = new();
    private static readonly Dictionary<string, (Renderer, string)> Sources = new();
    /// <summary>
    /// Names whose source renderer has the material in its first slot, where
    /// Renderer.sharedMaterial (read by the dump command) finds it.
    /// </summary>
    private static readonly HashSet<string> FirstSlot = new();

    /// <summary>Nome do material → (renderer vanilla que o usa, prefab de origem).</summary>
    public static IReadOnlyDictionary<string, (Renderer, string)> Origins => Sources;

    public static void Register()
    {
        // Os modelos são aplicados quando as prefabs vanilla ficam disponíveis; depois deles,
        // o resumo do que foi achado.
        PrefabManager.OnVanillaPrefabsAvailable += Report;
    }

    private static void Report()
    {
        PrefabManager.OnVanillaPrefabsAvailable -= Report;
        Resolve();
        List<string> missing = Wanted.Where(n => !Found.ContainsKey(n)).OrderBy(n => n).ToList();
        Logger.LogInfo($"Materiais do jogo nos modelos: {Found.Count} encontrados" +
            (missing.Count > 0 ? "; sem original no jogo: " + string.Join(", ", missing) : "") + ".");
    }

    /// <summary>Procura nas prefabs vanilla os materiais pedidos que ainda faltam.</summary>
    public static void Resolve()
    {
        if (Wanted.All(n => Found.ContainsKey(n) && FirstSlot.Contains(n))) return;
        foreach (Renderer renderer in Resources.FindObjectsOfTypeAll<Renderer>())
        {
            if (renderer == null || IsMod(renderer.transform)) continue;
            Material[] materials = renderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i] == null) continue;
                string name = Key(materials[i].name);
                if (!Wanted.Contains(name) || FirstSlot.Contains(name)) continue;
                // A first-slot source replaces one found in a later slot, so the dump reads the
                // right material.
                if (Found.ContainsKey(name) && i > 0) continue;
                Found[name] = materials[i];
                Sources[name] = (renderer, renderer.transform.root.name);
                if (i == 0) FirstSlot.Add(name);
            }
        }
    }

    /// <summary>Troca os materiais marcadores do modelo pelos do jogo de mesmo nome.</summary>
    public static void Apply(GameObject model)
    {
        if (model == null) return;
        Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
        bool asked = false;
        foreach (Renderer renderer in renderers)
            foreach (Material material in renderer.sharedMaterials)
                if (material != null) asked |= Wanted.Add(Key(material.name));
        if (asked) Resolve();

        foreach (Renderer renderer in renderers)
        {
            Material[] materials = renderer.sharedMaterials;
            bool changed = false;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i] == null || !Found.TryGetValue(Key(materials[i].name), out Material game) || materials[i] == game) continue;
                materials[i] = game;
                changed = true;
            }
            // Renderers without a known material keep their own array untouched.
            if (changed) renderer.sharedMaterials = materials;
        }
    }

    /// <summary>O material é do jogo (achado numa prefab vanilla).</summary>
    public static bool IsVanilla(string materialName)
    {
        return materialName != null && Found.ContainsKey(Key(materialName));
    }

    private static string Key(string name)
    {
        // Unity appends " (Instance)" to materials copied at runtime; the name asked for is the
        // one before it.
        while (name.EndsWith(InstanceSuffix)) name = name.Substring(0, name.Length - InstanceSuffix.Length);
        return name;
    }

    /// <summary>
    /// Objects of the mod ("RdY_…" prefabs, models and the visuals on the player) carry the
    /// placeholders themselves, so they are never taken as a source.
    /// </summary>
    private static bool IsMod(Transform t)
    {
        for (; t != null; t = t.parent)
            if (t.name.StartsWith("RdY_")) return true;
        return false;
    }
}
