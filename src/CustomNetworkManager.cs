/*
 * Extends Mirror's network manager for a Steam lobby. While the active scene is "Lobby", each
 * connecting client gets a player object tagged with its connection ID, a sequence number and the
 * Steam ID of the matching lobby member. StartGame shows a loading panel, and the LoadAsync
 * coroutine fills its slider over a fixed time before the server moves clients to the requested
 * scene.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CustomNetworkManager : NetworkManager
{
    [SerializeField] private PlayerObjectController GamePlayerPrefab;
    public List<PlayerObjectController> GamePlayers {get;} = new List<PlayerObjectController>();
    public Slider loadingSlider;
    private float loadProgress = 0f;
    /// <summary>
    /// Outside the "Lobby" scene nothing is spawned for the connection. The current GamePlayers
    /// count is used as the next index: with two entries listed, the new player gets ID number 3
    /// and the Steam ID of lobby member 2.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        if (SceneManager.GetActiveScene().name == "Lobby"){
        PlayerObjectController GamePlayerInstance =  Instantiate(GamePlayerPrefab);

        GamePlayerInstance.NetworkConnectionID = conn.connectionId;
        GamePlayerInstance.NetworkPlayerIDNumber = GamePlayers.Count + 1;
        GamePlayerInstance.NetworkPlayerSteamID = 
        (ulong)SteamMatchmaking.GetLobbyMemberByIndex(new CSteamID(SteamLobby.Instance.CurrentLobbyID),GamePlayers.Count);

        NetworkServer.AddPlayerForConnection(conn,GamePlayerInstance.gameObject);
        }
    }
    public void StartGame(string sceneName)
    {
        // Needs an object named "Canvas" with a direct child "LoadPanel" holding a Slider and an
        // Animator. loadingSlider is replaced here, so LoadAsync drives this panel's bar.
        GameObject c = GameObject.Find("Canvas").transform.Find("LoadPanel").gameObject;
        
        
        c.SetActive(true);
        loadingSlider = c.GetComponentInChildren<Slider>();
        Animator animator = c.GetComponentInChildren<Animator>();

       
        animator.SetTrigger("load");

        // Iniciar la carga asíncrona de la escena
        StartCoroutine(LoadAsync(sceneName, 1));
    }
    public void QuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Progress is elapsed time over loadTime, not real loading: with loadTime 1, a frame 0.25 s
    /// after the start sets the slider to 0.25. The scene changes only after the full time has
    /// passed and the bar is set to 1.
    /// </summary>
    public IEnumerator LoadAsync(string sceneName, float loadTime)
    {
        if (loadingSlider != null)
        {
            loadingSlider.gameObject.SetActive(true);
        }

        float startTime = Time.time;
        float endTime = startTime + loadTime;


        // Simular progreso de carga
        while (Time.time < endTime)
        {
            // Calcular el progreso proporcional al tiempo transcurrido
            float progress = Mathf.Clamp01((Time.time - startTime) / loadTime);
            
            if (loadingSlider != null)
            {
                loadingSlider.value = progress;
                // Forces the layout rebuild so the new value shows in this frame.
                Canvas.ForceUpdateCanvases();
            }

            yield return null; // Esperar al siguiente frame
        }

        // Asegurarnos de que se respete el tiempo de carga completo
        float remainingTime = endTime - Time.time;
        if (remainingTime > 0)
        {
            yield return new WaitForSeconds(remainingTime);
        }

        // Completar la barra
        if (loadingSlider != null)
        {
            loadingSlider.value = 1f;
            Canvas.ForceUpdateCanvases();
        }

        // Finalizar el cambio de escena
        ServerChangeScene(sceneName);
        
    }
}
