using UnityEngine;

//Used to smooth out object motion across waypoints. Created using Rigidbodies, but this script simulates a collision between them,
//The parent Rigidbody is used to move the object while this Rigidbody is used to simulate collision.
public class SimulateCollider : MonoBehaviour { 
    public Rigidbody rb;   
    private Rigidbody rbThis;

    // Start is called before the first frame update
    void Start() {
        rbThis = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update () {
        // Copies the followed body's position every frame, so rb and this object's Rigidbody must
        // both be set before Start, or Update throws.
        rbThis.position = rb.position;
    }
}
