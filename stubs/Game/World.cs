// Stands in for the game's start (the game scene and the BepInEx chain loader): builds the world, loads the mod's
// plugins and raises the game's start-up moments in order. The program and the tests start from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class World
{
    /// <summary>A line of the game's log.</summary>
    public record LogEntry(LogType Type, string Text, string StackTrace)
    {
        public override string ToString() => "[" + Type + "] " + Text;
    }

    /// <summary>The world of this process (the mod patches global state, so there is one).</summary>
    public static World Current { get; private set; }

    /// <summary>Every line logged since the start, oldest first.</summary>
    public readonly List<LogEntry> Log = new List<LogEntry>();

    /// <summary>The vanilla prefabs read from the data file, by section ("items", "pieces", …).</summary>
    public Dictionary<string, List<GameObject>> Vanilla;

    public ZNet ZNet;
    public ZNetScene Scene;
    public ObjectDB ObjectDB;
    public GameObject PlayerPrefab;
    public Player Player;
    public GameObject Gui;
    public readonly List<BaseUnityPlugin> Plugins = new List<BaseUnityPlugin>();

    // The game's objects made by Build, woken by RaiseStartMoments in the game's order.
    private readonly List<GameObject> _scene = new List<GameObject>();

    /// <summary>
    /// Starts the world once per process, in the current directory (BepInEx/config goes there): the game's objects,
    /// then the mod's plugins as BepInEx loads them, then the game's start-up moments. Later calls return it.
    /// </summary>
    public static World Start(string modAssembly = "RunasDeYggdrasil")
    {
        if (Current != null) return Current;
        var world = Current = new World();
        Application.logMessageReceived += (text, stack, type) => world.Log.Add(new LogEntry(type, text, stack));
        world.Build();
        world.LoadPlugins(Assembly.Load(modAssembly));
        world.RaiseStartMoments();
        world.RegisterVerbs();
        return world;
    }

    /// <summary>The engine loop, the server, the prefabs and item database from the data file, the GUI.</summary>
    private void Build()
    {
        // The game runs as a client with a graphics device (nothing is drawn here), not as a headless server.
        SystemInfo.SetGraphicsDevice(UnityEngine.Rendering.GraphicsDeviceType.Vulkan);
        EngineLoop.Frame();
        var holder = new GameObject("_VanillaPrefabs");
        holder.SetActive(false);
        var effects = new List<StatusEffect>();
        Vanilla = VanillaData.Load(Path.Combine(AppContext.BaseDirectory, "vanilla.json"), holder.transform, effects, out List<Recipe> recipes);
        PlayerPrefab = MakePlayerPrefab(holder.transform);
        // Each creature's body animator under "Visual", as the player's.
        foreach (GameObject creature in Vanilla["creatures"])
            new GameObject("Visual", typeof(Animator)).transform.SetParent(creature.transform, false);

        ZNet = Make<ZNet>("_NetworkManager");
        Scene = Make<ZNetScene>("_NetScene");
        Scene.m_prefabs.AddRange(new[] { "items", "stations", "pieces", "creatures" }.SelectMany(s => Vanilla[s]));
        Scene.m_prefabs.Add(PlayerPrefab);
        ObjectDB = Make<ObjectDB>("_GameMain");
        ObjectDB.m_items.AddRange(Vanilla["items"]);
        ObjectDB.m_recipes.AddRange(recipes);
        ObjectDB.m_StatusEffects.AddRange(effects);
        Make<ZoneSystem>("_ZoneSystem");
        Make<EnvMan>("_EnvMan");
        new WorldGenerator();
        Make<Game>("_Game");
        Make<GameCamera>("_GameCamera");
        Make<AudioMan>("_AudioMan");
        Make<CameraEffects>("_CameraEffects");

        Gui = new GameObject("GUI", typeof(RectTransform));
        Gui.SetActive(false);
        Gui.AddComponent<Canvas>();
        _scene.Add(Gui);
        foreach (Type type in new[] { typeof(Hud), typeof(InventoryGui), typeof(MessageHud), typeof(DamageText),
                     typeof(EnemyHud), typeof(Chat), typeof(Console), typeof(Minimap), typeof(BuildUi) })
        {
            var go = new GameObject(type.Name, typeof(RectTransform));
            go.transform.SetParent(Gui.transform, false);
            GuiBuild.Stretch((RectTransform)go.transform); // the game's GUI objects fill the screen
            go.AddComponent(type);
        }
        // The title screen, hidden until the verb menu brings it up (it wakes then, after the plugin's patches).
        TitleScreen = new GameObject(nameof(FejdStartup), typeof(RectTransform));
        TitleScreen.transform.SetParent(Gui.transform, false);
        GuiBuild.Stretch((RectTransform)TitleScreen.transform);
        TitleScreen.SetActive(false);
        TitleScreen.AddComponent<FejdStartup>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>An inactive scene object with the component: it wakes when RaiseStartMoments activates it.</summary>
    private T Make<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        _scene.Add(go);
        return go.AddComponent<T>();
    }

    /// <summary>The player's prefab: the player with its rigid body and looks, a body of a blank mesh and its animator under "Visual".</summary>
    private static GameObject MakePlayerPrefab(Transform holder)
    {
        var go = new GameObject("Player");
        go.transform.SetParent(holder, false);
        var visual = new GameObject("Visual");
        visual.transform.SetParent(go.transform, false);
        // The body's animator, whose events move the attacks along at its speed.
        visual.AddComponent<Animator>();
        visual.AddComponent<CharacterAnimEvent>();
        var body = new GameObject("body");
        body.transform.SetParent(visual.transform, false);
        SkinnedMeshRenderer skin = body.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = new Mesh { name = "body" };
        skin.sharedMaterial = new Material(Shader.Find("Standard")) { name = "PlayerSkin" };
        go.AddComponent<ZNetView>();
        // The body the game moves the player by (as heavy as a body-less character counts).
        go.AddComponent<Rigidbody>().mass = 50f;
        go.AddComponent<Player>();
        go.AddComponent<PlayerController>();
        VisEquipment vis = go.AddComponent<VisEquipment>();
        vis.m_isPlayer = true;
        vis.m_visual = visual;
        vis.m_bodyModel = skin;
        return go;
    }

    /// <summary>
    /// As BepInEx does: each BaseUnityPlugin type with [BepInPlugin] is listed in Chainloader.PluginInfos and
    /// added to the loader's object, which runs its Awake.
    /// </summary>
    private void LoadPlugins(Assembly assembly)
    {
        var manager = new GameObject("BepInEx_Manager");
        foreach (Type type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
        {
            var metadata = type.GetCustomAttribute<BepInPlugin>();
            if (metadata == null) continue;
            var info = new PluginInfo { Metadata = metadata, Location = assembly.Location };
            Chainloader.PluginInfos[metadata.GUID] = info;
            info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            Plugins.Add(info.Instance);
        }
    }

    /// <summary>
    /// The game's moments in its order: the network (the mod's RPCs join its routed RPCs), the scene's prefabs
    /// (ZNetScene.Awake), the item database (ObjectDB.Awake), the "vanilla prefabs available" moment (the mod's
    /// content goes into both and into the piece tables), the rest of the scene and its GUI (Hud.Awake,
    /// InventoryGui.Awake…), the first frame (Game.Start), then the local player (Player.Awake, Player.OnSpawned).
    /// </summary>
    private void RaiseStartMoments()
    {
        ZNet.gameObject.SetActive(true);
        NetworkManager.Instance.RegisterRPCs();
        Scene.gameObject.SetActive(true);
        ObjectDB.gameObject.SetActive(true);
        PrefabManager.Instance.VanillaPrefabsAvailable();
        foreach (GameObject go in _scene) go.SetActive(true);
        EngineLoop.Frame();
        SpawnPlayer();
        EngineLoop.Frame();
    }

    /// <summary>The local player comes into the world (Player.Awake, Player.OnSpawned), as at the start and after death.</summary>
    private void SpawnPlayer()
    {
        Player = Scene.CreateObject("Player", Vector3.zero, Quaternion.identity).GetComponent<Player>();
        Player.OnSpawned();
    }

    /// <summary>After death, as the game respawns: the dead player's object goes and a new player spawns.</summary>
    public void Respawn()
    {
        GameObject dead = Player != null ? Player.gameObject : null;
        SpawnPlayer();
        if (dead != null) Scene.Destroy(dead);
        EngineLoop.Frame();
    }
}
