using TMPro;
using UnityEngine;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// O visual da janela de inventário que outras partes do mod seguem: a fonte dos títulos e o
    /// fundo da janela do jogador.
    /// </summary>
    internal static class InventoryRestyle
    {
        /// <summary>
        /// Gives a title the inventory titles' font (Alegreya), with its current font as fallback
        /// for the characters Alegreya lacks. A null text is ignored.
        /// </summary>
        public static void TitleFont(TMP_Text text)
        {
            if (text == null) return;
            text.font = ModFonts.Get(ModFonts.Title, text.font);
        }

        /// <summary>
        /// The player inventory window's background ("Bkg"), or null without an inventory or
        /// without that child.
        /// </summary>
        public static RectTransform PlayerBackground =>
            InventoryGui.instance != null && InventoryGui.instance.m_player != null
                ? InventoryGui.instance.m_player.Find("Bkg") as RectTransform
                : null;
    }
}
