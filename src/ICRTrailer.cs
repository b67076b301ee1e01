/*
 * Steers and drives a six-wheeled vehicle along a chain of path nodes using a turn-centre
 * construction. Each physics step, FixedUpdate projects the rear axle centre onto the current
 * segment and places a look-ahead point lookDistance further along it. It finds a turn centre
 * equidistant from the axle centre and that point, on the normal through the axle, then turns the
 * front wheels by the angle that centre spans between the axles, scaled by gainFactor and clamped
 * to maxSteerAngle. Rear-wheel torque is chosen from the segment's height change and the body
 * speed, and the target node advances once the front axle projection is within 3 units of it.
 * Start must run first, because it fills the node list that every later step indexes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ICRTrailer : MonoBehaviour
{
    /// <summary>
    /// Only its velocity is read, to get the speed that gates motor torque.
    /// </summary>
    public Rigidbody rb;
    /// <summary>
    /// Every transform below this one, at any depth, becomes a path node in the order
    /// GetComponentsInChildren returns them.
    /// </summary>
    public Transform path;
    /// <summary>
    /// Start node of the segment being followed; its end is currentNode + 1, so the list needs at
    /// least two nodes.
    /// </summary>
    private int currentNode = 0;
    public float counter = 0;
    public float maxSteerAngle;
    public WheelCollider wheelFL;
    public WheelCollider wheelFR;
    /// <summary>
    /// Only wheelRL and wheelRR set the rear axle centre; wheelRL1 and wheelRR1 just receive
    /// torque.
    /// </summary>
    public WheelCollider wheelRL;
    public WheelCollider wheelRL1;
    public WheelCollider wheelRR;
    public WheelCollider wheelRR1;
    /// <summary>
    /// The slope branches in FixedUpdate overwrite it, so the level branch applies whichever value
    /// was set last, which is the inspector value until a slope is met.
    /// </summary>
    public float maxMotorTorque;
    public float maxBrakeTorque;
    public float currentSpeed;
    public float maxSpeed;
    public float currentSteer;
    /// <summary>
    /// Turn centres from the two steering branches, mirrored onto debug capsules at the end of each
    /// step.
    /// </summary>
    public Vector3 _ICR;
    public Vector3 _ICR2;
    public GameObject capsuleDebugpb;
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
    public float gainFactor;

    /// <summary>
    /// Read in FixedUpdate to gate slowing near a node; nothing in this class assigns it.
    /// </summary>
    public float currentAngle;

    List<Transform> nodes;
    /// <summary>
    /// Start node of the fallback segment; it lags currentNode and catches up only once the current
    /// segment again contains the axle projection.
    /// </summary>
    int currentNodepp2;
    /// <summary>
    /// Distance ahead of the axle projection, along the current segment's direction, of the point
    /// the vehicle aims for.
    /// </summary>
    public float lookDistance;
    public float currentTorque;
    private bool junkBool = false;

    /// <summary>
    /// Strips reused by projectOnSegment1, created once in Start rather than on each call.
    /// </summary>
    private GameObject plane1ICR;
    private GameObject plane0ICR; 
    // Use this for initialization
    void Start()
    {
        plane1ICR= GameObject.CreatePrimitive(PrimitiveType.Plane);
        plane0ICR = GameObject.CreatePrimitive(PrimitiveType.Plane);
        junkBool = true;
        // The result includes path itself, which the check below skips, so only descendants become
        // nodes.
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
       

        Vector3 pb = wheelRR.transform.position + wheelRL.transform.position; //center of rear axis
        pb /= 2;
        // Points take the body's height so markers and turn centres share one level; the line
        // maths below reads only x and z.
        pb.y = transform.position.y;

        Vector3 pf = wheelFL.transform.position + wheelFR.transform.position; // center of front axis
        pf /= 2;
        pf.y = transform.position.y;

        // The foot of the perpendicular from the rear axle centre onto the line through the
        // current node pair; it may lie beyond either node, which isPp2 tests later.
        Vector3 pp = projectOnSegment(nodes[currentNode], nodes[currentNode + 1], pb); //point straightforward on pb
        pp.y = transform.position.y;

        // The same projection onto the fallback segment; it equals pp whenever both indices match.
        Vector3 pp2 = projectOnSegment(nodes[currentNodepp2], nodes[currentNodepp2 + 1], pb); //random point straightforward on pb
        pp2.y = transform.position.y;

        // Left unflattened and used only for the distance to the next node.
        Vector3 pfProjected = projectOnSegment(nodes[currentNode], nodes[currentNode + 1], pf);  //random point straightforward on pf

        // Direction of the current pair, used for both look-ahead points even when pp2 lies on the
        // fallback segment.
        Vector3 normalizedDirection = Vector3.Normalize(nodes[currentNode + 1].position - nodes[currentNode].position);


        //punti per l'icr
        Vector3 pd = pp + lookDistance * normalizedDirection;
        pd.y = transform.position.y;

        Vector3 pd2 = pp2 + lookDistance * normalizedDirection;
        pd2.y = transform.position.y;

        // Midpoint of the axle centre and the look-ahead point, through which the perpendicular
        // bisector passes.
        Vector3 pm = Vector3.Lerp(pb, pd, 0.5f);
        pm.y = transform.position.y;


        Vector3 pm2 = Vector3.Lerp(pb, pd2, 0.5f);
        pm2.y = transform.position.y;


        capsuleDebugpb.transform.position = pb;
        capsuleDebugpd.transform.position = pd;
        capsuleDebugpd2.transform.position = pd2;
        capsuleDebugpp.transform.position = pp;
        capsuleDebugpp2.transform.position = pp2;
        capsuleDebugpm.transform.position = pm;
        capsuleDebugpm2.transform.position = pm2;


        //create plane
        capsuleDebugpm.transform.LookAt(pd);
        capsuleDebugpm2.transform.LookAt(pd2);
        capsuleDebugpm.transform.Rotate(0, -90, 0, Space.Self);
        capsuleDebugpm2.transform.Rotate(0, -90, 0, Space.Self);

        Vector3 axisPlane = new Vector3(0, 0, -10);

        // The matrix product turns axisPlane into a vector with w of zero, so it is rotated and
        // scaled as a direction, not moved as a point.
        Vector3 v1globalFront = capsuleDebugpm.transform.position + (Vector3)(capsuleDebugpm.transform.localToWorldMatrix * axisPlane);
        Vector3 v1globalFront2 = capsuleDebugpm2.transform.position + (Vector3)(capsuleDebugpm2.transform.localToWorldMatrix * axisPlane);
        
        // Closest points, in three dimensions, between the axle's normal towards pp2 and each
        // bisector line.
        ClosestPointsOnTwoLines(out Vector3 intersectionA, out Vector3 intersectionB, pb, pp2 - pb, pm, v1globalFront - pm);
        ClosestPointsOnTwoLines(out Vector3 intersectionAFront, out Vector3 intersectionBFront, pb, pp2 - pb, pm2, v1globalFront2 - pm2);

        // Slopes here are dz/dx in the horizontal plane, and lines are written z = m x + q.
        float m = computeAngularCoeff(pb, pd);

        // Derive the line equation for the chord of reference
        float mgiusto = computeAngularCoeff(nodes[currentNode].position, nodes[currentNode + 1].position);

        float qgiusto = computeQ(mgiusto, nodes[currentNode].position);

        // Derive the line equation for the perpendicular bisector of the radius

        float mp = -(1 / m);

        float qp = computeQ(mp, pm);

        // Compute ICR coordinate

        Vector3 ICR; 
        // Where the bisector meets the current segment's line. Example: pb (0,0) and pd (4,2) in
        // x,z give m 0.5, mp -2, pm (2,1) and qp 5; a segment along z = 0 gives x = (0 - 5) / (-2
        // - 0) = 2.5 and z 0, which is 2.5 from both pb and pd.
        ICR.x = (qgiusto - qp) / (mp - mgiusto);
        ICR.z = mp * ICR.x + qp;
        ICR.y = transform.position.y;
        capsuleDebugtrajpoint.transform.position = ICR;

        float mgiustopp2 = computeAngularCoeff(nodes[currentNodepp2].position, nodes[currentNodepp2 + 1].position);

        float qgiustopp2 = computeQ(mgiustopp2, nodes[currentNodepp2].position);

        float mbigproj = computeAngularCoeff(pb, pd2);

        float mpp2 = -(1 / mbigproj);

        float qpp2 = computeQ(mpp2, pm2);
        
        // ICR2
        Vector3 ICR2;

        // The same construction on the fallback segment, using pd2 and pm2.
        ICR2.x = (qgiustopp2 - qpp2) / (mpp2 - mgiustopp2);
        ICR2.z = mpp2 * ICR2.x + qpp2;
        ICR2.y = transform.position.y;

        float mTan1, qTan1, mTan2, qTan2;
        Vector3 intersectionTan1, intersectionTan2;
        // True when pp lies at or past either end of the current segment; the fallback segment
        // then steers, otherwise the current one does.
        if (isPp2(nodes[currentNode], nodes[currentNode + 1], pp))
        {
            // The line from the axle centre through pp2, crossed with the bisector through pm2;
            // the crossing only places a marker and aims the drawn rays.
            mTan1 = computeAngularCoeff(pb, pp2);
            qTan1 = computeQ(mTan1, pp2);
            intersectionTan1.x = ( qpp2 - qTan1) / (mTan1 - mpp2);
            intersectionTan1.y = transform.position.y;
            intersectionTan1.z = mTan1 * intersectionTan1.x + qTan1;
            capsuleDebugdirection2.transform.position = intersectionTan1;

            // This lies on the pb to pp2 normal and on the bisector of pb and pd2, so it is the
            // centre of the circle through both points whose tangent at pb runs along the segment.
            // For near-parallel lines, ComputeICR returns the world origin.
            _ICR2 = ComputeICR(pp2, pb, pm2, ICR2);

            // Signed angle at the turn centre between the rays to the rear and front axle centres,
            // about the body's up axis. For a centre 10 to the side of pb with a wheelbase of 5,
            // this is atan(5/10), about 26.6 degrees, which is the bicycle-model steer angle; the
            // wheels get it times gainFactor.
            float alpha = ComputeAlpha(_ICR2, pb, pf) * gainFactor;
            DrawLines(pm2, intersectionTan1, pb, pf);
            // The unclamped angle is replaced by the clamped one before the step ends, so only the
            // clamped value reaches the physics step.
            wheelFL.steerAngle = alpha;
            wheelFR.steerAngle = alpha;
            Debug.Log("alpha = " + alpha);

            
            // Clamp to plus or minus maxSteerAngle; with a limit of 30, 42 becomes 30 and -50
            // becomes -30.
            if (alpha > maxSteerAngle)
            {
                alpha = maxSteerAngle;
            }
            if(alpha<-maxSteerAngle)
            {
                alpha= -maxSteerAngle;
            }
            wheelFL.steerAngle = alpha;
            wheelFR.steerAngle = alpha;
        }
        else
        {
            // The same tangent crossing, built on the current segment through pp and the bisector
            // through pm.
            mTan2 = computeAngularCoeff(pb, pp);
            qTan2 = computeQ(mTan2, pp);
            intersectionTan2.x = (qp - qTan2) / (mTan2 - mp);
            intersectionTan2.y = transform.position.y;
            intersectionTan2.z = mTan2 * intersectionTan2.x + qTan2;
            capsuleDebugdirection.transform.position = intersectionTan2;

            // The same turn-centre construction on the current segment; angle1 is unsigned, 0 to
            // 180 degrees, and is only logged.
            _ICR = ComputeICR(pp, pb, pm, ICR);
            float angle1 = computeAlpha(pb, pf, _ICR);
            // Derive the Ackermann steering angle

            float alpha = ComputeAlpha(_ICR, pb, pf) * gainFactor;

            DrawLines(pm, intersectionTan2, pb, pf);
            wheelFL.steerAngle = alpha;
            wheelFR.steerAngle = alpha;
            Debug.Log("alpha = " + alpha);
            Debug.Log("angle = " + angle1);
            if (alpha > maxSteerAngle)
            {
                alpha = maxSteerAngle;
            }
            if (alpha < -maxSteerAngle)
            {
                alpha = -maxSteerAngle;
            }
            wheelFL.steerAngle = alpha;
            wheelFR.steerAngle = alpha;
        }

        // Magnitude of the body's velocity.
        float speed = Mathf.Sqrt(Mathf.Pow(rb.velocity.x, 2) +
                                Mathf.Pow(rb.velocity.y, 2) +
                                Mathf.Pow(rb.velocity.z, 2));
        currentSteer = wheelFR.steerAngle;
        // The segment's height change picks the drive mode: rising towards the next node, falling,
        // or exactly equal heights.
        if ((nodes[currentNode].position.y < nodes[currentNode + 1].position.y))
        {
            if (speed < 4)
            {
                // Sets maxMotorTorque to 4000 and keeps it, so a later level segment also drives
                // at 4000.
                maxMotorTorque = 50 * 80;
                wheelRL.motorTorque = maxMotorTorque;
                wheelRL1.motorTorque = maxMotorTorque;
                wheelRR.motorTorque = maxMotorTorque;
                wheelRR1.motorTorque = maxMotorTorque;
                Debug.Log("Salita");
            }
            else
            {
                wheelRL.motorTorque = 0;
                wheelRR.motorTorque = 0;
                wheelRL1.motorTorque = 0;
                wheelRR1.motorTorque = 0;
                Debug.Log("Salita");
            }
        }
        else if ((nodes[currentNode].position.y > nodes[currentNode + 1].position.y))
        {
            // Below 2, drives lightly at 100 while braking every wheel at 50; brake torque is
            // written only here, so it stays on in later steps.
            if (speed < 2)
            {
                maxMotorTorque = 50 * 2;
                wheelRL.motorTorque = maxMotorTorque;
                wheelRL1.motorTorque = maxMotorTorque;
                wheelRR.motorTorque = maxMotorTorque;
                wheelRR1.motorTorque = maxMotorTorque;
                wheelFL.brakeTorque = 50;
                wheelFR.brakeTorque = 50;
                wheelRL.brakeTorque = 50;
                wheelRL1.brakeTorque = 50;
                wheelRR.brakeTorque = 50;
                wheelRR1.brakeTorque = 50;
                Debug.Log("Discesa");
            }
            else
            {
                wheelRL.motorTorque = 0;
                wheelRL1.motorTorque = 0;
                wheelRR.motorTorque = 0;
                wheelRR1.motorTorque = 0;
                Debug.Log("Discesa");
                
            }
        }
        else
        {
            // Level ground drives with whatever maxMotorTorque holds below speed 6 and coasts at
            // or above it.
            if (speed < 6)
            {
                Debug.Log("Piano");
                wheelRL.motorTorque = ( maxMotorTorque);
                wheelRL1.motorTorque = ( maxMotorTorque);
                wheelRR.motorTorque = ( maxMotorTorque);
                wheelRR1.motorTorque = (maxMotorTorque);
            }
            else
            {
                wheelRL.motorTorque = 0;
                wheelRL1.motorTorque = 0;
                wheelRR.motorTorque = 0;
                wheelRR1.motorTorque = 0;
                Debug.Log("Piano");
            }
               
        }
        // Records the torque before the slowdown below may change it.
        currentTorque = wheelRL.motorTorque;

        // Uses the unflattened front axle projection, so the height difference to the node counts.
        float distanceToTarget = Vector3.Distance(pfProjected, nodes[currentNode + 1].position);
        // Sets half of maxMotorTorque even where the branch above cut torque to zero; both sides
        // of & are evaluated.
        if (currentAngle != 0 & distanceToTarget < 8)
        {
            wheelRL.motorTorque = maxMotorTorque / 2;
            wheelRL1.motorTorque = maxMotorTorque / 2;
            wheelRR.motorTorque = maxMotorTorque / 2;
            wheelRR1.motorTorque = maxMotorTorque / 2;
            Debug.Log("Rallento");
        }
        // Advances within 3 units of the target. With 5 nodes, index 3 becomes 4, and 4 + 1 equals
        // the count, so it wraps to 0 and the last-to-first segment is never followed.
        if (distanceToTarget < 3)
        {
            currentNode++;
        }
        if (currentNode + 1 == nodes.Count)
        {
            currentNode = 0;
        }


        // The fallback index jumps to the current one once its own projection has run off its
        // segment while pp lies inside the current one; pp dates from before any advance in this
        // step.
        if (isPp2(nodes[currentNodepp2], nodes[currentNodepp2 + 1], pp2) && !isPp2(nodes[currentNode], nodes[currentNode + 1], pp))
        {
            currentNodepp2 = currentNode;
        }

        capsuleDebugICR.transform.position = _ICR;
        capsuleDebugICR2.transform.position = _ICR2;
    }

    /// <summary>
    /// Solves for the parameters s and t of the two infinite lines' closest points; d is zero only
    /// for parallel lines, which leave both outputs at the origin and return false. Example:
    /// (0,0,0) along (1,0,0) and (2,1,0) along (0,0,1) give a 1, b 0, e 1, d 1, c -2, f 0, so s 2
    /// and t 0, yielding (2,0,0) and (2,1,0).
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
    /// The axis is up multiplied by the local-to-world matrix, which treats it as a direction.
    /// </summary>
    float ComputeAlpha(Vector3 icr, Vector3 pb, Vector3 pbFront)
    {
        Vector3 icrPb = pb - icr;
        Vector3 icrPbFront = pbFront - icr;

        return Vector3.SignedAngle(Vector3.Normalize(icrPb), Vector3.Normalize(icrPbFront), transform.localToWorldMatrix * Vector3.up);

    }
    /// <summary>
    /// Projects pb onto the infinite line through the nodes using scene objects. Both temporary
    /// planes sit at the nodes' midpoint facing node0, one rolled 90 degrees, so they are
    /// perpendicular and share that line. Zeroing a helper's local y in one frame and then the
    /// other removes both offsets across the line. The result can lie outside the segment.
    /// Colliders are disabled so the planes stay out of physics until destroyed. It also turns both
    /// nodes to face each other.
    /// </summary>
    public Vector3 projectOnSegment(Transform node0, Transform node1, Vector3 pb)
    {
        GameObject plane0 = GameObject.CreatePrimitive(PrimitiveType.Plane);
        GameObject plane1 = GameObject.CreatePrimitive(PrimitiveType.Plane);
        MeshCollider collider0 = plane0.GetComponent<MeshCollider>();
        MeshCollider collider1 = plane1.GetComponent<MeshCollider>();
        collider1.enabled = false;
        collider0.enabled = false;

        Vector3 avgPos = node1.position + node0.position;
        avgPos /= 2.0f;
        // Piano parallelo al piano passante per pb,
        plane1.transform.position = avgPos;
        plane0.transform.position = avgPos;
        plane0.transform.LookAt(node0);
        plane1.transform.LookAt(node0);
        plane0.transform.rotation = Quaternion.Euler(new Vector3(plane0.transform.rotation.eulerAngles.x, plane0.transform.rotation.eulerAngles.y, 90));
        GameObject compensator = new GameObject();
        compensator.transform.position = pb;
        compensator.transform.SetParent(plane1.transform);
        compensator.transform.localPosition = new Vector3(compensator.transform.localPosition.x, 0, compensator.transform.localPosition.z);
        compensator.transform.SetParent(plane0.transform);
        compensator.transform.localPosition = new Vector3(compensator.transform.localPosition.x, 0, compensator.transform.localPosition.z);


        GameObject punto0 = new GameObject();
        GameObject punto1 = new GameObject();

        punto0.transform.position = node0.position;
        punto1.transform.position = node1.position;
        punto0.transform.LookAt(node1);
        punto1.transform.LookAt(node0);
        node0.transform.LookAt(node1);
        node1.transform.LookAt(node0);

            // The helper is a child of plane0, so it goes when Destroy takes effect at frame end,
            // after its position is returned.
            Destroy(punto0);
            Destroy(punto1);
            Destroy(plane1);
            Destroy(plane0);
            return compensator.transform.position;
    }

    /// <summary>
    /// Succeeds only for coplanar lines (planarFactor near 0) that are not parallel (cross product
    /// not near 0); otherwise it outputs the origin and false. Example: the origin along (1,0,0)
    /// and (2,0,1) along (0,0,1) give cross (0,-1,0), s 2 and the point (2,0,0).
    /// </summary>
    public static bool LineLineIntersection(out Vector3 intersection, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {

        Vector3 lineVec3 = linePoint2 - linePoint1;
        Vector3 crossVec1and2 = Vector3.Cross(lineVec1, lineVec2);
        Vector3 crossVec3and2 = Vector3.Cross(lineVec3, lineVec2);

        float planarFactor = Vector3.Dot(lineVec3, crossVec1and2);

        if (Mathf.Abs(planarFactor) < 0.0001f && crossVec1and2.sqrMagnitude > 0.0001f)
        {

            float s = Vector3.Dot(crossVec3and2, crossVec1and2) / crossVec1and2.sqrMagnitude;
            intersection = linePoint1 + (lineVec1 * s);
            return true;
        }
        else
        {
            intersection = Vector3.zero;
            return false;
        }
    }

    /// <summary>
    /// Finds where the ray from p2 towards p3 meets a strip along the line p0 to p1. The plane
    /// primitive scaled by 0.1, 0.1, 100 spans 1 by 1000 units and is rolled -90 to stand on edge.
    /// Both strips go to layer 9, the ray is masked to it, and plane1ICR's collider is off so the
    /// ray ignores its own strip at p2. A hit sets _ICR and its marker and returns true.
    /// </summary>
    public bool projectOnSegment1(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        MeshCollider colliderp2 = plane1ICR.GetComponent<MeshCollider>();
        colliderp2.enabled = false;

        plane0ICR.layer = 9;
        plane1ICR.layer = 9;
        plane0ICR.transform.position = p0;
        plane1ICR.transform.position = p2;

        plane0ICR.transform.LookAt(p1);
        plane1ICR.transform.LookAt(p3);

        plane0ICR.transform.localScale = new Vector3(0.1f, 0.1f, 100);
        plane1ICR.transform.localScale = new Vector3(0.1f, 0.1f, 100);

        plane0ICR.transform.Rotate(0, 0, -90);
        plane1ICR.transform.Rotate(0, 0, -90);
        junkBool = false;
        LayerMask layer = 1 << 9; // layer planes
        Debug.DrawRay(p2, p3 - p2, Color.red);
        if (Physics.Raycast(p2, p3 - p2, out RaycastHit hit, Mathf.Infinity, layer))
        {
            _ICR = hit.point; // icr global
            capsuleDebugICR.transform.position = _ICR;
            return true;
        }
        else
        return false;
    }
    /// <summary>
    /// Turns the nodes to face each other, then tests pp in each node's frame. Example: nodes at x
    /// 0 and 10 with pp at x 4 give z values 4 and 6, both positive, so false; pp at x 12 gives -2
    /// from node1, so true.
    /// </summary>
    public bool isPp2(Transform node0, Transform node1, Vector3 pp)
    {
        node0.transform.LookAt(node1);
        node1.transform.LookAt(node0);
        Vector3 localP0 = node0.transform.InverseTransformPoint(pp);
        Vector3 localP1 = node1.transform.InverseTransformPoint(pp);


        if (localP0.z > 0 && localP1.z > 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    /// <summary>
    /// Intersects, in x and z, the line through pp and pb with the line through pm and randomPoint,
    /// each written as a x + b z = c and solved by Cramer's rule. A determinant within 0.0001 of
    /// zero counts as parallel and leaves the result at the world origin, height included.
    /// </summary>
    Vector3 ComputeICR(Vector3 pp, Vector3 pb, Vector3 pm, Vector3 randomPoint)
    {
        Vector3 icr = Vector3.zero;
        // allineo altezze 

        Vector3 a = pp;
        Vector3 b = pb;
        Vector3 c = pm;
        Vector3 d = randomPoint;


        a.y = transform.position.y;
        b.y = transform.position.y;
        c.y = transform.position.y;
        d.y = transform.position.y;


        float a1 = b.z - a.z;
        float b1 = a.x - b.x;
        float c1 = a1 * (a.x) + b1 * (a.z);

        float a2 = c.z - d.z;
        float b2 = d.x - c.x;
        float c2 = a2 * (d.x) + b2 * (d.z);

        float determinant = a1 * b2 - a2 * b1;



        if (determinant <= 0.0001 && determinant >= -0.0001)
        {
            // The lines are parallel. 
            Debug.Log("lines are parallel");
        }
        else
        {
            icr.x = (b2 * c1 - b1 * c2) / determinant;
            icr.y = transform.position.y;
            icr.z = (a1 * c2 - a2 * c1) / determinant;
        }
        return icr;
    }
    Vector3 Computeicr(Vector3 pp, Vector3 pb, Vector3 pm, Vector3 trajPoint)
    {
        return new Vector3();
    }
    /// <summary>
    /// Draws both lines that ComputeICR intersects, each extended both ways from both of its
    /// points.
    /// </summary>
    void DrawDebugICR(Vector3 pp, Vector3 pb, Vector3 pm, Vector3 randomPoint)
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
    
    /// <summary>
    /// Draws the two rays whose angle ComputeAlpha measures.
    /// </summary>
    void DrawDebugAlpha(Vector3 pb, Vector3 pbFront, Vector3 icr)
    {
        Debug.DrawRay(icr, pb - icr, Color.magenta);
        Debug.DrawRay(icr, pbFront - icr, Color.magenta);
    }
    /// <summary>
    /// Draws rays from the rear axle, front axle and midpoint, each pointing away from the given
    /// point, for one frame.
    /// </summary>
    void DrawLines(Vector3 pm, Vector3 icr, Vector3 pb, Vector3 pbFront)
    {
        Debug.DrawRay(pb, pb - icr, Color.black);
        Debug.DrawRay(pbFront, pbFront - icr, Color.magenta);
        Debug.DrawRay(pm, pm - icr, Color.green);
    }
    /// <summary>
    /// Unsigned counterpart of ComputeAlpha, from 0 to 180 degrees; rays at right angles give a dot
    /// of 0, acos of pi/2, and 90 degrees.
    /// </summary>
    float computeAlpha(Vector3 pb, Vector3 pbFront, Vector3 ICR)
    {
        Vector3 icrPb = Vector3.Normalize(pb - ICR);

        Vector3 icrPbFront = Vector3.Normalize(pbFront - ICR);

        float dotProd = Vector3.Dot(icrPbFront, icrPb);

        return Mathf.Acos(dotProd) * 180 / Mathf.PI;
    }
    /// <summary>
    /// True when the point lies on the body's local positive x side.
    /// </summary>
    bool isPositiveAngle(Vector3 icr)
    {
        icr = transform.worldToLocalMatrix.MultiplyPoint(icr);
        if (icr.x > 0) return true;
        else return false;
    }
    /// <summary>
    /// Slope dz/dx of the horizontal line through both points; (0,0,0) and (4,0,2) give 0.5.
    /// </summary>
    float computeAngularCoeff(Vector3 p1, Vector3 p2)
    {
        Vector3 point1 = p1;
        Vector3 point2 = p2;
        point2.y = 0;
        point1.y = 0;
        float m = (point1.z - point2.z) / (point1.x - point2.x);
        return m;
    }
    /// <summary>
    /// Intercept of z = m x + q through p1, computed as z - x m; m -2 through x 2, z 1 gives 5.
    /// </summary>
    float computeQ(float m, Vector3 p1)
    {
        Vector3 point1 = p1;
        p1.y = transform.position.y;
        float q = point1.z - point1.x * m;
        return q;
    }

}
