using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;
public class PlayerRotationController : NetworkBehaviour
{
    // camaraAPuntar toma la cámara del jugador correspondiente
    // para saber dónde está y así poder aplicar el movimiento a partir de
    // su posición
    public Camera playerCam;

    [SerializeField] private GameObject pointer;

    // Donde va a estar el cursor siempre afectado por la cámara
    private Vector2 mousePos;
    // Posicion del mouse relativa a la posición del jugador
    private Vector2 mousePosRelativeToPlayer;
    // Posición del jugador en el mundo
    private Vector2 playerPos;
    // Determina la norma del vector de dirección
    [SerializeField] private int norma = 3;
    // Determina el ángulo de rotación del punter
    private float mouseAngle;

    private void Update()
    {
        // Only the owner aims; other copies just hide their pointer every frame.
        if (isOwned)
        {
            if (SceneManager.GetActiveScene().name == "Game")
            {
                // Hidden every frame in Game, shown only when Escape is held outside it.
                Cursor.visible = false;
            }
            else if (Input.GetKey(KeyCode.Escape))
            {
                Cursor.visible = true;

            }

            // Movimiento del pointer (código del profe + algún cambio por si acaso)
            mousePos = playerCam.ScreenToWorldPoint(Input.mousePosition);
            playerPos = transform.position;

            mousePosRelativeToPlayer = mousePos - playerPos;

            DirectionChanged();
        }

        if (!isOwned)
        {
            pointer.SetActive(false);
        }
    }

    /// <summary>
    /// Places the pointer norma units from the player toward the mouse and turns it to face that
    /// way.
    /// </summary>
    private void DirectionChanged()
    {
        // A zero offset has no direction, so the pointer keeps its last position and rotation.
        if (mousePosRelativeToPlayer.magnitude == 0)
        {
            Debug.Log("Mouse at the player position");
            return;
        }

        Vector2 direction = mousePosRelativeToPlayer.normalized;
        // Example: offset (3, 4) normalizes to (0.6, 0.8); with norma 3 the pointer sits at (1.8,
        // 2.4) from the player.
        pointer.transform.position = transform.position + new Vector3(direction.x * norma, direction.y * norma, 0f);

        // Subtracting 90 makes rotation 0 mean straight up: mouse above gives 0, mouse to the
        // right gives -90.
        mouseAngle = Vector2.SignedAngle(Vector2.right, mousePosRelativeToPlayer) - 90;

        Quaternion quaternionChange = Quaternion.AngleAxis(mouseAngle, Vector3.forward);
        pointer.transform.rotation = quaternionChange;
    }



    // Esto es para comprobar si funciona bien, no es necesario
    // en la aplicación final
    private void OnDrawGizmos()
    {
        // A component above 0.5 in size counts as that direction; diagonals draw a second sphere
        // over the axis one.
        float r = 2f;
        Vector2 direction = mousePosRelativeToPlayer.normalized;

        // Arriba y abajo
        if (direction.y > 0.5f)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(pointer.transform.position, r);
        }
        else if (direction.y < -0.5f)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(pointer.transform.position, r);
        }

        // Derecha e izquierda
        if (direction.x > 0.5f)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(pointer.transform.position, r);
        }
        else if (direction.x < -0.5f)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(pointer.transform.position, r);
        }

        // Diagonales

        if (direction.x > 0.5f && direction.y > 0.5f)
        {
            Gizmos.color = Color.black;
            Gizmos.DrawWireSphere(pointer.transform.position, r);
        }
        else if (direction.x > 0.5f && direction.y < -0.5f)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(pointer.transform.position, r);
        }
        else if (direction.x < -0.5f && direction.y > 0.5f)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(pointer.transform.position, r);
        }
        else if (direction.x < -0.5f && direction.y < -0.5f)
        {
            Gizmos.color = Color.gray;
            Gizmos.DrawWireSphere(pointer.transform.position, r);
        }
    }
}
