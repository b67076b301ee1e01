/*
 * Steers a six-wheel WheelCollider vehicle toward a carrot point along waypoints taken from a path
 * object's children. Start collects the nodes and orients them. Each physics step, applySteer
 * projects the rear and front axle midpoints onto the current segment, places the carrot
 * lookDistance ahead of the rear projection, steers toward it and may advance currentNode. drive
 * then chooses torque by whether the segment climbs, falls or is level, and on the last segment it
 * stops driving and brakes. OnGUI supplies lookDistance from an on-screen slider.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class CarrotV2 : MonoBehaviour
{
    public Rigidbody rb;
    public Transform path;
    public float maxSteerAngle;
    public WheelCollider wheelFL; //anteriore sinistro
    public WheelCollider wheelFR; //anteriore destro
    public WheelCollider wheelRL; //posteriore sinistro
    public WheelCollider wheelRL1; //posteriore sinistro
    public WheelCollider wheelRR; //posteriore destro

    public WheelCollider wheelRR1; //posteriore destro

    /// <summary>
    /// drive overwrites this with 4500 uphill and 3000 downhill. Level ground and applySteer then
    /// use whichever value was assigned last.
    /// </summary>
    public float maxMotorTorque;
    public float maxBrakeTorque;
    public float currentSpeed;
    public float maxSpeed;
    public float currentSteer;
    public float Brake;


    public GameObject capsuleDebugpc;
    public GameObject capsuleDebugpp;
    public GameObject capsuleDebugpb;
    public GameObject capsuleDebugpbFront;
    public LineRenderer lr;
    /// <summary>
    /// Waypoints without the path object itself. Steering and driving both read nodes[currentNode +
    /// 1], so at least two are needed.
    /// </summary>
    private List<Transform> nodes;
    public float lookDistance;
    public float alpha;
    public float torque;
    private int currentNode = 0;
    /// <summary>
    /// Slider value from 20 to 100. OnGUI copies it into lookDistance on every GUI event, which
    /// replaces any value set in the Inspector.
    /// </summary>
    public float userLD = 20;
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
        // Gives each node an orientation along the path, needed because rotateNodes itself reads
        // nodes[1].
        rotateNodes();
    }

    private void FixedUpdate()
    {
        applySteer();
        drive();
    }

    private void applySteer()
    {
        #region Steer
        lr.SetPosition(0, nodes[currentNode].position);
        lr.SetPosition(1, nodes[currentNode + 1].position);

        // drive assigns motor torque to all six wheels in every branch, so these values are
        // replaced later in the same step.
        wheelRL.motorTorque = maxMotorTorque;
        wheelRR.motorTorque = maxMotorTorque;

        Vector3 pb = (wheelRR.transform.position + wheelRL.transform.position);
        pb = pb / 2;
        // The rear midpoint is raised or lowered to the body's height rather than the wheel
        // centres; pp gets the same height after projection.
        pb.y = transform.position.y;

        Vector3 pbFront = (wheelFL.transform.position + wheelFR.transform.position);
        pbFront = pbFront / 2;

        Vector3 pp = projectOnSegment(nodes[currentNode], nodes[currentNode + 1], pb);
        pp.y = transform.position.y;
        // The front-axle projection is used only for the segment-switch test at the end of this
        // method.
        Vector3 pfProjected = projectOnSegment(nodes[currentNode], nodes[currentNode + 1], pbFront);

        Vector3 directionVector = Vector3.Normalize(nodes[currentNode + 1].position - nodes[currentNode].position);

        // The carrot sits lookDistance units past the rear projection along the segment. With
        // lookDistance 20 it is 20 units ahead even when that passes the segment's end node.
        Vector3 Pc = pp + lookDistance * directionVector;

        capsuleDebugpc.transform.position = Pc;


        capsuleDebugpb.transform.position = pb;
        capsuleDebugpbFront.transform.position = pbFront;
        capsuleDebugpp.transform.position = pp;

        float beta = ComputeAlpha(pb, pbFront, Pc);

        // Clamps the angle to plus or minus maxSteerAngle. With maxSteerAngle 30, a beta of 42
        // steers 30 and a beta of -10 steers -10.
        if (beta > maxSteerAngle) {
            alpha = maxSteerAngle;
        }else if(beta < -maxSteerAngle)
        {
            alpha = -maxSteerAngle;
        }else
        {
            alpha = beta;
        }

        Debug.Log("alpha: " + alpha);
        wheelFL.steerAngle = alpha;
        wheelFR.steerAngle = alpha;

        currentSteer = wheelFL.steerAngle;

        // Switches segment once the front-axle projection is within 15 units of the segment's end
        // node; at most one advance per step, and none past the last segment, where drive() brakes.
        float pbp2dis = Vector3.Distance(pfProjected, nodes[currentNode + 1].position);
        
        if(pbp2dis < 15 && currentNode < nodes.Count - 2)
            currentNode++;
        #endregion Steer
    }
    private void drive()
    {

        // Length of the rigidbody velocity, in world units per second.
        float speed = Mathf.Sqrt(Mathf.Pow(rb.velocity.x, 2) + Mathf.Pow(rb.velocity.y, 2) + Mathf.Pow(rb.velocity.z, 2));
        Debug.Log("velocity: " + speed);
        // The slope comes from node heights alone. A next node higher than the current one counts
        // as uphill, so the car drives with 4500 below speed 4 and coasts otherwise.
        if (nodes[currentNode].position.y < nodes[currentNode + 1].position.y) //Salita
        {
            if (speed < 4)
            {
                maxMotorTorque = 4500;
                wheelFL.motorTorque = maxMotorTorque;
                wheelFR.motorTorque = maxMotorTorque;
                wheelRL.motorTorque = maxMotorTorque;
                wheelRL1.motorTorque = maxMotorTorque;
                wheelRR.motorTorque = maxMotorTorque;
                wheelRR1.motorTorque = maxMotorTorque;
                Debug.Log("Salita");
            }
            else
            {
                wheelFL.motorTorque = 0;
                wheelFR.motorTorque = 0;
                wheelRL.motorTorque = 0;
                wheelRR.motorTorque = 0;
                wheelRL1.motorTorque = 0;
                wheelRR1.motorTorque = 0;
                Debug.Log("Salita");
            }


        }
        else if (nodes[currentNode].position.y > nodes[currentNode + 1].position.y) //Discesa
        {
            wheelFL.motorTorque = 0;
            wheelFR.motorTorque = 0;
            wheelRL.motorTorque = 0;
            wheelRL1.motorTorque = 0;
            wheelRR.motorTorque = 0;
            wheelRR1.motorTorque = 0;
            Debug.Log("Discesa");
            if (speed > 5)
            {
                maxMotorTorque = 3000;
                wheelFL.motorTorque = -maxMotorTorque;
                wheelFR.motorTorque = -maxMotorTorque;
                wheelRL.motorTorque = -maxMotorTorque;
                wheelRL1.motorTorque = -maxMotorTorque;
                wheelRR.motorTorque = -maxMotorTorque;
                wheelRR1.motorTorque = -maxMotorTorque;
                Debug.Log("Discesa");
            }
        }
        else
        {


            // On a level segment, full torque is applied below speed 6, using whichever
            // maxMotorTorque was assigned last.
            if (speed < 6) //Pianura
            {
                Debug.Log("Piano");
                wheelFL.motorTorque = maxMotorTorque;
                wheelFR.motorTorque = maxMotorTorque;
                wheelRL.motorTorque = maxMotorTorque;
                wheelRL1.motorTorque = maxMotorTorque;
                wheelRR.motorTorque = maxMotorTorque;
                wheelRR1.motorTorque = maxMotorTorque;
            }
            else
            {
                wheelFL.motorTorque = 0;
                wheelFR.motorTorque = 0;
                wheelRL.motorTorque = 0;
                wheelRL1.motorTorque = 0;
                wheelRR.motorTorque = 0;
                wheelRR1.motorTorque = 0;
                Debug.Log("Piano");
            }
        }
        // Applied after the slope branches so it overrides them. applySteer never advances past
        // nodes.Count - 2, so once this is reached it holds on every later step.
        if (currentNode == nodes.Count - 2)
        {
            wheelFL.motorTorque = 0;
            wheelFR.motorTorque = 0;
            wheelRL.motorTorque = 0;
            wheelRL1.motorTorque = 0;
            wheelRR.motorTorque = 0;
            wheelRR1.motorTorque = 0;
            wheelFL.brakeTorque = 50;
            wheelFR.brakeTorque = 50;
            wheelRL.brakeTorque = 50;
            wheelRL1.brakeTorque = 50;
            wheelRR.brakeTorque = 50;
            wheelRR1.brakeTorque = 50;
        }
    }

    /// <summary>
    /// Projects pb onto the infinite line through both nodes. An empty object is first pushed onto
    /// one plane and then onto a second plane rolled 90 degrees around the same segment axis; the
    /// two planes meet only along that line.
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
        // SetParent keeps the world position by default, so the child starts exactly at pb and
        // zeroing its local y moves it straight onto the plane.
        compensator.transform.SetParent(denominatorPlane.transform);
        compensator.transform.localPosition = new Vector3(compensator.transform.localPosition.x, 0, compensator.transform.localPosition.z);
        compensator.transform.SetParent(plane.transform);
        compensator.transform.localPosition = new Vector3(compensator.transform.localPosition.x, 0, compensator.transform.localPosition.z);

        // Destruction is deferred to the end of the frame, and compensator, now a child of plane,
        // goes with it; its position is still read below.
        Destroy(denominatorPlane);
        Destroy(plane);

        return compensator.transform.position;
    }

    private void rotateNodes()
    {
        // Node 0 faces the next node, and every later node faces the one before it, so a node's
        // local z points forward only at the start of the path.
        for (int i = 0; i < nodes.Count; i++)
        {
            if (i == 0) nodes[i].LookAt(nodes[1]);
            else nodes[i].LookAt(nodes[i - 1]);
        }
    }

    void brake()
    {
        // Integer division, so with 10 nodes this acts from node 7 onward. It reverses rear torque
        // and copies the current rear brake torque into Brake.
        if (currentNode >= (nodes.Count / 2) + 2)
        {
            wheelRL.motorTorque = -maxMotorTorque;
            wheelRR.motorTorque = -maxMotorTorque;
            Brake = wheelRL.brakeTorque;
        }
    }

    float ComputeAlpha(Vector3 pb, Vector3 pbFront, Vector3 pc)
    {
        Vector3 s1 = pb - pbFront;
        Vector3 s2 = pb - pc;
        // Measured around the vehicle's own up axis, so the sign follows the body when it tilts.
        // Both vectors point toward the rear axle; when the carrot lies straight ahead they are
        // parallel and the angle is 0.
        float ang = Vector3.SignedAngle(Vector3.Normalize(s1), Vector3.Normalize(s2), transform.TransformDirection(Vector3.up));
        return ang;
    }
    private void OnGUI()
    {
        GUIStyle labelStyle = new GUIStyle();
        labelStyle.normal.textColor = Color.blue;
        // OnGUI can run several times per frame, and each run copies the slider value into
        // lookDistance.
        userLD = GUI.HorizontalSlider(new Rect(0, 50, 100, 100), userLD, 20, 100);

        GUI.Label(new Rect(5, 60, 100, 100), "Carrot Look ahead distance " + userLD, labelStyle);
        lookDistance = userLD;
    }
}
