/*
 * Moves a networked top-down player. When the "Game" scene is active, the hidden model is placed
 * at a random start point and shown. After that, only the owning client reads input each physics
 * step, sets the Rigidbody2D velocity and copies the direction into four animator flags.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;

public class PlayerMovementController : NetworkBehaviour
{
    [SerializeField] private float vel = 2f;
    [SerializeField] private float radio = 0.4f;
    [SerializeField] private Vector2 puntoMov;
    [SerializeField] private Vector2 offsetMov;
    [SerializeField] private LayerMask obstaculo;

    private bool moviendo = false;
    private Vector2 input;

    public GameObject PlayerModel;
    private Rigidbody2D rb;
    private NetworkAnimator networkAnimator;

    [SerializeField] private GameObject model;
    

   

    private void Start()
    {
        
        rb = gameObject.GetComponent<Rigidbody2D>();
        // Hiding the model lets FixedUpdate spot its first Game-scene step and place the player
        // once.
        PlayerModel.SetActive(false);

        // Integer Random.Range excludes the maximum, so each coordinate is a whole number from 0
        // to 4.
        puntoMov = new Vector2(Random.Range(0, 5), Random.Range(0, 5));
        
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    private void FixedUpdate()
    {
        
        if(SceneManager.GetActiveScene().name == "Game")
        {
            if (!PlayerModel.activeSelf)
            {
                SetPosition();    
                PlayerModel.SetActive(true);
            }


            if (isOwned)
            {
                Movement();
                Anima();
            }
        }

        
    }

    public void SetPosition()
    {
        transform.position = puntoMov;
    }
    
    public void Movement()
    {
        input.x = Input.GetAxisRaw("Horizontal");
        input.y = Input.GetAxisRaw("Vertical");

        Vector2 dir = new Vector2(input.x, input.y);
        // Input (1,1) becomes about (0.71,0.71), so diagonal speed still equals vel; zero input
        // stays zero and stops the player.
        dir.Normalize(); // Opcional, pero resulta mejor para el movimiento que sea constante
        dir = dir * vel;


        rb.velocity = dir;
    }

    public void Anima()
    {
        // Animación
        bool isMovingUp = (input.y > 0) ? true : false;
        // Flags exclude each other per axis, so diagonal input sets one vertical and one
        // horizontal flag together.
        bool isMovingDown = (input.y < 0) ? true : false;
        bool isMovingRight = (input.x > 0) ? true : false;
        bool isMovingLeft = (input.x < 0) ? true : false;

        model.GetComponent<Animator>().SetBool("IsRunningUp", isMovingUp);
        model.GetComponent<Animator>().SetBool("IsRunningDown", isMovingDown);
        model.GetComponent<Animator>().SetBool("IsRunningRight", isMovingRight);
        model.GetComponent<Animator>().SetBool("IsRunningLeft", isMovingLeft);


        networkAnimator.animator.SetBool("IsRunningUp", isMovingUp);
        networkAnimator.animator.SetBool("IsRunningDown", isMovingDown);
        networkAnimator.animator.SetBool("IsRunningRight", isMovingRight);
        networkAnimator.animator.SetBool("IsRunningLeft", isMovingLeft);
    }
}
