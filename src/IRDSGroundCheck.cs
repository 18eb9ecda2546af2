/*
 * Tells the IRDSSimplePhysics on the root object whether this trigger box touches a ground-layer
 * collider and which physics material it touches.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class IRDSGroundCheck : MonoBehaviour
{
    public LayerMask groundLayers = (LayerMask)1;

    private IRDSSimplePhysics simplePhysics;

    /// <summary>
    /// Used only as a counter: each ground enter adds an entry and each exit removes one, so
    /// overlapping ground pieces keep onGround true until the last leaves.
    /// </summary>
    private Queue<int> groundContacts = new Queue<int>();

    private void Start() {
        this.simplePhysics = this.transform.root.GetComponent<IRDSSimplePhysics>();
    }

    private void OnTriggerExit(Collider collision) {
        // Tests the collider's layer bit against the mask.
        if (((1 << collision.gameObject.layer) & (int)this.groundLayers) > 0) {
            groundContacts.Dequeue();
            if (groundContacts.Count == 0) {
                simplePhysics.onGround = false;
            }
        }
    }

    private void OnTriggerStay(Collider collision) {
        if (((1 << collision.gameObject.layer) & (int)this.groundLayers) > 0 && this.simplePhysics.contactMaterial != collision.sharedMaterial)
        {
            this.simplePhysics.contactMaterial = collision.sharedMaterial;
        }
    }

    private void OnTriggerEnter(Collider collision) {
        if (((1 << collision.gameObject.layer) & (int)this.groundLayers) > 0)
        {
            this.simplePhysics.onGround = true;
            this.simplePhysics.contactMaterial = collision.sharedMaterial;
            groundContacts.Enqueue(0);
        }
    }
}
