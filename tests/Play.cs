using System;
using System.Collections.Generic;
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's state is one per process, as in the game: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the game through the example's scenes, as the example does.
public static class Play
{
    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.Frame();
    }

    public static void Settings(string size, string name, string seed)
    {
        PlayerPrefs.SetString("MapSize", size);
        PlayerPrefs.SetString("MapName", name);
        PlayerPrefs.SetString("MapSeed", seed);
    }

    // The host opens the lobby, a second Steam user joins it and its client connects.
    public static CustomNetworkManager Hosted()
    {
        Settings("40", "test", "1234");
        Scenes.Boot();
        Frames(1);
        SteamLobby.Instance.HostLobby();
        SteamMatchmaking.JoinAsAnotherUser(new CSteamID(SteamLobby.Instance.CurrentLobbyID));
        var manager = (CustomNetworkManager)NetworkManager.singleton;
        manager.OnServerAddPlayer(new NetworkConnectionToClient(1));
        return manager;
    }

    // Hosted, then Start pressed; returns after the first frame of the Game scene.
    public static CustomNetworkManager InGame()
    {
        CustomNetworkManager manager = Hosted();
        manager.StartGame("Game");
        while (SceneManager.GetActiveScene().name != "Game") Frames(1);
        Frames(1);
        return manager;
    }

    public static List<string> Errors()
    {
        var errors = new List<string>();
        Application.logMessageReceived += (condition, stackTrace, type) => { if (type == LogType.Error) errors.Add(condition); };
        return errors;
    }

    public static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(((Vector2)(expected - actual)).magnitude < 1e-4f, $"expected {expected}, got {actual}");
}
