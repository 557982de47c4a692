// The start: dotnet run --project example -- SIZE NAME SEED. Plays one session in Unity's place and prints what
// happens: the world settings, the Steam lobby and its players, the loading screen, the world and its creatures,
// the host's player moving and aiming, the rhino beetles wandering, and the quit.
using System;
using System.IO;
using System.Linq;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

// Exactly three arguments are taken as size, name and seed, in the order of Scenes.SettingsFields;
// any other count falls back to all three defaults.
string[] values = args.Length == 3 ? args : new[] { "40", "newWorld", "1234" };
bool running = true;
// The game loop below ends only when Application.quitting is raised.
Application.quitting += () => running = false;
Scenes.Boot();

var settings = GameObject.Find("WorldSettings").GetComponent<WorldSettingManager>();
for (int i = 0; i < Scenes.SettingsFields.Length; i++) GameObject.Find(Scenes.SettingsFields[i]).GetComponent<TMP_InputField>().text = values[i];
settings.ObtenerTextoBotonSize();
settings.ObtenerTextoBotonName();
settings.ObtenerTextoBotonSeed();
Console.WriteLine($"Settings stored: MapSize={PlayerPrefs.GetString("MapSize", "")} MapName={PlayerPrefs.GetString("MapName", "")} MapSeed={PlayerPrefs.GetString("MapSeed", "")}");

// One frame first, so that Start runs on SteamLobby: it sets Instance and registers the lobby
// callback, and HostLobby needs both.
EngineLoop.Frame();
// The stub raises the lobby callback inside this call, so the host is started and CurrentLobbyID
// is set before the next line reads it.
SteamLobby.Instance.HostLobby();
var lobby = new CSteamID(SteamLobby.Instance.CurrentLobbyID);
SteamMatchmaking.JoinAsAnotherUser(lobby);
var manager = (CustomNetworkManager)NetworkManager.singleton;
// A player for a second client, with connection id 1, besides the host's local connection, which
// has id 0.
manager.OnServerAddPlayer(new NetworkConnectionToClient(1));
Console.WriteLine($"Lobby {lobby.m_SteamID}: " + string.Join(", ", Enumerable.Range(0, SteamMatchmaking.GetNumLobbyMembers(lobby)).Select(i => $"member {i} {(ulong)SteamMatchmaking.GetLobbyMemberByIndex(lobby, i)}")));
PrintPlayers();

manager.StartGame("Game");
Console.WriteLine($"Start pressed: load trigger {GameObject.Find("LoadPanel").GetComponent<Animator>().GetBool("load")}");
string scene = "Lobby";
int gameFrame = 0;
PlayerObjectController host = manager.GamePlayers[0];
while (running)
{
    EngineLoop.Frame();
    if (scene == "Lobby")
    {
        // Progress is printed every tenth frame, and once more on the frame the scene changes,
        // before the new name is printed.
        if (Time.frameCount % 10 == 0 || SceneManager.GetActiveScene().name != scene) Console.WriteLine($"Loading: slider {manager.loadingSlider.value:0.00}");
        // The assignment inside the string records the new scene, so every later frame takes the
        // game branch.
        if (SceneManager.GetActiveScene().name != scene) Console.WriteLine($"Scene: {scene = SceneManager.GetActiveScene().name}");
        continue;
    }
    // Counts frames since the Game scene became active, so the steps below are timed from there.
    gameFrame++;
    if (gameFrame == 1) PrintWorld();
    if (gameFrame == 2)
    {
        PrintPlayers();
        Console.WriteLine("Holding the right arrow, the mouse right of the host's player");
        Input.held.Add(KeyCode.RightArrow);
        // 300 pixels right of the screen's centre, which is 3 units right of the camera in the
        // stub's fixed mapping.
        Input.mousePosition = new Vector3(960 + 300, 540, 0);
    }
    if (gameFrame == 150)
    {
        Console.WriteLine($"Host's IsRunningRight while held: {host.GetComponent<NetworkAnimator>().animator.GetBool("IsRunningRight")}");
        Input.held.Clear();
    }
    if (gameFrame == 152) PrintPlayers();
    if (gameFrame == 200)
    {
        Console.WriteLine($"Host's IsRunningRight released: {host.GetComponent<NetworkAnimator>().animator.GetBool("IsRunningRight")}");
        PrintPlayers();
        Transform pointer = host.transform.Find("Pointer");
        float angle = pointer.rotation.eulerAngles.z;
        // eulerAngles.z lies in [0, 360); angles over 180 are shown as negative, so 350 prints as
        // -10.
        Console.WriteLine($"Host's pointer at {pointer.position}, angle {(angle > 180 ? angle - 360 : angle):0}; cursor visible: {Cursor.visible}");
        Console.WriteLine("Camera holders active: " + string.Join(", ", manager.GamePlayers.Select(p => $"player {p.NetworkPlayerIDNumber} {p.transform.Find("CameraHolder").gameObject.activeSelf}")));
    }
    // Beetles are printed at game frames 75, 225, 375 and 525, all before the quit at 600.
    if (gameFrame % 150 == 75) PrintBeetles();
    if (gameFrame == 600) manager.QuitGame();
}
Console.WriteLine("Quit");

void PrintPlayers()
{
    foreach (PlayerObjectController player in manager.GamePlayers)
        Console.WriteLine($"Player {player.NetworkPlayerIDNumber}: connection {player.NetworkConnectionID}, Steam id {player.NetworkPlayerSteamID}, owned {player.isOwned}, at {player.transform.position}, in {SceneManager.GetActiveScene().name}");
}

void PrintWorld()
{
    // The world file is looked for under Worlds in the data path, named after the world name
    // argument.
    string file = Path.Combine(Application.dataPath, "Worlds", values[1] + ".world");
    Console.WriteLine($"World file {file}, first row: {File.ReadLines(file).First()}");
    foreach (Tilemap map in GameObject.Find("Grid").GetComponentsInChildren<Tilemap>(true))
        Console.WriteLine($"  {map.name}: {Scenes.TileCount(map)} tiles");
    Console.WriteLine($"Creatures spawned: {Scenes.Beetles().Length}");
}

void PrintBeetles()
{
    RhinoBeetle[] beetles = Scenes.Beetles();
    for (int i = 0; i < Math.Min(3, beetles.Length); i++)
    {
        // biomes and currentBiomeIndex are read by reflection; the index picks the tilemap that
        // the beetle is walking.
        var biomes = Scenes.Get<System.Collections.Generic.List<Tilemap>>(beetles[i], "biomes");
        Tilemap biome = biomes[Scenes.Get<int>(beetles[i], "currentBiomeIndex")];
        Console.WriteLine($"  beetle {i + 1} in cell {biome.WorldToCell(beetles[i].transform.position)}, walking {biome.name}");
    }
}
