using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using HarmonyLib;
using Jotunn;
using RunasDeYggdrasil.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RunasDeYggdrasil.UI;

/// <summary>
/// Quick login on the title screen.
///
/// A small element beside the START GAME button that connects straight to one server, with a dot that
/// shows whether it is online. Right clicking opens editing. It is drawn by the mod because the game's
/// controls turned out to be disabled. Enabling the button made it active, but it had no script and kept
/// its mouse navigation turned off, so no input ever reached it.
/// </summary>
internal static class QuickLogin
{
    private const string PanelName = "RdY_LoginRapido";

    private static Sprite _circle;
    private static bool _autoDone;

    /// <summary>-1 offline, 0 checking, 1 online.</summary>
    internal static volatile int Status;
    internal static volatile string ServerName;

    private static void Create(FejdStartup menu)
    {
        // The name lookup keeps a single panel if Create runs again on the same menu.
        if (menu.m_mainMenu.transform.Find(PanelName) != null)
        {
            return;
        }

        Button start = FindStartButton(menu);
        if (start == null)
        {
            return;
        }

        GameObject go = new GameObject(PanelName, typeof(RectTransform), typeof(Image), typeof(Button),
            typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(QuickLoginView));

        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(menu.m_mainMenu.transform, false);
        // Pivot at the top left corner; the view moves the element next to the start button every frame.
        rt.pivot = new Vector2(0f, 1f);
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(380f, 0f);

        Image bg = go.GetComponent<Image>();
        // The colour is fully transparent, but the Image still takes raycasts, so the whole
        // element is clickable.
        bg.color = new Color(0f, 0f, 0f, 0f);

        Button button = go.GetComponent<Button>();
        // Transparent background: it only catches the clicks for the Button component.
        button.targetGraphic = bg;
        ColorBlock cb = button.colors;
        cb.normalColor = Color.white;
        cb.highlightedColor = new Color(1.25f, 1.2f, 1.1f, 1f);
        cb.pressedColor = new Color(0.8f, 0.8f, 0.8f, 1f);
        button.colors = cb;
        button.onClick.AddListener(OnClick);

        VerticalLayoutGroup vlg = go.GetComponent<VerticalLayoutGroup>();
        vlg.padding = new RectOffset(0, 0, 0, 0);
        vlg.spacing = 8f;
        // Turning control on also forced the children to stretch; force expand is set off for the height
        // so that the title keeps its natural height.
        vlg.childControlWidth = vlg.childControlHeight = true;
        vlg.childForceExpandWidth = true;
        vlg.childForceExpandHeight = false;
        go.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // Title. Gold, in line with the mod's other panels, so the element does not read as something
        // inconsistent with the medieval Valheim style.
        Text(rt, Texts.T("runas_ql_title"), 24f, new Color(0.85f, 0.66f, 0.36f), ModFonts.Title);

        // A gold line under the title, 2 px high, so the separation reads clearly.
        GameObject line = new GameObject("Line", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
        line.transform.SetParent(rt, false);
        line.GetComponent<Image>().color = new Color(0.85f, 0.66f, 0.36f, 0.8f);
        line.GetComponent<LayoutElement>().minHeight = 2f;

        GameObject row = new GameObject("Server", typeof(RectTransform), typeof(HorizontalLayoutGroup));
        row.transform.SetParent(rt, false);
        HorizontalLayoutGroup hlg = row.GetComponent<HorizontalLayoutGroup>();
        hlg.spacing = 10f;
        hlg.childAlignment = TextAnchor.MiddleLeft;
        hlg.childControlWidth = hlg.childControlHeight = true;
        hlg.childForceExpandWidth = false;
        hlg.childForceExpandHeight = false;

        GameObject dotGo = new GameObject("Status", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
        dotGo.transform.SetParent(row.transform, false);
        LayoutElement le = dotGo.GetComponent<LayoutElement>();
        le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 14f;
        Image dot = dotGo.GetComponent<Image>();
        dot.sprite = Circle();
        dot.raycastTarget = false;

        TMP_Text label = Text((RectTransform)row.transform, HasAddress ? Address : Texts.T("runas_ql_add"), 20f,
            Color.white, ModFonts.BodyBold);
        // Larger and bold: at the 16px the label had, it was lost against the dark menu next to the game's
        // own controls.
        label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;

        QuickLoginView view = go.GetComponent<QuickLoginView>();
        view.Anchor = (RectTransform)start.transform;
        view.Dot = dot;
        view.Name = label;
    }

    private static Button FindStartButton(FejdStartup menu)
    {
        // Inactive buttons are included, because the menu list may not be shown yet.
        Button[] buttons = menu.m_menuList.GetComponentsInChildren<Button>(true);
        foreach (Button b in buttons)
        {
            for (int i = 0; i < b.onClick.GetPersistentEventCount(); i++)
            {
                // The start button is found by its persistent OnStartGame listener, not by
                // position. Without a match, the first button found becomes the anchor.
                if (b.onClick.GetPersistentMethodName(i) == "OnStartGame")
                {
                    return b;
                }
            }
        }

        return buttons.FirstOrDefault();
    }

    private static TMP_Text Text(RectTransform parent, string text, float size, Color color,
        string font = ModFonts.Title,
        TextAlignmentOptions align = TextAlignmentOptions.Left)
    {
        TextMeshProUGUI tmp = ModFonts.NewText(parent, ModFonts.Get(font, null));
        tmp.fontSize = size;
        tmp.color = color;
        tmp.alignment = align;
        tmp.raycastTarget = false;
        // Wrapping off: this goes through TMP_PerCharacter, where the game had known failures
        // (TMP_ElementStorageArray NullReferenceException). Ellipsis cuts the excess instead.
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
        tmp.overflowMode = TextOverflowModes.Ellipsis;
        tmp.text = text;
        return tmp;
    }

    private static Sprite Circle()
    {
        if (_circle != null)
        {
            return _circle;
        }

        const int s = 32;
        Texture2D tex = new Texture2D(s, s, TextureFormat.RGBA32, false);
        for (int y = 0; y < s; y++)
        {
            for (int x = 0; x < s; x++)
            {
                float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(s / 2f, s / 2f));
                // Alpha is 16 minus the distance from the centre, clamped to 0..1. Pixels within
                // 15 units are opaque and those beyond 16 are clear. A pixel centre at 15.5 gets
                // 0.5, which smooths the edge.
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(s / 2f - 1f - d + 1f)));
            }
        }

        tex.Apply();
        _circle = Sprite.Create(tex, new Rect(0f, 0f, s, s), new Vector2(0.5f, 0.5f), 100f);
        return _circle;
    }

    /// <summary>
    /// An unset or missing setting yields an empty string, which counts as no address.
    /// </summary>
    private static string Address => (Plugin.Settings?.LoginRapidoEndereco?.Value ?? "").Trim();

    internal static bool HasAddress => Address.Length > 0;

    private static void OnClick()
    {
        // While the dialog is open, clicks on the element are ignored so a join cannot start
        // behind it.
        if (QuickLoginDialog.IsOpen)
        {
            return;
        }

        if (!HasAddress)
        {
            OpenDialog();
            return;
        }

        Join();
    }

    internal static void OpenDialog()
    {
        FejdStartup menu = FejdStartup.instance;
        if (menu == null)
        {
            return;
        }

        QuickLoginDialog.Open(menu.m_mainMenu.transform, () =>
        {
            // Re-read the address and clear the status at once, rather than waiting on the next poll.
            Status = 0;
            ServerName = null;
            QuickLoginView.RefreshSoon();
        });
    }

    /// <summary>
    /// Set by the client when it relaunches itself after an update. The game keeps no character in memory
    /// and reads it back from the save when it was last played. So when this is on and a quick login
    /// address exists, the game connects, waits for the character list and starts that same character
    /// without the player doing anything: a restart in the middle of play is invisible.
    /// </summary>
    private static bool AutoRequested =>
        Environment.GetCommandLineArgs().Any(a =>
            string.Equals(a, "-rdy-autologin", StringComparison.OrdinalIgnoreCase));

    internal static void TickAuto()
    {
        // This runs at most once per process, and only after a query has reported the server
        // online.
        if (_autoDone || Status != 1 || !AutoRequested || !HasAddress)
        {
            return;
        }

        FejdStartup menu = FejdStartup.instance;
        if (menu == null)
        {
            return;
        }

        // The flag is set before Join, so a Join that throws or fails is not retried every frame.
        _autoDone = true;
        Join();
        menu.StartCoroutine(PickCharacter(menu));
    }

    private static IEnumerator PickCharacter(FejdStartup menu)
    {
        // Unscaled time, so the 10 s limit holds whatever the time scale. If the character screen
        // never shows, the check after the pause gives up without starting.
        float until = Time.unscaledTime + 10f;
        while (menu != null && !menu.m_characterSelectScreen.activeInHierarchy && Time.unscaledTime < until)
        {
            yield return null;
        }

        // A short pause between the character list and OnCharacterStart.
        float at = Time.unscaledTime + 0.5f;
        while (Time.unscaledTime < at)
        {
            yield return null;
        }

        if (menu == null || !menu.m_characterSelectScreen.activeInHierarchy)
        {
            yield break;
        }

        Jotunn.Logger.LogInfo("Login automático: entrando com o último personagem.");
        menu.OnCharacterStart();
    }

    private static void Join()
    {
        FejdStartup menu = FejdStartup.instance;
        if (menu == null || !HasAddress)
        {
            return;
        }

        string pwd = Plugin.Settings?.LoginRapidoSenha?.Value;
        // An empty password leaves any ServerPassword already set untouched.
        if (!string.IsNullOrEmpty(pwd))
        {
            FejdStartup.ServerPassword = pwd;
        }

        Jotunn.Logger.LogInfo($"Login rápido: {Address}");
        menu.ProceedJoinRequest(new ServerJoinData(new ServerJoinDataDedicated(Address)));
    }

    /// <summary>
    /// Source Engine Query on UDP (game port + 1) which every Valheim dedicated server answers: a challenge
    /// request followed by the A2S_INFO, with the name taken from the reply. Sent from the background thread.
    /// Each receive waits at most 800 ms.
    /// </summary>
    /// <remarks>
    /// A reported failure: the dot stayed red and the label said "Offline" while the server was reachable,
    /// even though connecting worked. Running unknown is not the same as running down, so when no answer
    /// comes back it checks whether the dedicated server is running locally and reports online in that
    /// case. Checking a port held by another program proved nothing, but checking the dedicated server's
    /// own process does.
    /// </remarks>
    internal static void Query()
    {
        if (!HasAddress)
        {
            Status = 0;
            return;
        }

        try
        {
            // An address without a port, or with a non-numeric one, uses 2456. The query then goes
            // to 2457.
            string[] parts = Address.Split(':');
            string host = parts[0];
            int port = parts.Length > 1 && int.TryParse(parts[1], out int p) ? p : 2456;

            using UdpClient udp = new UdpClient();
            udp.Client.ReceiveTimeout = 800;
            udp.Connect(host, port + 1);

            // A2S_INFO request, then answer the challenge if one comes.
            byte[] request = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x54 }
                .Concat(Encoding.ASCII.GetBytes("Source Engine Query\0")).ToArray();
            udp.Send(request, request.Length);

            IPEndPoint any = null;
            byte[] reply = udp.Receive(ref any);
            // 0x41 is a challenge reply. Its four challenge bytes at offsets 5..8 are appended to
            // the original request and sent again.
            if (reply.Length >= 9 && reply[4] == 0x41)
            {
                byte[] withChallenge = request.Concat(reply.Skip(5).Take(4)).ToArray();
                udp.Send(withChallenge, withChallenge.Length);
                reply = udp.Receive(ref any);
            }

            // 0x49 is the info reply. Byte 5 is the protocol version and the server name starts at
            // byte 6, ending at the first zero. With no zero, the rest of the packet is taken.
            if (reply.Length > 6 && reply[4] == 0x49)
            {
                int end = Array.IndexOf(reply, (byte)0, 6);
                ServerName = Encoding.UTF8.GetString(reply, 6, (end < 0 ? reply.Length : end) - 6);
                Status = 1;
                return;
            }

            Status = LocalPortInUse() ? 1 : -1; // no answer, but the server process runs here
        }
        catch
        {
            // Timeouts, resolution errors and socket errors all end here and are judged the same
            // way as a missing reply.
            Status = LocalPortInUse() ? 1 : -1;
        }

        // A name from an earlier reply is kept. Otherwise the configured name is used, or the
        // address.
        if (Status == 1 && string.IsNullOrEmpty(ServerName))
        {
            ServerName = DisplayName;
        }
    }

    private static string DisplayName
    {
        get
        {
            string custom = Plugin.Settings?.LoginRapidoNome?.Value;
            return string.IsNullOrWhiteSpace(custom) ? Address : custom;
        }
    }

    /// <summary>
    /// Whether the dedicated server is running on this machine. Names the actual process rather than
    /// listening on the port: another program holding a busy room's port would otherwise read as the
    /// server being up.
    /// </summary>
    private static bool LocalPortInUse()
    {
        // Only a loopback address can point to a local process. Any other host counts as not
        // running.
        string host = Address.Split(':')[0];
        if (host != "127.0.0.1" && host != "localhost")
        {
            return false;
        }

        try
        {
            System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcessesByName("valheim_server");
            bool running = procs.Length > 0;
            foreach (var p in procs)
            {
                // The Process objects hold handles, so they are released right after counting.
                p.Dispose();
            }

            return running;
        }
        catch
        {
            return false;
        }
    }

    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.SetupGui))]
    private static class CreatePatch
    {
        private static void Postfix(FejdStartup __instance)
        {
            // Off unless the setting is explicitly true. Missing settings also leave the element
            // out.
            if (Plugin.Settings?.LoginRapido?.Value != true)
            {
                return;
            }

            try
            {
                // An error here only logs a warning instead of propagating out of SetupGui.
                Create(__instance);
            }
            catch (Exception e)
            {
                Jotunn.Logger.LogWarning($"Login rápido falhou ao ser criado: {e}");
            }
        }
    }
}

/// <summary>
/// The view on the quick login element. The points where it is drawn are recomputed every pass so it moves
/// with the window, like the rest of the mod's interface.
/// </summary>
internal sealed class QuickLoginView : MonoBehaviour, IPointerClickHandler
{
    public RectTransform Anchor;
    public Image Dot;
    public TMP_Text Name;

    private float _next;
    private System.Threading.Thread _thread;

    /// <summary>
    /// Static, so the dialog's callback reaches the view without a reference. A negative value
    /// means no request.
    /// </summary>
    private static float _refreshAt = -1f;

    internal static void RefreshSoon() => _refreshAt = 0f;

    public void OnPointerClick(PointerEventData e)
    {
        if (e.button == PointerEventData.InputButton.Right && !QuickLoginDialog.IsOpen)
        {
            QuickLogin.OpenDialog();
        }
    }

    private void Update()
    {
        if (Anchor != null)
        {
            // Top left corner placed 40 design pixels right of the START GAME button's top right corner,
            // scaled so the visual gap stays the same at every resolution.
            Vector3[] corners = new Vector3[4];
            Anchor.GetWorldCorners(corners);
            // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so index 2
            // is top right. At a canvas scale of 1.5 the offset is 60 world units.
            transform.position = corners[2] + new Vector3(40f * transform.lossyScale.x, 0f, 0f);
        }

        if (_refreshAt >= 0f)
        {
            // This makes the next check due now, though it still waits if a query thread is
            // running.
            _next = 0f;
            _refreshAt = -1f;
        }

        // Returning here also skips TickAuto, so auto login needs an address.
        if (!QuickLogin.HasAddress)
        {
            Dot.color = new Color(0.6f, 0.6f, 0.6f);
            Name.text = Texts.T("runas_ql_add");
            return;
        }

        if (Time.unscaledTime >= _next)
        {
            // Off the main thread: Receive blocks. The next attempt is scheduled only after a check has
            // finished, or a slow connection would stack attempts.
            if (_thread == null || !_thread.IsAlive)
            {
                // The 4 s interval counts from the start of a query. A query can take up to 1.6 s
                // when both receives time out.
                _next = Time.unscaledTime + 4f;
                _thread = new System.Threading.Thread(QuickLogin.Query) { IsBackground = true };
                _thread.Start();
            }
        }

        QuickLogin.TickAuto();

        switch (QuickLogin.Status)
        {
            case 1:
                Dot.color = new Color(0.3f, 0.85f, 0.35f);
                Name.text = QuickLogin.ServerName ?? "";
                break;
            case -1:
                Dot.color = new Color(0.85f, 0.25f, 0.25f);
                Name.text = Texts.T("runas_ql_offline");
                break;
            // While checking, the dot goes grey and the previous label text stays.
            default:
                Dot.color = new Color(0.6f, 0.6f, 0.6f);
                break;
        }
    }
}
