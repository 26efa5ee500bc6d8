/*
 * Moves the local player from keyboard input and drives its animator. It also sets the sprite's
 * draw order each frame from its height within the current biome. At Start, client-only copies of
 * other players lose their Rigidbody2D and the listed local-only scripts. Every non-local player's
 * camera is switched off, including on the server. Update does nothing unless this is the local
 * player, the player is alive and isEnabled is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class PlayerController : NetworkBehaviour
{
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private Animator animator;
    [SerializeField] private Camera playerCamera;
    [SerializeField] private ContactFilter2D moveFilter;
    [SerializeField] private PlayerVitals vitals;
    [SerializeField] private SpriteRenderer rend;
    [SerializeField] private float moveSpeed = 1f;
    [SerializeField] private float sprintSpeed = 2.5f;
    [SerializeField] private float collisionOffset = .05f;
    [SerializeField] private List<MonoBehaviour> localScripts = new List<MonoBehaviour>();
    public bool isEnabled = true;
    /// <summary>
    /// Null when there is no PipelineRequester instance, and LateUpdate then leaves the sorting
    /// order untouched.
    /// </summary>
    IBiome currentBiome => PipelineRequester.getInstance?.currentBiome;

    private void Start(){
        // The host keeps these components on every player, and only pure clients strip them from
        // remote players.
        if(!isLocalPlayer && isClient && !isServer){
            Destroy(rb);
            for (int i = 0; i < localScripts.Count; i++)
            {
                Destroy(localScripts[i]);
            }
        }

        if(!isLocalPlayer){
            playerCamera.gameObject.SetActive(false);
        }
    }

    private void Update(){
        if(isClient){
            if(!isLocalPlayer || !vitals.isAlive)return;
            if(!isEnabled)return;

            // Pressing K applies the vitals' test damage.
            if(Input.GetKeyDown(KeyCode.K)){
                vitals.TestTakeDmg();
            }

            Vector2 move = new Vector2();
            float inputX = Input.GetAxisRaw("Horizontal");
            float inputY = Input.GetAxisRaw("Vertical");
            bool inputSprint = Input.GetKey(KeyCode.LeftShift);
            move.x = inputX;
            move.y = inputY;

            var isMoving = move != Vector2.zero;
            animator.SetBool("Moving", isMoving);
            if(isMoving){
                // Raw axes give 1 for straight movement and 2 for a diagonal such as (1,1).
                animator.SetFloat("Speed", move.sqrMagnitude);
                // The larger axis decides: for input (0,-1) the "Horizontal" parameter gets -1 and
                // "Vertical" gets 0. When the two magnitudes are equal, as in a diagonal, neither
                // parameter changes.
                if(Mathf.Abs(move.y) > Mathf.Abs(move.x)){
                animator.SetFloat("Horizontal", move.y);
                animator.SetFloat("Vertical", 0);
                }else if(Mathf.Abs(move.x) > Mathf.Abs(move.y)){
                    animator.SetFloat("Horizontal", 0);
                    animator.SetFloat("Vertical", move.x);
                }
            }

        // The input is not normalized, so at moveSpeed 1 a diagonal covers about 1.41 units per
        // second, or about 3.54 when sprinting at 2.5.
        rb.MovePosition(rb.position + move * (inputSprint? sprintSpeed:moveSpeed) * Time.deltaTime);
        }
    }

    private void LateUpdate(){
        if(isClient){
            if(currentBiome != null){
            if(rend){
                // The order comes from the biome's maximum y and this object's current y.
                rend.sortingOrder = Utils.GetObjectOrderDynamically(currentBiome.getMaxY(),transform.position.y);
            }
        }
        }
    }

    /// <summary>
    /// Mirror's [Server] attribute stops this body from running anywhere but an active server.
    /// </summary>
    [Server]
    public void DoDie(){
    }
}
