/*
 * Plays the lobby, world generation and in-game players through the Play helpers, one test at a
 * time. LobbyTests checks that each WorldSettingManager button writes its input field to
 * PlayerPrefs, how CustomNetworkManager numbers lobby players and keeps them into the Game scene,
 * and what StartGame and QuitGame do. WorldTests puts size, name and seed in PlayerPrefs, loads
 * the Game scene and reads the world file written on its first frame, checking repeatability, the
 * file's shape, the biome tilemaps and where beetles spawn. PlayerTests starts a two-player game
 * in which only the host's copy follows keys and mouse.
 */
using System;
using System.IO;
using System.Linq;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    [Fact]
    public void EachSettingsButtonStoresItsOwnField()
    {
        Scenes.Boot();
        var settings = GameObject.Find("WorldSettings").GetComponent<WorldSettingManager>();
        GameObject.Find("size").GetComponent<TMP_InputField>().text = "25";
        GameObject.Find("wrldName").GetComponent<TMP_InputField>().text = "island";
        GameObject.Find("seed").GetComponent<TMP_InputField>().text = "42";
        // Preset so the next check shows that the size button writes MapSize and leaves MapName
        // alone.
        PlayerPrefs.SetString("MapName", "before");

        settings.ObtenerTextoBotonSize();
        Assert.Equal("25", PlayerPrefs.GetString("MapSize", ""));
        Assert.Equal("before", PlayerPrefs.GetString("MapName", ""));
        settings.ObtenerTextoBotonName();
        settings.ObtenerTextoBotonSeed();
        Assert.Equal("island", PlayerPrefs.GetString("MapName", ""));
        Assert.Equal("42", PlayerPrefs.GetString("MapSeed", ""));
    }

    [Fact]
    public void SettingsScreenWithoutItsSizeFieldLogsAnError()
    {
        EngineLoop.Reset();
        SceneManager.LoadScene("Blank");
        // The Blank scene has no size input field beside this lone manager, and exactly one error
        // is expected after a frame.
        new GameObject("WorldSettings").AddComponent<WorldSettingManager>();
        var errors = Play.Errors();
        Play.Frames(1);
        Assert.Single(errors);
    }

    [Fact]
    public void PlayersAreNumberedWithTheirLobbyMembersAndLiveOnInTheGame()
    {
        CustomNetworkManager manager = Play.Hosted();
        var lobby = new CSteamID(SteamLobby.Instance.CurrentLobbyID);
        // The host has connection 0 and the joined user connection 1; player numbers are one more
        // than those, and Steam IDs follow the lobby member order.
        Assert.Equal(new[] { 0, 1 }, manager.GamePlayers.Select(p => p.NetworkConnectionID));
        Assert.Equal(new[] { 1, 2 }, manager.GamePlayers.Select(p => p.NetworkPlayerIDNumber));
        Assert.Equal(new[] { 0, 1 }.Select(i => (ulong)SteamMatchmaking.GetLobbyMemberByIndex(lobby, i)), manager.GamePlayers.Select(p => p.NetworkPlayerSteamID));
        Assert.NotEqual(manager.GamePlayers[0].NetworkPlayerSteamID, manager.GamePlayers[1].NetworkPlayerSteamID);

        manager.StartGame("Game");
        while (SceneManager.GetActiveScene().name != "Game") Play.Frames(1);
        // A further connection after the scene change must not add a third player: the count stays
        // 2, and the two lobby players are the Game scene's root objects carrying
        // PlayerObjectController.
        manager.OnServerAddPlayer(new NetworkConnectionToClient(2));
        var roots = SceneManager.GetActiveScene().GetRootGameObjects();
        Assert.Equal(manager.GamePlayers.Select(p => p.gameObject), roots.Where(g => g.GetComponent<PlayerObjectController>() != null));
        Assert.Equal(2, manager.GamePlayers.Count);
    }

    [Fact]
    public void StartGameFillsTheSliderOverASecondThenChangesTheScene()
    {
        Scenes.Boot();
        var manager = (CustomNetworkManager)NetworkManager.singleton;
        manager.StartGame("Game");
        GameObject panel = GameObject.Find("LoadPanel");
        Assert.True(panel.GetComponent<Animator>().GetBool("load"));

        int frames = 0;
        for (; SceneManager.GetActiveScene().name == "Lobby"; frames++)
        {
            Play.Frames(1);
            // Frames are 0.02 s, as the player test below relies on, so the one-second fill takes
            // about 50 frames; around frame 25 the slider should read about 0.5, and the scene
            // changes after 49 to 52 frames.
            if (frames == 25) Assert.InRange(manager.loadingSlider.value, 0.4f, 0.6f);
        }
        Assert.InRange(frames, 49, 52);
        Assert.Equal(1f, manager.loadingSlider.value);
        // The NetworkManager object survives the scene change, while the lobby Canvas does not.
        Assert.NotNull(GameObject.Find("NetworkManager"));
        Assert.Null(GameObject.Find("Canvas"));
    }

    [Fact]
    public void StartGameWithoutASliderStillChangesTheScene()
    {
        Scenes.Boot();
        // Detaching the Slider from LoadPanel leaves StartGame no slider to fill.
        GameObject.Find("Canvas").transform.Find("LoadPanel").Find("Slider").SetParent(null);
        ((CustomNetworkManager)NetworkManager.singleton).StartGame("Game");
        Play.Frames(60);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void QuitGameQuitsTheApplication()
    {
        Scenes.Boot();
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        ((CustomNetworkManager)NetworkManager.singleton).QuitGame();
        Application.quitting -= onQuit;
        Assert.True(quit);
    }
}

public class WorldTests
{
    // The Game scene with its world awake, before its first frame.
    private static LazyFloodFill NewWorld(string size, string name, string seed)
    {
        Play.Settings(size, name, seed);
        Scenes.Boot();
        SceneManager.LoadScene("Game");
        return GameObject.Find("World").GetComponent<LazyFloodFill>();
    }

    /// <summary>
    /// For example, the name "seeded" gives Worlds/seeded.world under Application.dataPath.
    /// </summary>
    private static string WorldFile(string name) => Path.Combine(Application.dataPath, "Worlds", name + ".world");

    private static string World(string size, string name, string seed)
    {
        NewWorld(size, name, seed);
        Play.Frames(1);
        return File.ReadAllText(WorldFile(name));
    }

    [Fact]
    public void TheSameSeedMakesTheSameWorld()
    {
        string first = World("30", "seeded", "7");
        // All three runs share one name, so each overwrites the same file; only the seed differs
        // between the second run and the third.
        Assert.Equal(first, World("30", "seeded", "7"));
        Assert.NotEqual(first, World("30", "seeded", "8"));
    }

    [Fact]
    public void EachCellIsPaintedOnItsBiomesTilemap()
    {
        // Rows are split on newlines and values on commas, so a size of 30 gives 30 rows of 30
        // integers, each from 0 to 6.
        int[][] cells = World("30", "painted", "7").Split('\n').Select(row => row.Split(',').Select(int.Parse).ToArray()).ToArray();
        Assert.Equal(30, cells.Length);
        Assert.All(cells, row => Assert.Equal(30, row.Length));
        Assert.All(cells.SelectMany(row => row), value => Assert.InRange(value, 0, 6));

        LazyFloodFill fill = GameObject.Find("World").GetComponent<LazyFloodFill>();
        Transform grid = GameObject.Find("Grid").transform;
        foreach ((int biome, string map) in new[] { (3, "DesertMap"), (4, "SnowMap") })
        {
            Assert.Contains(biome, cells.SelectMany(row => row));
            // Row index i is used as the x coordinate and j as y; every biome 3 cell must hold, on
            // DesertMap, the very tile object fill.bordes[3], and likewise biome 4 on SnowMap.
            for (int i = 0; i < 30; i++)
                for (int j = 0; j < 30; j++)
                    if (cells[i][j] == biome) Assert.Same(fill.bordes[biome], grid.Find(map).GetComponent<Tilemap>().GetTile(new Vector3Int(i, j, 0)));
        }
    }

    [Fact]
    public void CmdEnviarDatosDelMapaHandsTheSettingsToTheWorld()
    {
        LazyFloodFill world = NewWorld("30", "fromPrefs", "7");
        // Called before the first frame, the handed size 12 and seed 99 must win over the 30 and 7
        // from PlayerPrefs: the file "handed" gets 12 lines.
        world.CmdEnviarDatosDelMapa(12, "handed", 99);
        Play.Frames(1);
        Assert.Equal(12, File.ReadAllLines(WorldFile("handed")).Length);
        Assert.Equal(99, world.seed);
    }

    [Fact]
    public void TheScriptsDefaultIndexSpreadsTheSeedCells()
    {
        LazyFloodFill world = NewWorld("30", "spread", "7");
        Scenes.Set(world, "indiceDeProb", 1);
        Play.Frames(1);
        // More than 450 of the 900 cells (30 * 30 / 2) must be non-zero once indiceDeProb is 1.
        Assert.True(File.ReadAllText(WorldFile("spread")).Split('\n', ',').Count(cell => cell != "0") > 30 * 30 / 2);
    }

    [Fact]
    public void OnlyTheServerSpawnsCreaturesOnAboutHalfTheFilledCellsAtTheirCentres()
    {
        Play.Hosted();
        SceneManager.LoadScene("Game");
        Play.Frames(1);
        Tilemap[] Maps() => Scenes.Biomes.Select(name => GameObject.Find(name).GetComponent<Tilemap>()).ToArray();
        int Filled() => Maps().Sum(Scenes.TileCount);
        Tilemap[] maps = Maps();
        int filled = Filled();
        RhinoBeetle[] beetles = Scenes.Beetles();
        // Beetles are counted against all filled cells of the biome tilemaps; with 1000 filled
        // cells the count must lie between 400 and 600.
        Assert.InRange(beetles.Length, filled * 0.4, filled * 0.6);
        foreach (RhinoBeetle beetle in beetles)
        {
            Vector3Int cell = maps[0].WorldToCell(beetle.transform.position);
            // Each beetle must sit exactly on a cell centre, and at least one biome tilemap must
            // hold a tile in that cell.
            Assert.Equal(maps[0].GetCellCenterWorld(cell), beetle.transform.position);
            Assert.Contains(maps, map => map.GetTile(cell) != null);
        }

        SceneManager.LoadScene("Game");
        // Called straight after the reload, before any frame has run, the spawn call must leave no
        // beetles.
        GameObject.Find("SpawnManager").GetComponent<SpawnManager>().CmdSpawnObjects();
        Assert.Empty(Scenes.Beetles());

        // Where the server is not active, as on a client, the spawn call that the drawn world makes spawns nothing.
        NetworkServer.Shutdown();
        Play.Frames(1);
        // The world is drawn on this frame, so the empty beetle list is not explained by an empty
        // world.
        Assert.NotEqual(0, Filled());
        Assert.Empty(Scenes.Beetles());
    }
}

public class PlayerTests
{
    [Fact]
    public void TheOwnerMovesWithTheKeysAndTheOtherCopyStaysAtItsSpawnPoint()
    {
        CustomNetworkManager manager = Play.InGame();
        PlayerObjectController host = manager.GamePlayers[0], other = manager.GamePlayers[1];
        Assert.True(host.transform.Find("PlayerModel").gameObject.activeSelf);
        Vector3 start = host.transform.position;

        Input.held.Add(KeyCode.RightArrow);
        Play.Frames(20);
        // Two units a second, for twenty steps of 0.02 s.
        Play.Near(start + new Vector3(0.8f, 0, 0), host.transform.position);
        Assert.True(host.GetComponent<NetworkAnimator>().animator.GetBool("IsRunningRight"));

        Input.held.Clear();
        // One frame lets the movement stop before the position is taken; the ten frames after it
        // must not move it.
        Play.Frames(1);
        Vector3 stop = host.transform.position;
        Play.Frames(10);
        Assert.Equal(stop, host.transform.position);
        Assert.False(host.GetComponent<NetworkAnimator>().animator.GetBool("IsRunningRight"));
        // The other player's copy stays at its puntoMov value, taken with z 0.
        Assert.Equal((Vector3)Scenes.Get<Vector2>(other.GetComponent<PlayerMovementController>(), "puntoMov"), other.transform.position);
    }

    [Fact]
    public void ThePointerSitsNormaUnitsTowardTheMouse()
    {
        CustomNetworkManager manager = Play.InGame();
        Transform host = manager.GamePlayers[0].transform, pointer = host.Find("Pointer");

        // 500 pixels right of (960, 540) must put the pointer 3 units right of the host, turned
        // 270 degrees about z; 200 pixels up below also gives 3 units, so the distance does not
        // follow the mouse's.
        Input.mousePosition = new Vector3(960 + 500, 540, 0);
        Play.Frames(1);
        Play.Near(host.position + new Vector3(3, 0, 0), pointer.position);
        Assert.Equal(270f, pointer.rotation.eulerAngles.z, 3);

        Input.mousePosition = new Vector3(960, 540 + 200, 0);
        Play.Frames(1);
        Play.Near(host.position + new Vector3(0, 3, 0), pointer.position);
        Assert.Equal(0f, pointer.rotation.z, 4);

        Input.mousePosition = new Vector3(960, 540, 0);
        Play.Frames(1);
        // With the mouse exactly on (960, 540), the pointer stays where the previous frame left
        // it, above the host.
        Play.Near(host.position + new Vector3(0, 3, 0), pointer.position);
        Assert.False(Cursor.visible);
        Assert.False(manager.GamePlayers[1].transform.Find("Pointer").gameObject.activeSelf);
    }

    [Fact]
    public void OnlyTheOwnersCameraHolderIsActiveInTheGame()
    {
        CustomNetworkManager manager = Play.InGame();
        // Only the first player, the host's own copy, has its CameraHolder active.
        Assert.Equal(new[] { true, false }, manager.GamePlayers.Select(p => p.transform.Find("CameraHolder").gameObject.activeSelf));
    }
}
