/*
 * Drives RhinoBeetle objects frame by frame on tilemaps built in code, and checks that they stay
 * on tiles, mirror themselves to face the way they walk, stop before an obstacle tile, and still
 * walk when one listed tilemap name is missing. NextCommonTests reaches NextCommon's SendSocket
 * and ProcessMessage through a small subclass. It sends messages over SteamNetworkingSockets
 * connections to check that each payload comes back with its channel.
 */
using System;
using System.Runtime.InteropServices;
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;

public class BeetleTests
{
    private readonly GameObject grid;

    /// <summary>
    /// xUnit makes a new instance for every test, so each test resets the engine loop, loads the
    /// Beetles scene and gets its own Grid parent for its tilemaps.
    /// </summary>
    public BeetleTests()
    {
        EngineLoop.Reset();
        SceneManager.LoadScene("Beetles");
        grid = new GameObject("Grid");
    }

    private Tilemap Map(string name, int width, int height)
    {
        // Fills cells with x from 0 to width-1 and y from 0 to height-1 at z 0; Map("Floor", 3, 3)
        // fills nine cells, and a width or height of 0 gives an empty tilemap.
        Tilemap map = Scenes.Child(grid, name).AddComponent<Tilemap>();
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++) map.SetTile(new Vector3Int(x, y, 0), new Tile());
        return map;
    }

    private static RhinoBeetle Beetle(Vector3 at, params string[] tilemapNames) =>
        UnityEngine.Object.Instantiate(Scenes.BeetlePrefab(tilemapNames), at, Quaternion.identity).GetComponent<RhinoBeetle>();

    /// <summary>
    /// Sets target and current direction alike and marks the beetle as moving, so the next frame
    /// starts from a known heading.
    /// </summary>
    private static void Head(RhinoBeetle beetle, Vector2 direction)
    {
        Scenes.Set(beetle, "targetDirection", direction);
        Scenes.Set(beetle, "currentDirection", direction);
        Scenes.Set(beetle, "isMoving", true);
    }

    [Fact]
    public void NeverStepsOntoAnEmptyCell()
    {
        Tilemap floor = Map("Floor", 3, 3);
        // (1.5, 1.5) lies in cell (1, 1), the middle of the 3 by 3 floor.
        RhinoBeetle beetle = Beetle(new Vector3(1.5f, 1.5f, 0), "Floor");
        Vector3 start = beetle.transform.position;
        for (int frame = 0; frame < 500; frame++)
        {
            Play.Frames(1);
            Assert.NotNull(floor.GetTile(floor.WorldToCell(beetle.transform.position)));
        }
        // A beetle that never moves would meet every check in the loop, so this one is needed as
        // well.
        Assert.NotEqual(start, beetle.transform.position);
    }

    [Fact]
    public void FacesTheWayItWalks()
    {
        Map("Floor", 20, 20);
        RhinoBeetle beetle = Beetle(new Vector3(10.5f, 10.5f, 0), "Floor");
        Play.Frames(1);
        Head(beetle, Vector2.left);
        Play.Frames(1);
        // Walking left shows the Right animation, mirrored by a negative x scale.
        Assert.Equal(-1f, beetle.transform.localScale.x);
        Assert.True(beetle.GetComponent<Animator>().GetBool("Right"));

        // Only the target changes here; the 15 frames give the current direction time to follow
        // before the scale is checked.
        Scenes.Set(beetle, "targetDirection", Vector2.right);
        Play.Frames(15);
        Assert.Equal(1f, beetle.transform.localScale.x);
    }

    [Fact]
    public void TurnsAtAnObstacle()
    {
        Map("Floor", 20, 20);
        Tilemap nature = Map("Nature", 0, 0);
        nature.gameObject.tag = "Obstacle";
        nature.gameObject.AddComponent<TilemapCollider2D>();
        // x = 11.8 lies in cell 11, 0.2 units short of cell 12, where the obstacle tile is put
        // later.
        RhinoBeetle beetle = Beetle(new Vector3(11.8f, 10.5f, 0), "Floor");
        Play.Frames(1);

        Head(beetle, Vector2.right);
        Play.Frames(1);
        Assert.True(Scenes.Get<bool>(beetle, "isMoving"));

        nature.SetTile(new Vector3Int(12, 10, 0), new Tile());
        // Head is called again so that the new tile at (12, 10) is the only difference from the
        // first check.
        Head(beetle, Vector2.right);
        Play.Frames(1);
        Assert.False(Scenes.Get<bool>(beetle, "isMoving"));
    }

    [Fact]
    public void AMissingTilemapIsLoggedAndTheOthersAreWalked()
    {
        Map("Floor", 20, 20);
        // Subscribed before the beetle is created, so errors from its creation and from the 100
        // frames are both collected.
        var errors = Play.Errors();
        RhinoBeetle beetle = Beetle(new Vector3(10.5f, 10.5f, 0), "Nowhere", "Floor");
        Vector3 start = beetle.transform.position;
        Play.Frames(100);
        Assert.Contains(errors, error => error.Contains("Nowhere"));
        Assert.NotEqual(start, beetle.transform.position);
    }
}

public class NextCommonTests
{
    private class Transport : NextCommon
    {
        public EResult Send(HSteamNetConnection conn, byte[] data, int channelId) => SendSocket(conn, data, channelId);
        public (byte[], int) Receive(IntPtr message) => ProcessMessage(message);
    }

    private static IntPtr ReceiveOne(HSteamNetConnection conn)
    {
        var messages = new IntPtr[1];
        Assert.Equal(1, SteamNetworkingSockets.ReceiveMessagesOnConnection(conn, messages, 1));
        return messages[0];
    }

    [Theory]
    [InlineData(Channels.Reliable, Constants.k_nSteamNetworkingSend_Reliable)]
    [InlineData(Channels.Unreliable, Constants.k_nSteamNetworkingSend_Unreliable)]
    public void APayloadComesBackWithItsChannel(int channel, int sendFlag)
    {
        SteamAPI.Init();
        var conn = new HSteamNetConnection(7);
        byte[] payload = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        Assert.Equal(EResult.k_EResultOK, new Transport().Send(conn, payload, channel));

        IntPtr message = ReceiveOne(conn);
        var wire = Marshal.PtrToStructure<SteamNetworkingMessage_t>(message);
        // The message is one byte longer than the 10-byte payload, yet Receive below returns
        // exactly the payload and the channel.
        Assert.Equal(11, wire.m_cbSize);
        Assert.Equal(sendFlag, wire.m_nFlags);
        (byte[] data, int received) = new Transport().Receive(message);
        // A fresh Transport read the message, so the channel comes from the message itself and not
        // from the sender's state.
        Assert.Equal(payload, data);
        Assert.Equal(channel, received);
    }

    [Fact]
    public void AnEmptyMessageComesBackEmptyOnTheReliableChannel()
    {
        SteamAPI.Init();
        var conn = new HSteamNetConnection(8);
        // Sent directly with the unreliable flag and no data, without SendSocket; reading it must
        // still report the Reliable channel.
        SteamNetworkingSockets.SendMessageToConnection(conn, IntPtr.Zero, 0, Constants.k_nSteamNetworkingSend_Unreliable, out _);
        (byte[] data, int channel) = new Transport().Receive(ReceiveOne(conn));
        Assert.Empty(data);
        Assert.Equal(Channels.Reliable, channel);
    }
}
