using System;
using RunasDeYggdrasil.Equipment;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// Janela de confirmação sobre o inventário: título, pergunta e dois botões. Qualquer botão
    /// fecha a janela e então chama a sua ação; Close sozinho fecha sem chamar nenhuma.
    /// </summary>
    internal static class ConfirmDialog
    {
        private static readonly Color Gold = new Color(0.85f, 0.66f, 0.36f);

        private static GameObject _root;

        public static bool IsOpen => _root != null;

        public static void Open(string title, string message, string yesLabel, string noLabel, Action onYes, Action onNo)
        {
            // A second question replaces the first one, whose actions are dropped.
            Close();
            Canvas canvas = InventoryGui.instance != null ? InventoryGui.instance.GetComponentInParent<Canvas>()?.rootCanvas : null;
            if (canvas == null) return;

            _root = new GameObject("RdY_Confirmacao", typeof(RectTransform), typeof(Image));
            var overlay = (RectTransform)_root.transform;
            overlay.SetParent(canvas.transform, false);
            QuickLoginDialog.Fill(overlay);
            overlay.SetAsLastSibling();
            // The dimmed full-screen image takes the clicks meant for the inventory behind it.
            _root.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.45f);

            RectTransform panel = QuickLoginDialog.Panel(overlay, new Vector2(440f, 220f));

            TMP_Text titleText = EquipmentPanel.NewText(panel, title, 24f, Gold, TextAlignmentOptions.Center, ModFonts.Title);
            QuickLoginDialog.Place(titleText.rectTransform, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(24f, -56f), new Vector2(-24f, -16f));

            TMP_Text messageText = EquipmentPanel.NewText(panel, message, 17f, Color.white, TextAlignmentOptions.Center, ModFonts.Body);
            messageText.textWrappingMode = TextWrappingModes.Normal;
            // Between the title and the buttons, which sit 22 to 62 above the bottom.
            QuickLoginDialog.Place(messageText.rectTransform, Vector2.zero, Vector2.one, new Vector2(28f, 74f), new Vector2(-28f, -60f));

            RectTransform yes = QuickLoginDialog.Button(panel, yesLabel, () => Answer(onYes));
            QuickLoginDialog.Place(yes, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-170f, 22f), new Vector2(-10f, 62f));
            RectTransform no = QuickLoginDialog.Button(panel, noLabel, () => Answer(onNo));
            QuickLoginDialog.Place(no, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(10f, 22f), new Vector2(170f, 62f));
        }

        /// <summary>Fecha sem chamar nenhuma das ações.</summary>
        public static void Close()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root);
            // Destroy takes effect at the end of the frame; clearing _root makes IsOpen false now.
            _root = null;
        }

        private static void Answer(Action action)
        {
            // Closed first, so an action that opens another question, or closes this one again,
            // finds no window in the way.
            Close();
            action?.Invoke();
        }
    }
}
