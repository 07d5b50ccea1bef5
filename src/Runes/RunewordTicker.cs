using System;
using UnityEngine;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// Reavalia os efeitos das palavras rúnicas a cada quadro; após um erro,
/// desliga-se.
/// </summary>
internal sealed class RunewordTicker : MonoBehaviour
{
    void Update()
    {
        try { RunewordEffects.Tick(); }
        catch (Exception ex)
        {
            Jotunn.Logger.LogWarning($"Palavras rúnicas: {ex.Message}");
            // Disabling the component stops Update, so a persistent error is logged once rather
            // than every frame.
            enabled = false;
        }
    }
}
