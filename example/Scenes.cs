// The example's part of Unity: the engine's scene files are not part of the project, so each scene is built here
// from code when it loads, with its prefabs, and the inspector's values are set on the scripts' fields.
using System.Linq;
using System.Reflection;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public static class Scenes
{
    public static readonly string[] Tilemaps = { "SwampMap", "PlainMap", "DesertMap", "DarkPlainsMap", "SnowMap", "WaterMap", "Nature", "NatureNotCollider", "NatureNotColliderUp" };
    public static readonly string[] Biomes = { "PlainMap", "DesertMap", "DarkPlainsMap", "SnowMap", "SwampMap" };
    public static readonly string[] SettingsFields = { "size", "wrldName", "seed" };

    // Starts the program anew, as a launch does, on the Lobby scene.
    public static void Boot()
    {
        EngineLoop.Reset();
        NetworkServer.Shutdown();
        SteamAPI.Init();
        SceneManager.sceneLoaded -= Build;
        SceneManager.sceneLoaded += Build;
        SceneManager.LoadScene("Lobby");
    }

    private static void Build(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Lobby") BuildLobby();
        if (scene.name == "Game") BuildGame();
    }

    // What the inspector does: sets a script's field, private or not.
    public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);
    public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);
    private static FieldInfo Field(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    // The world settings screen, the network manager with the Steam lobby, and the loading panel.
    public static void BuildLobby()
    {
        WorldSettingManager settings = new GameObject("WorldSettings").AddComponent<WorldSettingManager>();
        foreach (string field in SettingsFields)
            Set(settings, field, Child(settings.gameObject, field).AddComponent<TMP_InputField>());

        var network = new GameObject("NetworkManager");
        Set(network.AddComponent<CustomNetworkManager>(), "GamePlayerPrefab", PlayerPrefab());
        network.AddComponent<SteamLobby>();

        GameObject panel = Child(new GameObject("Canvas"), "LoadPanel");
        panel.SetActive(false);
        panel.AddComponent<Animator>();
        Child(panel, "Slider").AddComponent<Slider>();
    }

    public static PlayerObjectController PlayerPrefab()
    {
        var player = new GameObject("Player");
        player.SetActive(false);
        player.AddComponent<Rigidbody2D>();
        GameObject playerModel = Child(player, "PlayerModel"), model = Child(playerModel, "model");
        GameObject pointer = Child(player, "Pointer"), cameraHolder = Child(player, "CameraHolder");
        player.AddComponent<NetworkAnimator>().animator = model.AddComponent<Animator>();

        PlayerMovementController movement = player.AddComponent<PlayerMovementController>();
        movement.PlayerModel = playerModel;
        Set(movement, "model", model);
        PlayerRotationController rotation = player.AddComponent<PlayerRotationController>();
        rotation.playerCam = cameraHolder.AddComponent<Camera>();
        Set(rotation, "pointer", pointer);
        player.AddComponent<CameraMirrorController>().cameraHolder = cameraHolder;
        return player.AddComponent<PlayerObjectController>();
    }

    // The grid of tilemaps, the spawn manager with its creature, and the world, owned by the host.
    public static void BuildGame()
    {
        var grid = new GameObject("Grid");
        Tilemap[] maps = Tilemaps.Select(name => Child(grid, name).AddComponent<Tilemap>()).ToArray();
        Tilemap nature = grid.transform.Find("Nature").GetComponent<Tilemap>();
        nature.gameObject.tag = "Obstacle";
        nature.gameObject.AddComponent<TilemapCollider2D>();

        SpawnManager spawnManager = new GameObject("SpawnManager").AddComponent<SpawnManager>();
        Set(spawnManager, "tilemaps", Biomes.Select(name => grid.transform.Find(name).GetComponent<Tilemap>()).ToArray());
        Set(spawnManager, "prefabsToSpawn", new[] { BeetlePrefab(Biomes) });

        var world = new GameObject("World");
        LazyFloodFill fill = world.AddComponent<LazyFloodFill>();
        for (int i = 0; i < maps.Length; i++) Set(fill, Tilemaps[i], maps[i]);
        fill.bordes = Tiles("bordes", 7);
        fill.nature = Tiles("nature", 8);
        fill.snowTreeAndRocks = Tiles("snowTreeAndRocks", 8);
        fill.plainTreeAndRocks = Tiles("plainTreeAndRocks", 5);
        fill.driedTreeAndRocks = Tiles("driedTreeAndRocks", 7);
        // The inspector's value: the script's default of 1 seeds a cell or two, so the map is one biome or only water.
        Set(fill, "indiceDeProb", 16);
        NetworkServer.Spawn(world, NetworkServer.localConnection);
    }

    public static GameObject BeetlePrefab(params string[] tilemapNames)
    {
        var beetle = new GameObject("RhinoBeetle");
        beetle.SetActive(false);
        Set(beetle.AddComponent<RhinoBeetle>(), "tilemapNames", tilemapNames.ToList());
        beetle.AddComponent<NetworkAnimator>().animator = beetle.AddComponent<Animator>();
        return beetle;
    }

    // The rhino beetles spawned in the scene, the prefab left out.
    public static RhinoBeetle[] Beetles() => SceneManager.GetActiveScene().GetRootGameObjects()
        .Select(g => g.GetComponent<RhinoBeetle>()).Where(b => b != null && b.gameObject.activeSelf).ToArray();

    // The tiles a tilemap holds.
    public static int TileCount(Tilemap map) => map.GetTilesBlock(map.cellBounds).Count(tile => tile != null);

    // Blank placeholder tiles, named after their array and index.
    private static TileBase[] Tiles(string name, int count) =>
        Enumerable.Range(0, count).Select(i => (TileBase)new Tile { name = $"{name}[{i}]" }).ToArray();
}
