// Stands in for the game's FejdStartup: the title screen (main menu, joining a server, choosing the character).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class FejdStartup : MonoBehaviour
{
    private static FejdStartup m_instance;

    public static FejdStartup instance => m_instance;

    /// <summary>The password used for the next server joined.</summary>
    public static string ServerPassword = "";

    public GameObject m_mainMenu;
    public GameObject m_menuList;
    public GameObject m_characterSelectScreen;
    public Button m_startButton;
    public Button m_quitButton;
    public TMP_Text m_serverText;

    /// <summary>The characters the player may start with, and the chosen one.</summary>
    public List<string> m_profiles = new List<string> { "Viking" };
    public int m_profileIndex;

    /// <summary>The server the game will join (null: a world of its own).</summary>
    public ServerJoinData m_queuedJoinServer;

    /// <summary>Set when the player started the chosen character: the game is entered with it.</summary>
    public bool m_characterStarted;
    public string m_startedProfile;
    public ServerJoinData m_startedJoinServer;

    public void Awake()
    {
        m_instance = this;
        SetupGui();
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    /// <summary>Builds the screens (once) and shows the main menu.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupGui()
    {
        if (m_mainMenu == null)
        {
            RectTransform main = GuiBuild.Rect("Menu", transform);
            GuiBuild.Stretch(main);
            m_mainMenu = main.gameObject;
            RectTransform list = GuiBuild.Rect("MenuList", main);
            GuiBuild.Place(list, new Vector2(0f, 0.5f), new Vector2(100f, 0f), new Vector2(260f, 200f));
            m_menuList = list.gameObject;
            // The start button calls OnStartGame through a listener saved with the menu, as the game's prefab has it.
            m_startButton = GuiBuild.Button("StartGame", list, "$menu_start", null);
            m_startButton.onClick.AddPersistentListener(this, nameof(OnStartGame));
            GuiBuild.PlaceTopLeft((RectTransform)m_startButton.transform, 0f, 0f, 260f, 40f);
            m_quitButton = GuiBuild.Button("Quit", list, "$menu_quit", OnQuit);
            GuiBuild.PlaceTopLeft((RectTransform)m_quitButton.transform, 0f, 50f, 260f, 40f);

            RectTransform select = GuiBuild.Rect("CharacterSelection", transform);
            GuiBuild.Stretch(select);
            m_characterSelectScreen = select.gameObject;
            m_serverText = GuiBuild.Text("ServerName", select, "", 18f);
            GuiBuild.Place(m_serverText.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, -40f), new Vector2(600f, 30f));
            Button start = GuiBuild.Button("Start", select, "$menu_start", OnCharacterStart);
            GuiBuild.Place((RectTransform)start.transform, new Vector2(0.5f, 0f), new Vector2(0f, 60f), new Vector2(200f, 40f));
            Button back = GuiBuild.Button("Back", select, "$menu_back", OnSelelectCharacterBack);
            GuiBuild.Place((RectTransform)back.transform, new Vector2(0f, 0f), new Vector2(40f, 60f), new Vector2(160f, 40f));
        }
        m_characterSelectScreen.SetActive(false);
        m_mainMenu.SetActive(true);
    }

    /// <summary>The start button: on to the character selection, for a world of the player's own.</summary>
    public void OnStartGame()
    {
        m_queuedJoinServer = null;
        ShowCharacterSelection();
    }

    /// <summary>Joins a server: it is remembered and the character selection opens, as once connected.</summary>
    public void ProceedJoinRequest(ServerJoinData data)
    {
        if (data == null || !data.IsValid()) return;
        m_queuedJoinServer = data;
        ShowCharacterSelection();
    }

    private void ShowCharacterSelection()
    {
        m_mainMenu.SetActive(false);
        m_characterSelectScreen.SetActive(true);
        m_serverText.text = m_queuedJoinServer != null ? m_queuedJoinServer.ToString() : "";
    }

    public void OnSelelectCharacterBack()
    {
        m_queuedJoinServer = null;
        m_characterSelectScreen.SetActive(false);
        m_mainMenu.SetActive(true);
    }

    /// <summary>Starts the chosen character (on the queued server, if any); the title screen closes.</summary>
    public void OnCharacterStart()
    {
        if (m_profiles.Count == 0) return;
        m_startedProfile = m_profiles[Mathf.Clamp(m_profileIndex, 0, m_profiles.Count - 1)];
        m_startedJoinServer = m_queuedJoinServer;
        m_characterStarted = true;
        m_characterSelectScreen.SetActive(false);
        m_mainMenu.SetActive(false);
    }

    public bool m_quitRequested;

    public void OnQuit()
    {
        m_quitRequested = true;
    }
}
