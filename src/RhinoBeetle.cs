using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Wanders inside one named tilemap at a time, switching to the next one in the list after each
/// direction interval.
/// </summary>
public class RhinoBeetle : NetworkBehaviour
{
    public float moveSpeed = 3f;
    public float changeDirectionInterval = 2f;
    public float stopInterval = 1f;
    public float lerpSpeed = 5f;
    public float collisionCheckRadius = 0.2f;

    private float timer;
    private float stopTimer;
    private Vector2 currentDirection;
    private Vector2 targetDirection;
    private Vector2[] possibleDirections = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
    private Transform characterTransform;
    private Animator animator;
    private NetworkAnimator networkAnimator;
    private bool facingRight = true;

    [SerializeField] private string nombreTag = "Obstacle";
    [SerializeField]
    private List<string> tilemapNames; // Lista de nombres de los GameObjects de tilemap
    private List<Tilemap> biomes; // Lista para almacenar los Tilemaps

    private TilemapCollider2D biomeCollider;
    private Vector3Int currentTilePosition;
    private int currentBiomeIndex = 0;
    private bool isMoving = false;

    /// <summary>
    /// Requires at least one tilemap to be found: biomes[0] below throws if the list ends up empty.
    /// </summary>
    private void Start()
    {
        biomes= new List<Tilemap>();

        // Busca el GameObject 'Grid'
        GameObject gridObject = GameObject.Find("Grid");

        if (gridObject != null)
        {
            // Busca los Tilemaps por nombre dentro de 'Grid' y asigna a la lista 'biomes'
            foreach (string tilemapName in tilemapNames)
            {
                Tilemap tilemap = FindTilemapByName(gridObject, tilemapName);
                if (tilemap != null)
                {
                    biomes.Add(tilemap);
                }
                else
                {
                    Debug.LogError("No se encontró el Tilemap con el nombre: " + tilemapName);
                }
            }
        }
        else
        {
            Debug.LogError("No se encontró el GameObject 'Grid'");
        }
        Debug.Log(biomes.Count);
        networkAnimator = GetComponent<NetworkAnimator>();
        timer = changeDirectionInterval;

        stopTimer = 0;
        SetRandomDirection();
        characterTransform = transform;
        animator = GetComponent<Animator>();

        // Stays null when the tilemap has no TilemapCollider2D.
        biomeCollider = biomes[currentBiomeIndex].GetComponent<TilemapCollider2D>();
        currentTilePosition = biomes[currentBiomeIndex].WorldToCell(transform.position); // Inicializa la posición
    }

    // Método para buscar un Tilemap por nombre dentro de 'Grid'
    private Tilemap FindTilemapByName(GameObject gridObject, string tilemapName)
    {
        // Recorre todos los hijos de 'Grid' y encuentra el Tilemap por nombre
        foreach (Transform child in gridObject.GetComponentsInChildren<Transform>(true))
        {
            if (child.name == tilemapName)
            {
                Tilemap tilemap = child.GetComponent<Tilemap>();
                if (tilemap != null)
                {
                    return tilemap;
                }
                else
                {
                    Debug.LogError("El GameObject con el nombre " + tilemapName + " no tiene un componente Tilemap.");
                    return null;
                }
            }
        }

        Debug.LogError("No se encontró el GameObject con el nombre: " + tilemapName);
        return null;
    }



    private void Update()
    {
        // Si estamos en el tiempo de "parada"
        if (stopTimer > 0)
        {
            stopTimer -= Time.deltaTime;
            SyncAnimation(Vector2.zero); // No hay movimiento durante el "stop"
            return;
        }

        // Si ya no estamos moviéndonos debido a una colisión
        if (!isMoving)
        {
            SetRandomDirection();  // Cambiar hacia una nueva dirección
            isMoving = true;  // Movernos de nuevo
        }

        // Interpolamos suavemente hacia la nueva dirección
        currentDirection = Vector2.Lerp(currentDirection, targetDirection, lerpSpeed * Time.deltaTime);

        // Si la nueva dirección no es cero, movemos el personaje
        if (currentDirection != Vector2.zero)
        {
            MoveWithTilemap();
            // Animation follows the target direction, not the eased one, so the pose changes at
            // once on a turn.
            SyncAnimation(targetDirection); // Sincronizar animaciones
        }

        // Actualizar el tiempo de cambio de dirección
        timer -= Time.deltaTime;

        // Si el tiempo se ha cumplido, cambiar de dirección
        if (timer <= 0f)
        {
            isMoving = false;  // Detenernos por un momento
            timer = changeDirectionInterval;  // Restablecemos el tiempo
            stopTimer = Random.Range(0f, stopInterval); // Tiempo aleatorio de "stop"
            // Modulo wraps the index; with three biomes it cycles 0, 1, 2, 0.
            currentBiomeIndex = (currentBiomeIndex + 1) % biomes.Count; // Rotar al siguiente bioma
            biomeCollider = biomes[currentBiomeIndex].GetComponent<TilemapCollider2D>(); // Actualizar el colisionador del bioma
        }
        CheckFlip();
    }

    private void SetRandomDirection()
    {
        // Elegimos una nueva dirección aleatoria
        int randomIndex = Random.Range(0, possibleDirections.Length);
        targetDirection = possibleDirections[randomIndex];
    }

    private void CheckFlip()
    {
        // Si la dirección del movimiento es positiva (derecha), el personaje debe estar mirando a la derecha
        if (currentDirection.x > 0 && !facingRight)
        {
            characterTransform.localScale = new Vector3(1f, 1f, 1f);
            facingRight = true;
        }
        // Si la dirección del movimiento es negativa (izquierda), el personaje debe estar mirando a la izquierda
        else if (currentDirection.x < 0 && facingRight)
        {
            characterTransform.localScale = new Vector3(-1f, 1f, 1f);
            facingRight = false;
        }
    }

    /// <summary>
    /// Only one axis is non-zero in the four possible directions, so at most one of Up, Right or
    /// Down is true; zero clears all three.
    /// </summary>
    private void SyncAnimation(Vector2 direction)
    {
        direction.Normalize();

         animator.SetBool("Up", direction.y > 0.5f); // Hacia arriba
         // Left and right share the Right state; facing is handled by flipping the scale in
         // CheckFlip.
         animator.SetBool("Right", direction.x > 0.5f || direction.x < -0.5f); // Derecha o izquierda
         animator.SetBool("Down", direction.y < -0.5f); // Hacia abajo

        // Sets the same parameters on the NetworkAnimator's animator.
        networkAnimator.animator.SetBool("Up",direction.y > 0.5f);
        networkAnimator.animator.SetBool("Right", direction.x > 0.5f || direction.x < -0.5f);
        networkAnimator.animator.SetBool("Down", direction.y < -0.5f);

        

    }

    /// <summary>
    /// Probes the next position before stepping: an empty cell in the current tilemap blocks the
    /// step, while a tagged obstacle only triggers a turn.
    /// </summary>
    private void MoveWithTilemap()
    {
        Vector3 nextPosition = (Vector2)characterTransform.position + moveSpeed * Time.deltaTime * currentDirection;


        // Obtener la posición en el tilemap de la siguiente posición
        Vector3Int nextTilePosition = biomes[currentBiomeIndex].WorldToCell(nextPosition);

        // Verificar si en esa posición hay un "collider" (usando tiles)

        TileBase tile = biomes[currentBiomeIndex].GetTile(nextTilePosition);


        Collider2D[] colliders = Physics2D.OverlapCircleAll(nextPosition, collisionCheckRadius);
        foreach (var collider in colliders)
        {
            // An obstacle hit does not cancel this frame's step; the beetle still moves if the
            // tile exists and turns next frame.
            if (collider.CompareTag(nombreTag))
            {
                isMoving = false;
                break;
            }
        }

        if (tile != null)
        {
            characterTransform.Translate(moveSpeed * Time.deltaTime * currentDirection);

            // Actualizar la posición actual del personaje en el tilemap
            currentTilePosition = nextTilePosition;
        }
        else
        {
            isMoving = false;
        }

       
    }

}
