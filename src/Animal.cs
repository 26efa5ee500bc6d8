/*
 * Makes a creature follow a target Transform through its Rigidbody2D, driving the walk animation,
 * and keeps its sprite sorted by height against the current biome.
 */
using System;
using UnityEngine;

public class Animal : MonoBehaviour
{
    [SerializeField]
    private float moveSpeed = 0.3f;
    [SerializeField]
    private float maxDistance = 0.4f;
    [SerializeField]
    private Rigidbody2D rb;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private SpriteRenderer rend;
    private Transform target;
    private bool moving;
    private bool sitting;
    private bool sleeping;

    private IBiome currentBiome {
        get => PipelineRequester.getInstance?.currentBiome;
    }

    void Start()
    {
        
    }

    public void SetTarget(Transform target) {
        this.target = target;

    }

    // Update is called once per frame
    void Update()
    {
        // Without a target from SetTarget the animal stays idle, and the animator keeps its
        // previous values.
        if (!target) {
            return;
        }

        Vector2 dir = new Vector2();
        dir = (target.position - transform.position);
        dir.Normalize();
        float dist = Vector2.Distance(target.position, transform.position);

        // It only moves beyond maxDistance (0.4 by default), so it stops just short of the target
        // instead of overlapping it.
        moving = dist > maxDistance;

        if (moving) {
            //move toward the player
            animator.SetFloat("Horizontal", dir.x);
            animator.SetFloat("Vertical", dir.y);
            // Speed is 1 after Normalize, so it only marks movement; the direction values remain
            // after stopping, so idle faces the last heading.
            animator.SetFloat("Speed", dir.sqrMagnitude);

            //move as a follower
            rb.MovePosition(rb.position + dir * moveSpeed * Time.deltaTime);
        }

        animator.SetBool("Moving", moving);
    }

    void LateUpdate()
    {
        // Sorting runs after movement and is skipped when no PipelineRequester or biome exists.
        if (currentBiome != null) {
            if (rend) {
                rend.sortingOrder = Utils.GetObjectOrderDynamically(currentBiome.getMaxY(), transform.position.y);
            }
        }
    }
}
