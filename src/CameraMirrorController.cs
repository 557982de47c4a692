/*
 * Keeps the camera holder switched on only on the client that has authority over this object.
 */
using Mirror;
using UnityEngine;

using UnityEngine.SceneManagement;
public class CameraMirrorController : NetworkBehaviour
{
    public GameObject cameraHolder;
    private bool puedeExistir;

    public override void OnStartAuthority()
    {
        puedeExistir = true;
        
        
    }
    private void Update()
    {
        
        // Outside the "Game" scene the holder's state is left as it is.
        if(SceneManager.GetActiveScene().name == "Game")
        {
            cameraHolder.SetActive(puedeExistir);
        }
        

    }
}
