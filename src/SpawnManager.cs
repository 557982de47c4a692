/*
 * Fills tilemaps with networked prefabs chosen at random. An owned instance sends a command to the
 * server. The server then runs a ClientRpc, and only where isServer is true does the code walk
 * each tilemap's cells and spawn objects.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SpawnManager : NetworkBehaviour
{
    [SerializeField]
    private Tilemap[] tilemaps;

    [SerializeField]
    private GameObject[] prefabsToSpawn;

    [SerializeField, Range(0f, 1f)]
    private float spawnProbability = 0.5f;

    private void Start()
    {
        // Only the owned instance sends the command, so one request comes from the player who owns
        // this object.
        if (isOwned)
        {
            CmdSpawnObjects();
        }
        Debug.Log("isOwned "+ isOwned);
    }

    [Command]
    public void CmdSpawnObjects()
    {
        Debug.Log("Cmd");
        RcpSpawnObjects();
    }

    [ClientRpc]
    public void RcpSpawnObjects()
    {
        Debug.Log("Rcp");

        // The RPC runs on the clients, so this check keeps a host's client side from spawning
        // anything unless it is also the server.
        if (isServer && prefabsToSpawn != null && tilemaps != null)
        {
            foreach (Tilemap tilemap in tilemaps)
            {
                BoundsInt bounds = tilemap.cellBounds;

                // Cells run from bounds.x up to bounds.x + size.x - 1, and the same for y. Only
                // layer z = 0 is checked.
                for (int x = bounds.x; x < bounds.x + bounds.size.x; x++)
                {
                    for (int y = bounds.y; y < bounds.y + bounds.size.y; y++)
                    {
                        Vector3Int tilePosition = new Vector3Int(x, y, 0);
                        Vector3 worldPosition = tilemap.GetCellCenterWorld(tilePosition);

                        // Each painted cell is tested on its own. With spawnProbability at 0.5,
                        // about half the painted cells get an object.
                        if (tilemap.GetTile(tilePosition) != null && Random.value < spawnProbability)
                        {
                            // The integer Random.Range excludes its upper bound, so each prefab in
                            // the array has an equal chance.
                            NetworkServer.Spawn(Instantiate(
                                prefabsToSpawn[Random.Range(0, prefabsToSpawn.Length)],
                                worldPosition,
                                Quaternion.identity));
                        }
                    }
                }
            }
        }
    }
}
