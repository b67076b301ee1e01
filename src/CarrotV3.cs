/*
 * Steers a four-wheel WheelCollider car toward a carrot point on a looping chain of waypoints
 * taken from a path object's children. Each physics step, generatePoints projects the rear-axle
 * midpoint onto the current segment and puts the carrot lookDistance further along it. ApplySteer
 * then turns the front wheels by the angle between the car's forward axis and the direction to the
 * carrot. Drive caps speed with rear torque, and CheckWaypointDistance advances or wraps
 * currentNode. Start orients the nodes, which nextBaleta depends on to tell which side of the
 * current node a point lies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Debug = UnityEngine.Debug;

public class CarrotV3 : MonoBehaviour
{

    public Transform path;
    public float maxSteerAngle;
    public WheelCollider wheelFL; //anteriore sinistro
    public WheelCollider wheelFR; //anteriore destro
    public WheelCollider wheelRL; //posteriore sinistro
    public WheelCollider wheelRR; //posteriore destro
    public float maxMotorTorque;
    public float maxBrakeTorque;
    public float currentSpeed;
    public float maxSpeed;
    public float currentSteer;

    public GameObject capsuleDebugPc;
    public GameObject capsuleDebugPp;
    public GameObject capsuleDebugPb;

    private List<Transform> nodes;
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
            if (pathTransforms[i] != path.transform)
            {
                nodes.Add(pathTransforms[i]);
            }
        }
        // Sets the node orientations that nextBaleta's local z test relies on.
        rotateNodes();
    }

    /// <summary>
    /// Drive runs after steering, so its speed cut stands, and CheckWaypointDistance runs last, so a
    /// node switch affects the next step.
    /// </summary>
    private void FixedUpdate()
    {
        generatePoints();
        ApplySteer();
        Drive();
        CheckWaypointDistance();


    }

    private void ApplySteer()
    {
        #region Steer
        // Drive assigns both rear torques again after steering, so these values do not last past
        // the step.
        wheelRL.motorTorque = maxMotorTorque;
        wheelRR.motorTorque = maxMotorTorque;

        Vector3 Pc = generatePoints();
        // Multiplying the matrix by Vector3.forward treats it as a direction with w = 0, so this
        // is the car's forward axis without translation. The angle to the rear-axle-to-carrot
        // vector is taken around world up.
        float angle = Vector3.SignedAngle(Vector3.Normalize(transform.localToWorldMatrix * Vector3.forward), Vector3.Normalize(Pc), Vector3.up);
        // Angles past 30 degrees jump straight to the limit. With maxSteerAngle 45, an angle of 29
        // steers 29 and an angle of 31 steers 45.
        if (angle > 30)
        {
            alpha = maxSteerAngle;
        }
        else if (angle < -30)
        {
            alpha = -maxSteerAngle;
        }
        else
        {
            alpha = angle;
        }
        wheelFL.steerAngle = alpha;
        wheelFR.steerAngle = alpha;
        currentSteer = wheelFL.steerAngle;

        Debug.Log("currentNode: " + nodes[currentNode]);
        Debug.Log("nextNode: " + nodes[currentNode + 1]);

        if ((nodes[currentNode].worldToLocalMatrix * transform.position).z > 0)
        {
        }
#endregion Steer
}

    private bool nextBaleta(Vector3 point, float threshold = 0)
    {
        // Gives the point's z along the current node's facing. Node 0 faces forward and later
        // nodes face backward, so the comparison flips to ask the same ahead-of-node question.
        Vector3 localPoint = nodes[currentNode].worldToLocalMatrix.MultiplyPoint(point);
        if(currentNode == 0)
        {
            return localPoint.z > threshold;
        }
        else
        {
            return localPoint.z < threshold;
        }
    }

    private void rotateNodes()
    {
        for(int i = 0; i < nodes.Count; i++)
        {
            if (i == 0) nodes[i].LookAt(nodes[1]);
            else nodes[i].LookAt(nodes[i - 1]);
        }
    }
    private void Drive()
    {
        // Wheel circumference times rpm, scaled by 60 / 1000. With radius 0.4 at 200 rpm,
        // currentSpeed is about 30.16.
        currentSpeed = 2 * Mathf.PI * wheelFL.radius * wheelFL.rpm * 60 / 1000;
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
    /// Gives the foot of the perpendicular from pb on the infinite line through the two nodes. pb
    /// is pushed onto a plane at the segment's midpoint, then onto a second plane rolled 90 degrees
    /// around the segment axis. SetParent keeps world position, and the helper object is destroyed
    /// with its parent at the end of the frame.
    /// </summary>
    public Vector3 projectOnSegment(Transform node0, Transform node1, Vector3 pb)
    {
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        GameObject denominatorPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        MeshCollider mc = plane.GetComponent<MeshCollider>();
        MeshCollider mcDenom = denominatorPlane.GetComponent<MeshCollider>();
        mcDenom.enabled = false;
        mc.enabled = false;
        Vector3 midpoint = node1.position + node0.position;
        midpoint = midpoint / 2;
        denominatorPlane.transform.position = midpoint;
        plane.transform.position = midpoint;
        plane.transform.LookAt(node0);
        denominatorPlane.transform.LookAt(node0);
        plane.transform.rotation = Quaternion.Euler(new Vector3(plane.transform.rotation.eulerAngles.x, plane.transform.rotation.eulerAngles.y, 90));

        GameObject compensator = new GameObject();
        compensator.transform.position = pb;
        compensator.transform.SetParent(denominatorPlane.transform);
        compensator.transform.localPosition = new Vector3(compensator.transform.localPosition.x, 0, compensator.transform.localPosition.z);
        compensator.transform.SetParent(plane.transform);
        compensator.transform.localPosition = new Vector3(compensator.transform.localPosition.x, 0, compensator.transform.localPosition.z);

        Destroy(denominatorPlane);
        Destroy(plane);

        return compensator.transform.position;
    }

    private void CheckWaypointDistance()
    {
        // Advances within 8 units of the current node; from the last segment's first node it wraps
        // to 0, since each step reads the node after the current one.
        if (Vector3.Distance(transform.position, nodes[currentNode].position) < 8f)
        {
            if(currentNode == nodes.Count - 2)
            {
                currentNode = 0;
            }
            else
            {
                currentNode++;
            }
        }
    }

    private Vector3 generatePoints()
    {
        Vector3 pb = (wheelRR.transform.position + wheelRL.transform.position);
        pb = pb / 2;

        Vector3 pbFront = (wheelFL.transform.position + wheelFR.transform.position);
        pbFront = pbFront / 2;

        // Unlike CarrotV2, pb keeps the wheels' own height here, so the projection and the carrot
        // start from wheel-centre height.
        Vector3 pp = projectOnSegment(nodes[currentNode], nodes[currentNode + 1], pb);
        Vector3 directionVector = Vector3.Normalize(nodes[currentNode + 1].position - nodes[currentNode].position);

        Vector3 Pc = pp + lookDistance * directionVector;
        // The result is a direction from the rear-axle midpoint to the carrot, not a position,
        // which is what ApplySteer compares against the forward axis.
        Vector3 PC = Pc - pb;

        capsuleDebugPb.transform.position = pb;
        capsuleDebugPc.transform.position =Pc;
        capsuleDebugPp.transform.position = pp;
        return PC;
    }
}
