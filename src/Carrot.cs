/*
 * Drives a WheelCollider car along a looping chain of waypoints taken from the children of a path
 * object. Each physics step does three things in order. First it steers the front wheels toward a
 * look-ahead point and moves two debug capsules. Next it sets rear torque from the measured wheel
 * speed. Last it advances the shared currentNode index. Steering changes only while the car's z is
 * at or below the current node's z.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Vector3 = UnityEngine.Vector3;

public class Carrot : MonoBehaviour
{

    public Transform path;
    public float maxSteerAngle = 45;
    public WheelCollider wheelFL; //anteriore sinistro
    public WheelCollider wheelFR; //anteriore destro
    public WheelCollider wheelRL; //posteriore sinistro
    public WheelCollider wheelRR; //posteriore destro
    public float maxMotorTorque;
    public float maxBrakeTorque;
    public float currentSpeed;
    public float maxSpeed;
    public GameObject capsuleDebugPc;
    public GameObject capsuleDebugPp;
    /// <summary>
    /// Waypoints in the order GetComponentsInChildren returns them. Steering reads
    /// nodes[currentNode + 1], so at least two nodes are needed.
    /// </summary>
    private List<Transform> nodes;
    /// <summary>
    /// First node of the current segment. CheckWaypointDistance keeps it between 0 and nodes.Count
    /// - 2.
    /// </summary>
    private int currentNode = 0;
    public float lookDistance;
    public float alpha;


    // Start is called before the first frame update
    void Start()
    {
        Transform[] pathTransforms = path.GetComponentsInChildren<Transform>();
        nodes = new List<Transform>();
        for (int i = 0; i < pathTransforms.Length; i++)
        {
            // GetComponentsInChildren includes the path object's own transform, so it is skipped
            // and only the children become waypoints.
            if (pathTransforms[i] != path.transform)
            {
                nodes.Add(pathTransforms[i]);
            }
        }
    }

    private void FixedUpdate()
    {
        ApplySteer();
        Drive();
        CheckWaypointDistance();

    }

    private void ApplySteer()
    {
        #region Steer

        // Outside this condition the front wheels keep the steer angle set in the last step that
        // passed it.
        if (transform.position.z <= nodes[currentNode].transform.position.z)
        {
            // Drive sets these torques again later in the same step, so its values are the ones
            // that stand.
            wheelRL.motorTorque = maxMotorTorque;
            wheelRR.motorTorque = maxMotorTorque;

            Vector3 pb = (wheelRL.transform.position + wheelRR.transform.position);
            pb = pb / 2;

            Vector3 pbFront = (wheelFL.transform.position + wheelFR.transform.position);
            pbFront = pbFront / 2;

            float deltaX = nodes[currentNode + 1].position.x - nodes[currentNode].position.x;
            float deltaZ = nodes[currentNode + 1].position.z - nodes[currentNode].position.z;


            float pzNew = (pb.z / (1 - nodes[currentNode + 1].position.z / deltaX));

            float pxNew = ((pb.z / (1 - (nodes[currentNode + 1].position.z / deltaX))) - nodes[currentNode].position.z) / deltaZ * deltaX + nodes[currentNode].position.x;
            Vector3 pp = new Vector3(pxNew, transform.position.y, pzNew);

            capsuleDebugPp.transform.position = projectOnSegment(nodes[currentNode], nodes[currentNode + 1], pb);
            capsuleDebugPc.transform.position = pb;
            Vector3 direction = nodes[currentNode + 1].position - nodes[currentNode].position;
            // beta is the segment's heading in degrees, measured from world -x around world up.
            // The next line turns it into a point lookDistance away from the world origin in the
            // XZ plane.
            float beta = Vector3.SignedAngle(direction, Vector3.left, Vector3.up);
            Vector3 mappingPcPointOn3dWorld = new Vector3((lookDistance * Mathf.Cos(beta * Mathf.PI / 180)), pp.y, (lookDistance * Mathf.Sin(beta * Mathf.PI / 180)));
            Vector3 ICR = mappingPcPointOn3dWorld - pp;

            Vector3 delta = pb - pbFront;
            // The signed angle around world up from the ICR vector to the car's front-to-rear
            // axis. It is also kept in the public alpha field so it can be read.
            float alpha = Vector3.SignedAngle(ICR, delta, Vector3.up);
            this.alpha = alpha;
            // Clamped to ±maxSteerAngle: alpha 30 with maxSteerAngle 45 sets a steer angle of 30
            // degrees, and alpha 50 sets 45.
            wheelFL.steerAngle = Mathf.Clamp(alpha, -maxSteerAngle, maxSteerAngle);
            wheelFR.steerAngle = Mathf.Clamp(alpha, -maxSteerAngle, maxSteerAngle);
        }


        #endregion Steer
    }
    private void Drive()
    {
        // Wheel circumference times rpm gives distance per minute, and * 60 / 1000 scales it by
        // the hour and by 1000. For example, radius 0.5 at 100 rpm gives 314.16 per minute, so
        // currentSpeed is 18.85.
        currentSpeed = 2 * Mathf.PI * wheelFL.radius * wheelFL.rpm * 60 / 1000;
        // At or above maxSpeed the torque is only removed; no brake torque is applied.
        if (currentSpeed < maxSpeed)
        {
            wheelRL.motorTorque = maxMotorTorque;
            wheelRR.motorTorque = maxMotorTorque;
        }
        else
        {
            wheelRL.motorTorque = 0;
            wheelRR.motorTorque = 0;
        }
    }

    /// <summary>
    /// Returns the foot of the perpendicular from pb onto the infinite line through both nodes, not
    /// clamped to the segment. Two temporary planes sit at the segment's midpoint, both facing
    /// node0. One is rolled 90 degrees around that axis, so the two planes meet along the line
    /// through the nodes.
    /// </summary>
    public Vector3 projectOnSegment(Transform node0, Transform node1, Vector3 pb)
    {
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        GameObject denominatorPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        plane.GetComponent<MeshCollider>().enabled = false;
        denominatorPlane.GetComponent<MeshCollider>().enabled = false;
        Vector3 midpoint = node1.position + node0.position;
        midpoint = midpoint / 2;
        denominatorPlane.transform.position = midpoint;
        plane.transform.position = midpoint;
        plane.transform.LookAt(node0);
        denominatorPlane.transform.LookAt(node0);
        plane.transform.rotation = Quaternion.Euler(new Vector3(plane.transform.rotation.eulerAngles.x, plane.transform.rotation.eulerAngles.y, 90));
        // Destroy takes effect only after the current update, so both transforms can still be read
        // below.
        Destroy(denominatorPlane);
        Destroy(plane);

        Matrix4x4 localNumFromWorld = plane.transform.worldToLocalMatrix;
        Matrix4x4 localDenFromWorld = denominatorPlane.transform.worldToLocalMatrix;
        Vector3 pointInDenominatorLocal = localDenFromWorld.MultiplyPoint(pb);

        // Zeroing local y drops pb onto the unrolled plane. Zeroing y again in the rolled plane's
        // frame removes the remaining sideways offset, which leaves only the distance along the
        // segment.
        pointInDenominatorLocal.y = 0;
        Vector3 intermediatePointLocalMatrix = localDenFromWorld.inverse.MultiplyPoint(pointInDenominatorLocal);
        Vector3 pointOnNumPlane = localNumFromWorld.MultiplyPoint(intermediatePointLocalMatrix);
        pointOnNumPlane.y = 0;
        return localNumFromWorld.inverse.MultiplyPoint(pointOnNumPlane);
    }

    private void CheckWaypointDistance()
    {
        // Advances once within 0.5 units of the current node; from the last segment's first node it
        // wraps to 0, since each step reads the node after the current one, so the route loops.
        if (Vector3.Distance(transform.position, nodes[currentNode].position) < 0.5f)
        {
            if (currentNode == nodes.Count - 2)
            {
                currentNode = 0;
            }
            else
            {
                currentNode++;
            }
        }
    }

}
