/*
 * Finds the lit rune material on the Altar model once and caches it. ExtensionActivation uses it
 * to replace rune materials whose names start with Off. Material names are matched by prefix.
 */
using System;
using System.Linq;
using UnityEngine;

namespace RunasDeYggdrasil.Altar;

/// <summary>
/// O material da runa acesa, tirado do modelo do Altar, que substitui as runas
/// apagadas (Off) das extensões ativadas.
/// </summary>
internal static class RuneGlow
{
    public const string Off = "RdY_Runa_Queimada";
    private const string On = "RdY_Runa_Brilho";
    private static Material _material;
    /// <summary>
    /// Marks that loading was attempted, so a failed lookup is not retried. Every later read
    /// returns the cached result, which may be null.
    /// </summary>
    private static bool _tried;

    public static Material Material
    {
        get
        {
            if (_tried)
            {
                return _material;
            }
            _tried = true;
            GameObject modelo = ModModels.Load("RdY_Modelo_Altar");
            if (modelo != null)
            {
                // Takes the first non-null material across all renderers, including inactive ones,
                // whose name starts with On.
                _material = modelo.GetComponentsInChildren<Renderer>(true)
                    .SelectMany(r => r.sharedMaterials)
                    .FirstOrDefault(m => m != null && m.name.StartsWith(On));
            }
            if (_material == null)
            {
                // Logged only on the first access, because _tried short-circuits later calls.
                Jotunn.Logger.LogWarning($"Runas acesas: material {On} não encontrado " +
                                         $"no modelo do Altar.");
            }
            return _material;
        }
    }
}
