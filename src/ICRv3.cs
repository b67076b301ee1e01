/*
 * Drives a six-wheeled WheelCollider vehicle along a chain of waypoints taken from the children of
 * path, using a pure-pursuit style instantaneous centre of rotation. Each FixedUpdate projects the
 * rear and front axle midpoints onto the active segment and places a look-ahead point lookDistance
 * further along it. It then finds the point on the line through the rear midpoint and its
 * projection that is equally far from the rear midpoint and the look-ahead point. The angle seen
 * from that centre between the two axle midpoints becomes the front steer angle. Motor torque is
 * then chosen from the segment's rise or fall and the current speed. A waypoint is passed when the
 * front projection comes within 3 units of it, and a second, trailing segment index takes over
 * steering while the projection lies outside the active segment.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Needs path to have at least two child transforms, because every physics step reads
/// nodes[currentNode + 1].
/// </summary>
public class ICRv3 : MonoBehaviour
{
    public Rigidbody rb;
    public Transform path;
    public float maxSteerAngle;
    public WheelCollider wheelFL;
    public WheelCollider wheelFR;
    public WheelCollider wheelRL;
    /// <summary>
    /// Second pair of rear wheels: they receive the same motor and brake torque as the others, but
    /// the geometry uses only wheelFL, wheelFR, wheelRL and wheelRR.
    /// </summary>
    public WheelCollider wheelRL1;
    public WheelCollider wheelRR;
    public WheelCollider wheelRR1;
    /// <summary>
    /// Overwritten at runtime: set to 4500 when climbing slowly and 2000 when descending fast, so
    /// flat segments then use whichever value was stored last.
    /// </summary>
    public float maxMotorTorque;
    public float maxBrakeTorque;
    public float currentSpeed;
    public float maxSpeed;
    public float currentSteer;

    /// <summary>
    /// Most recent centres of rotation for the active and trailing segment; each keeps its old
    /// value in steps where its branch is not taken.
    /// </summary>
    public Vector3 _ICR;
    public Vector3 _ICR2;
    public GameObject capsuleDebugpb;
    public GameObject capsuleDebugpbFront;
    public GameObject capsuleDebugpp;
    public GameObject capsuleDebugpm;
    public GameObject capsuleDebugpm2;
    public GameObject capsuleDebugpd;
    public GameObject capsuleDebugpd2;
    public GameObject capsuleDebugICR;
    public GameObject capsuleDebugICR2;
    public GameObject capsuleDebugpp2;
    public GameObject capsuleDebugdirection;
    public GameObject capsuleDebugdirection2;
    public GameObject capsuleDebugtrajpoint;
    /// <summary>
    /// Multiplies the raw angle before it is clamped to plus or minus maxSteerAngle.
    /// </summary>
    public float gainFactor;
    public float currentAngle;
    public float counter = 0;
    public float userLD = 20;

    public LineRenderer lr1;
    public LineRenderer lr2;
    public LineRenderer lr3;
    public LineRenderer lr4;
    public LineRenderer lr5;
    public LineRenderer lr6;

    /// <summary>
    /// Start index of the active segment nodes[currentNode] to nodes[currentNode + 1]; the wrap in
    /// FixedUpdate keeps it within 0 to nodes.Count - 2.
    /// </summary>
    private int currentNode = 0;
    private List<Transform> nodes;
    /// <summary>
    /// Trailing segment index; it stays on an earlier segment until the rear projection is back
    /// inside the active one.
    /// </summary>
    private int currentNodepp2;
    /// <summary>
    /// Replaced by userLD every time OnGUI runs.
    /// </summary>
    public float lookDistance;
    public float currentTorque;

    private bool junkBool;
    private GameObject plane1ICR;
    private GameObject plane0ICR;

    void Start()
    {
        junkBool = true;

        // GetComponentsInChildren returns path itself and all nested descendants in hierarchy
        // order; path is dropped, so node order follows the hierarchy.
        Transform[] pathTransforms = path.GetComponentsInChildren<Transform>();
        nodes = new List<Transform>();

        for (int i = 0; i < pathTransforms.Length; i++)
        {
            if (pathTransforms[i] != path.transform)
            {
                nodes.Add(pathTransforms[i]);
            }
        }
        currentNodepp2 = 0;
    }


    void FixedUpdate()
    {
        // Rear axle midpoint, levelled to the car's height so that all later geometry works in one
        // horizontal plane.
        Vector3 _pb = wheelRR.transform.position + wheelRL.transform.position;
        _pb = _pb / 2;
        _pb.y = transform.position.y;
        Vector3 _pb_front = wheelFL.transform.position + wheelFR.transform.position;
        _pb_front = _pb_front / 2;
        _pb_front.y = transform.position.y;

        // Projections land on the infinite line through the two nodes, not clamped to the segment;
        // isPp2 later detects when they fall past an end.
        Vector3 _pp = projectOnSegment(nodes[currentNode], nodes[currentNode + 1], _pb);
        _pp.y = transform.position.y;
        Vector3 _pp2 = projectOnSegment(nodes[currentNodepp2], nodes[currentNodepp2 + 1], _pb);
        _pp2.y = transform.position.y;

        // Keeps its own height and is used only for the distance to the next waypoint.
        Vector3 _pp_front = projectOnSegment(nodes[currentNode], nodes[currentNode + 1], _pb_front);

        // Both look-ahead points step along the active segment's direction, including _pd2 whose
        // base _pp2 lies on the trailing segment.
        Vector3 d = Vector3.Normalize(nodes[currentNode + 1].position - nodes[currentNode].position);
        Vector3 _pd = _pp + lookDistance * d;
        _pd.y = transform.position.y;
        Vector3 _pd2 = _pp2 + lookDistance * d;
        _pd2.y = transform.position.y;

        Vector3 _pm = Vector3.Lerp(_pb, _pd, .5f);
        _pm.y = transform.position.y;
        Vector3 _pm2 = Vector3.Lerp(_pb, _pd2, .5f);
        _pm2.y = transform.position.y;

        capsuleDebugpb.transform.position = _pb;
        capsuleDebugpd.transform.position = _pd;
        capsuleDebugpd2.transform.position = _pd2;
        capsuleDebugpp.transform.position = _pp;
        capsuleDebugpp2.transform.position = _pp2;
        capsuleDebugpbFront.transform.position = _pb_front;
        capsuleDebugpm.transform.position = _pm;
        capsuleDebugpm2.transform.position = _pm2;

        // After LookAt the capsule's forward points from pm to pd; the -90 turn about its local Y
        // makes local z horizontal and perpendicular to pb→pd.
        capsuleDebugpm.transform.LookAt(_pd);
        capsuleDebugpm2.transform.LookAt(_pd2);
        capsuleDebugpm.transform.Rotate(0, -90, 0, Space.Self);
        capsuleDebugpm2.transform.Rotate(0, -90, 0, Space.Self);


        Vector3 axisPlane = new Vector3(0, 0, -10);
        // Multiplying a Vector3 by a Matrix4x4 converts it to a Vector4 with w = 0, so translation
        // is ignored and pr lies on the perpendicular through pm.
        Vector3 pr = capsuleDebugpm.transform.position + (Vector3)(capsuleDebugpm.transform.localToWorldMatrix * axisPlane);
        Vector3 pr2 = capsuleDebugpm2.transform.position + (Vector3)(capsuleDebugpm2.transform.localToWorldMatrix * axisPlane);

        ClosestPointsOnTwoLines(out Vector3 p11, out Vector3 p12, _pb, _pp2 - _pb, _pm, pr - _pm);
        ClosestPointsOnTwoLines(out Vector3 p21, out Vector3 p22, _pb, _pp2 - _pb, _pm2, pr2 - _pm2);

        // Slope-intercept form in XZ: the active segment line z = m·x + q meets the perpendicular
        // bisector of pb→pd through pm. Example: segment along z = 0, pb (0,-4), pd (4,0) gives
        // slope 1, perpendicular -1, pm (2,-2), q 0, so the point is (0,0), 4 units from both pb
        // and pd.
        float angularCoefficientp1 = computeAngularCoeff(_pb, _pd);
        float angularCoefficientpm = computeAngularCoeff(nodes[currentNode].position, nodes[currentNode + 1].position);
        float qpm = computeQ(angularCoefficientpm, nodes[currentNode].position);
        float angularCoefficient_pm_perp = -(1 / angularCoefficientp1);
        float q_pm_perp = computeQ(angularCoefficient_pm_perp, _pm);
        Vector3 current_ICR_rotation;
        current_ICR_rotation.x = (qpm - q_pm_perp) / (angularCoefficient_pm_perp - angularCoefficientpm);
        current_ICR_rotation.z = angularCoefficient_pm_perp * current_ICR_rotation.x + q_pm_perp;
        current_ICR_rotation.y = transform.position.y;
        capsuleDebugtrajpoint.transform.position = current_ICR_rotation;

        // The same construction for the trailing segment and _pd2.
        float angularCoefficientpp = computeAngularCoeff(nodes[currentNodepp2].position, nodes[currentNodepp2 + 1].position);
        float qpp = computeQ(angularCoefficientpp, nodes[currentNodepp2].position);
        float angularCoefficientp2 = computeAngularCoeff(_pb, _pd2);
        float angularCoefficient_pm_perp2 = -(1 / angularCoefficientp2);
        float q_pm_perp2 = computeQ(angularCoefficient_pm_perp2, _pm2);
        Vector3 next_ICR_rotation;
        next_ICR_rotation.x = (qpp - q_pm_perp2) / (angularCoefficient_pm_perp2 - angularCoefficientpp);
        next_ICR_rotation.z = angularCoefficient_pm_perp2 * next_ICR_rotation.x + q_pm_perp2;
        next_ICR_rotation.y = transform.position.y;


        // When _pp falls beyond either end of the active segment, the trailing segment drives
        // steering instead.
        if (isPp2(nodes[currentNode], nodes[currentNode + 1], _pp))
        {


            // t2 is where the line pb→pp2 meets the perpendicular through pm2; it only positions a
            // debug capsule.
            float slope = computeAngularCoeff(_pb, _pp2);

            float b = computeQ(slope, _pp2);
            Vector3 t2;
            t2.x = (q_pm_perp2 - b) / (slope - angularCoefficient_pm_perp2);
            t2.y = transform.position.y;
            t2.z = slope * t2.x + b;
            capsuleDebugdirection2.transform.position = t2;

            // The centre lies on the line pb→pp2 and on the line from pm2 through
            // next_ICR_rotation, the perpendicular bisector of pb→pd2.
            _ICR2 = ComputeICR(_pp2, _pb, _pm2, next_ICR_rotation);

            float computedAlpha = ComputeAlpha(_ICR2, _pb, _pb_front) * gainFactor;
            wheelFL.steerAngle = computedAlpha;
            wheelFR.steerAngle = computedAlpha;
            Debug.Log("alpha = " + computedAlpha.ToString());
            // The clamped value is the one left on the wheels. Example: raw 20, gainFactor 2,
            // maxSteerAngle 30 gives 40, stored as 30.
            if (computedAlpha > maxSteerAngle)
            {
                computedAlpha = maxSteerAngle;
            }
            if (computedAlpha < -maxSteerAngle)
            {
                computedAlpha = -maxSteerAngle;
            }
            wheelFL.steerAngle = computedAlpha;
            wheelFR.steerAngle = computedAlpha;
        }
        else
        {
            float slope = computeAngularCoeff(_pb, _pp);

            float b = computeQ(slope, _pp);
            Vector3 t;
            t.x = (q_pm_perp - b) / (slope - angularCoefficient_pm_perp);
            t.y = transform.position.y;
            t.z = slope * t.x + b;
            capsuleDebugdirection.transform.position = t;

            _ICR = ComputeICR(_pp, _pb, _pm, current_ICR_rotation);

            // Unsigned angle from acos; it is only logged, and the signed ComputeAlpha result
            // steers.
            float angle_pbpptransf = computeAlpha(_pb, _pb_front, _ICR);
            float computedAlpha = ComputeAlpha(_ICR, _pb, _pb_front) * gainFactor;
            wheelFL.steerAngle = computedAlpha;
            wheelFR.steerAngle = computedAlpha;
            Debug.Log("alpha = " + computedAlpha.ToString());
            Debug.Log("angle = " + angle_pbpptransf.ToString());
            if (computedAlpha > maxSteerAngle)
            {
                computedAlpha = maxSteerAngle;
            }
            if (computedAlpha < -maxSteerAngle)
            {
                computedAlpha = -maxSteerAngle;
            }
            wheelFL.steerAngle = computedAlpha;
            wheelFR.steerAngle = computedAlpha;
        }

        // Runs before the waypoint index can advance, so the lines match the segment used for
        // steering in this step.
        drawLineRenderer();

        // Magnitude of the rigidbody velocity.
        float speed = Mathf.Sqrt((Mathf.Pow(rb.velocity.x, 2)) + (Mathf.Pow(rb.velocity.y, 2)) + (Mathf.Pow(rb.velocity.z, 2)));
        currentSteer = wheelFR.steerAngle;

        // Mode comes from the height of the segment's two nodes; equal heights count as flat.
        if (nodes[currentNode].position.y < nodes[currentNode + 1].position.y)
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
        else if (nodes[currentNode].position.y > nodes[currentNode + 1].position.y)
        {
            wheelFL.motorTorque = 0;
            wheelFR.motorTorque = 0;
            wheelRL.motorTorque = 0;
            wheelRL1.motorTorque = 0;
            wheelRR.motorTorque = 0;
            wheelRR1.motorTorque = 0;
            Debug.Log("Discesa");
            // A speed above 5 on a descent applies negative motor torque to slow the car.
            if (speed > 5)
            {
                maxMotorTorque = 2000;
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
            if (speed < 6)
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

        // On the last segment all torque is cut and a brake torque of 50 is applied.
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

        // Records rear-left torque before the slowdown override below can change it.
        currentTorque = wheelRL.motorTorque;

        float distance = Vector3.Distance(_pp_front, nodes[currentNode + 1].position);
        // currentAngle is not assigned anywhere in this class. When it is non-zero, half of
        // maxMotorTorque replaces every torque set above while within 8 units of the next node,
        // even on the last segment.
        if (currentAngle != 0 && distance < 8)
        {
            wheelFL.motorTorque = maxMotorTorque / 2;
            wheelFR.motorTorque = maxMotorTorque / 2;
            wheelRL.motorTorque = maxMotorTorque / 2;
            wheelRL1.motorTorque = maxMotorTorque / 2;
            wheelRR.motorTorque = maxMotorTorque / 2;
            wheelRR1.motorTorque = maxMotorTorque / 2;
            Debug.Log("Rallento");
        }

        // Advances at most one waypoint per step.
        if (distance < 3)
        {
            currentNode++;

        }
        // Example: with 5 nodes, moving from segment 3 makes currentNode 4, and 4 + 1 == 5 resets
        // it to 0.
        if (currentNode + 1 == nodes.Count)
        {
            currentNode = 0;
        }

        // Resyncs the trailing index once its own projection has left its segment and the active
        // projection is inside. _pp is from the start of this step, but currentNode may already
        // have advanced.
        if (isPp2(nodes[currentNodepp2], nodes[currentNodepp2 + 1], _pp2) && !isPp2(nodes[currentNode], nodes[currentNode + 1], _pp))
        {
            currentNodepp2 = currentNode;
        }

        capsuleDebugICR.transform.position = _ICR;
        capsuleDebugICR2.transform.position = _ICR2;
        Destroy(plane0ICR);
        Destroy(plane1ICR);
    }







    /// <summary>
    /// Closest points on two infinite lines. d = a·e − b² is zero for parallel lines, which return
    /// false with both outputs zeroed; otherwise s and t are the line parameters of the closest
    /// points.
    /// </summary>
    public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {
        closestPointLine1 = Vector3.zero;
        closestPointLine2 = Vector3.zero;

        float a = Vector3.Dot(lineVec1, lineVec1);
        float b = Vector3.Dot(lineVec1, lineVec2);
        float e = Vector3.Dot(lineVec2, lineVec2);

        float d = a * e - b * b;

        //lines are not parallel
        if (d != 0.0f)
        {
            Vector3 r = linePoint1 - linePoint2;
            float c = Vector3.Dot(lineVec1, r);
            float f = Vector3.Dot(lineVec2, r);

            float s = (b * f - c * e) / d;
            float t = (a * f - c * b) / d;

            closestPointLine1 = linePoint1 + lineVec1 * s;
            closestPointLine2 = linePoint2 + lineVec2 * t;

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Signed angle in degrees, seen from the centre, turning from the rear midpoint to the front
    /// midpoint about the car's up axis. With centre (0,0), pb (0,-4) and pbFront (4,-4), it is
    /// -45, a left turn.
    /// </summary>
    private float ComputeAlpha(Vector3 icr, Vector3 pb, Vector3 pbFront)
    {
        Vector3 pb_minus_icr = pb - icr;
        Vector3 pbFront_minus_icr = pbFront - icr;


        return Vector3.SignedAngle(Vector3.Normalize(pb_minus_icr), Vector3.Normalize(pbFront_minus_icr), transform.localToWorldMatrix * Vector3.up);

    }

    /// <summary>
    /// Projects pb orthogonally onto the line through node0 and node1 by building two temporary
    /// planes that share that line as their local z axis. Their local y axes are perpendicular, so
    /// zeroing local y in each removes both perpendicular components in turn.
    /// </summary>
    public Vector3 projectOnSegment(Transform node0, Transform node1, Vector3 pb)
    {
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        GameObject denominatorPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);

        var mc = plane.GetComponent<MeshCollider>();
        var mcDenom = denominatorPlane.GetComponent<MeshCollider>();

        mcDenom.enabled = false;
        mc.enabled = false;
        Vector3 center = node1.position + node0.position;
        center /= 2;
        denominatorPlane.transform.position = center;
        plane.transform.position = center;

        plane.transform.LookAt(node0);
        denominatorPlane.transform.LookAt(node0);


        // Rolls this plane 90 degrees about its forward axis; LookAt left the roll at 0, so its
        // normal is now perpendicular to the other plane's normal.
        plane.transform.rotation = Quaternion.Euler(new Vector3(plane.transform.rotation.eulerAngles.x, plane.transform.rotation.eulerAngles.y, 90));

        GameObject compensator = new GameObject();
        compensator.transform.position = pb;

        // SetParent keeps the world position, so the local y that is zeroed is the distance from
        // the plane.
        compensator.transform.SetParent(denominatorPlane.transform);
        compensator.transform.localPosition = new Vector3(compensator.transform.localPosition.x, 0, compensator.transform.localPosition.z);
        compensator.transform.SetParent(plane.transform);
        compensator.transform.localPosition = new Vector3(compensator.transform.localPosition.x, 0, compensator.transform.localPosition.z);




        GameObject punto0 = new GameObject();
        GameObject punto1 = new GameObject();
        punto0.transform.position = node0.position;
        punto1.transform.position = node1.position;
        punto0.transform.LookAt(node1);
        punto1.transform.LookAt(node0);

        // Leaves each node facing the other, the same orientation that isPp2 sets and relies on.
        node0.transform.LookAt(node1);
        node1.transform.LookAt(node0);



        Destroy(punto0);
        Destroy(punto1);
        // Destroy is deferred to the end of the frame, so compensator's position can still be read
        // here. compensator is a child of plane by now and is destroyed with it.
        Destroy(denominatorPlane);
        Destroy(plane);
        return compensator.transform.position;

    }



    /// <summary>
    /// Intersection of two 3D lines. The coplanarity and parallel tests use absolute tolerances, so
    /// they scale with vector length. Example: (0,0,0)+s(1,0,0) and (2,1,0)+t(0,1,0) gives s = 2
    /// and the point (2,0,0).
    /// </summary>
    public static bool LineLineIntersection(out Vector3 intersection, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {
        Vector3 lineVec3 = linePoint2 - linePoint1;
        Vector3 crossVec1and2 = Vector3.Cross(lineVec1, lineVec2);
        Vector3 crossVec3and2 = Vector3.Cross(lineVec3, lineVec2);

        float planarFactor = Vector3.Dot(lineVec3, crossVec1and2);

        //is coplanar, and not parrallel
        if (Mathf.Abs(planarFactor) < 0.0001f
                && crossVec1and2.sqrMagnitude > 0.0001f)
        {
            float s = Vector3.Dot(crossVec3and2, crossVec1and2)
                    / crossVec1and2.sqrMagnitude;
            intersection = linePoint1 + (lineVec1 * s);
            return true;
        }
        else
        {
            intersection = Vector3.zero;
            return false;
        }
    }

    public bool projectOnSegment1(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // plane1's collider is disabled so the ray starting on it cannot hit it; only plane0 is
        // left to hit on layer 9.
        var planeCollider1 = plane1ICR.GetComponent<MeshCollider>();
        planeCollider1.enabled = false;

        plane0ICR.layer = 9;
        plane1ICR.layer = 9;
        plane0ICR.transform.position = p0;
        plane1ICR.transform.position = p2;

        plane0ICR.transform.LookAt(p1);
        plane1ICR.transform.LookAt(p3);



        // The plane primitive is 10 by 10 units, so this scale gives a 1 by 1000 unit strip along
        // local z; the roll below stands it on edge along p0→p1.
        plane0ICR.transform.localScale = new Vector3(.1f, .1f, 100);
        plane1ICR.transform.localScale = new Vector3(.1f, .1f, 100);
        plane0ICR.transform.Rotate(0, 0, -90);
        plane1ICR.transform.Rotate(0, 0, -90);

        junkBool = false;

        // The mask selects only layer 9, the layer both strips were moved to.
        int layerMask = 1 << 9;
        if (Physics.Raycast(p2, p3 - p2, out RaycastHit hit, Mathf.Infinity, layerMask))
        {
            _ICR = hit.point;
            capsuleDebugICR.transform.position = _ICR;
            return true;
        }
        else return false;

    }

    /// <summary>
    /// Returns true when pp is not strictly between the nodes. With each node facing the other, a
    /// point between them has positive local z for both; a point past either end, or exactly on a
    /// node, fails that test.
    /// </summary>
    public bool isPp2(Transform node0, Transform node1, Vector3 pp)
    {
        node0.transform.LookAt(node1);
        node1.transform.LookAt(node0);

        Vector3 localPointNode0 = node0.transform.InverseTransformPoint(pp);
        Vector3 localPointNode1 = node1.transform.InverseTransformPoint(pp);

        if (localPointNode0.z > 0 && localPointNode1.z > 0)
        {
            return false;
        }
        else return true;

    }

    /// <summary>
    /// Intersects line pp–pb with line pm–randomPoint in XZ using a·x + b·z = c forms and Cramer's
    /// rule. With the example above this gives (0,0). Near-parallel lines (|delta| ≤ 0.0001) return
    /// Vector3.zero.
    /// </summary>
    private Vector3 ComputeICR(Vector3 pp, Vector3 pb, Vector3 pm, Vector3 randomPoint)
    {
        Vector3 t = Vector3.zero;

        Vector3 Point1 = pp;
        Vector3 Point2 = pb;
        Vector3 Point3 = pm;
        Vector3 Point4 = randomPoint;

        Point1.y = transform.position.y;
        Point2.y = transform.position.y;
        Point3.y = transform.position.y;
        Point4.y = transform.position.y;

        float a1 = Point2.z - Point1.z;
        float b1 = Point1.x - Point2.x;
        float c1 = a1 * (Point1.x) + b1 * (Point1.z);

        float a2 = Point3.z - Point4.z;
        float b2 = Point4.x - Point3.x;
        float c2 = a2 * (Point4.x) + b2 * (Point4.z);

        float delta = a1 * b2 - a2 * b1;
        if ((delta <= 0.0001) && (delta >= -0.0001))
            Debug.Log("lines are parallel");
        else
        {
            t.x = (b2 * c1 - b1 * c2) / delta;
            t.y = transform.position.y;
            t.z = (a1 * c2 - a2 * c1) / delta;
        }
        return t;
    }





    private Vector3 Computeicr(Vector3 pp, Vector3 pb, Vector3 pm, Vector3 trajPoint)
    {

        return new Vector3();


    }

    /// <summary>
    /// Draws both lines as rays in both directions from each of their points, so they show as long
    /// segments in the Scene view.
    /// </summary>
    private void DrawDebugICR(Vector3 pp, Vector3 pb, Vector3 pm, Vector3 randomPoint)
    {
        Debug.DrawRay(pp, pp - pb, Color.yellow);
        Debug.DrawRay(pp, -(pp - pb), Color.yellow);
        Debug.DrawRay(pb, pp - pb, Color.yellow);
        Debug.DrawRay(pb, -(pp - pb), Color.yellow);

        Debug.DrawRay(pm, pm - randomPoint, Color.red);
        Debug.DrawRay(pm, randomPoint - pm, Color.red);
        Debug.DrawRay(randomPoint, pm - randomPoint, Color.red);
        Debug.DrawRay(randomPoint, randomPoint - pm, Color.red);
    }

    private void DrawDebugAlpha(Vector3 pb, Vector3 pbFront, Vector3 icr)
    {
        Debug.DrawRay(icr, pb - icr, Color.magenta);
        Debug.DrawRay(icr, pbFront - icr, Color.magenta);
    }

    private void DrawLines(Vector3 pm, Vector3 icr, Vector3 pb, Vector3 pbFront)
    {
        Debug.DrawRay(pb, pb - icr, Color.black);
        Debug.DrawRay(pbFront, pbFront - icr, Color.magenta);
        Debug.DrawRay(pm, pm - icr, Color.green);
    }

    /// <summary>
    /// Unsigned angle in degrees between the directions from ICR to the two midpoints, in the range
    /// 0 to 180.
    /// </summary>
    private float computeAlpha(Vector3 pb, Vector3 pbFront, Vector3 ICR)
    {
        Vector3 pbNorm = Vector3.Normalize(pb - ICR);
        Vector3 pbFrontNorm = Vector3.Normalize(pbFront - ICR);
        float r = Vector3.Dot(pbFrontNorm, pbNorm);
        return Mathf.Acos(r) * (180 / Mathf.PI);
    }

    private bool isPositiveAngle(Vector3 icr)
    {
        // True when the point lies to the car's right, positive x in its local space.
        icr = transform.worldToLocalMatrix.MultiplyPoint(icr);
        if (icr.x > 0) return true;
        else return false;
    }
    /// <summary>
    /// Slope dz/dx in XZ. Example: (0,0) and (2,4) give 2. Equal x values give an infinite slope,
    /// or NaN if both points coincide.
    /// </summary>
    private float computeAngularCoeff(Vector3 p1, Vector3 p2)
    {
        Vector3 point1 = p1;
        Vector3 point2 = p2;


        point2.y = 0;
        point1.y = 0;
        float m = (point1.z - point2.z) / (point1.x - point2.x);
        return m;
    }

    /// <summary>
    /// Intercept z − x·m of the line through point1 with slope m; for example, m = 2 through (1,5)
    /// gives 3.
    /// </summary>
    private float computeQ(float m, Vector3 p1)
    {
        Vector3 point1 = p1;
        p1.y = transform.position.y;

        float q = point1.z - (point1.x * m);
        return q;
    }


    /// <summary>
    /// Chooses between the trailing-segment and active-segment capsules with the same isPp2 test as
    /// steering, reading positions set earlier in this physics step.
    /// </summary>
    private void drawLineRenderer()
    {

        Color CarDebugColor = new Color(0.9432f, 0.6671f, 0.1468f, 0f);
        Color LaneDebugColor = new Color(0.3692f, 0.3794f, 0.3794f, 0f);
        if (isPp2(nodes[currentNode], nodes[currentNode + 1], capsuleDebugpp.transform.position))
        {

            lr1.SetPosition(0, capsuleDebugpb.transform.position);
            lr1.SetPosition(1, capsuleDebugpp2.transform.position);

            lr2.SetPosition(0, capsuleDebugpb.transform.position);
            lr2.SetPosition(1, capsuleDebugpd2.transform.position);

            lr3.SetPosition(0, capsuleDebugpm2.transform.position);
            lr3.SetPosition(1, capsuleDebugICR2.transform.position);

            lr4.SetPosition(0, capsuleDebugpb.transform.position);
            lr4.SetPosition(1, capsuleDebugICR2.transform.position);

            lr5.SetPosition(0, capsuleDebugpbFront.transform.position);
            lr5.SetPosition(1, capsuleDebugICR2.transform.position);

            lr6.SetPosition(0, nodes[currentNode].transform.position);
            lr6.SetPosition(1, nodes[currentNode + 1].transform.position);
            lr1.material.color = LaneDebugColor;
            lr2.material.color = CarDebugColor;
            lr3.material.color = Color.green;
            lr4.material.color = Color.yellow;
            lr5.material.color = Color.blue;


        }

        else
        {


            lr1.SetPosition(0, capsuleDebugpb.transform.position);
            lr1.SetPosition(1, capsuleDebugpp.transform.position);

            lr2.SetPosition(0, capsuleDebugpb.transform.position);
            lr2.SetPosition(1, capsuleDebugpd.transform.position);

            lr3.SetPosition(0, capsuleDebugpm.transform.position);
            lr3.SetPosition(1, capsuleDebugICR.transform.position);

            lr4.SetPosition(0, capsuleDebugpb.transform.position);
            lr4.SetPosition(1, capsuleDebugICR.transform.position);

            lr5.SetPosition(0, capsuleDebugpbFront.transform.position);
            lr5.SetPosition(1, capsuleDebugICR.transform.position);
            lr1.material.color = LaneDebugColor;
            lr2.material.color = CarDebugColor;
            lr3.material.color = Color.green;
            lr4.material.color = Color.yellow;
            lr5.material.color = Color.blue;

        }
    }
    private void OnGUI()
    {
        GUIStyle guiStyle = new GUIStyle();
        guiStyle.normal.textColor = Color.red;
        // The slider covers 20 to 100, and its value is copied into lookDistance on every GUI
        // event.
        userLD = GUI.HorizontalSlider(new Rect(0, 100, 100, 100), userLD, 20, 100);
        GUI.Label(new Rect(5, 110, 100, 100), "ICR Look ahead distance " + userLD, guiStyle);
        lookDistance = userLD;
    }
}
