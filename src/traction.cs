/*
 * Drives a vehicle from the keyboard axes through six wheel colliders and holds geometry helpers
 * for following a path of node transforms. The helpers intersect lines and project a point onto
 * the line between two nodes. They also test whether a point falls outside a node segment, measure
 * turning angles about an intersection point, and draw debug markers with LineRenderers. Most
 * helpers take positions as arguments; projectOnSegment1 and drawLineRenderer work on the plane,
 * marker, line and node fields. isPp2 and projectOnSegment turn the node transforms to face each
 * other, and later reads of those nodes see that rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public class traction : MonoBehaviour
{
    public Rigidbody rb;
    public float counter = 0f;

    public Transform path;
    /// <summary>
    /// drawLineRenderer reads nodes[currentNode] and nodes[currentNode + 1], so this must stay
    /// below nodes.Count - 1.
    /// </summary>
    private int currentNode = 0;

    public float maxSteerAngle;
    public WheelCollider wheelFL;
    public WheelCollider wheelFR;
    public WheelCollider wheelRL;
    public WheelCollider wheelRL1;
    public WheelCollider wheelRR;
    public WheelCollider wheelRR1;

    public float maxMotorTorque;
    public float maxBrakeTorque;

    public float currentSpeed;
    public float maxSpeed;
    public float currentSteer;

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

 
    public float gainFactor;

    public float currentAngle;



    public LineRenderer lr1;
    public LineRenderer lr2;
    public LineRenderer lr3;
    public LineRenderer lr4;
    public LineRenderer lr5;
    public LineRenderer lr6;


    private List<Transform> nodes;
    private int currentNodepp2;


    public float lookDistance;
    public float currentTorque;

    private bool junkBool;

    private GameObject plane1ICR;
    private GameObject plane0ICR;
    // Start is called before the first frame update
    void Start()
    {

    }

    void FixedUpdate()
    {
        float currSpeed = Mathf.Sqrt(Mathf.Pow(rb.velocity.x, 2) + Mathf.Pow(rb.velocity.y, 2) + Mathf.Pow(rb.velocity.z, 2));

        // Input axes run from -1 to 1, so torque spans plus or minus maxMotorTorque and steering
        // spans plus or minus maxSteerAngle degrees. For example, Vertical 0.5 with maxMotorTorque
        // 200 gives 100.
        float _motorTorque = maxMotorTorque * Input.GetAxis("Vertical");
        float _steerAngle = maxSteerAngle * Input.GetAxis("Horizontal");

        // All six wheels are driven, but only the two front wheels steer.
        wheelFL.motorTorque = _motorTorque;
        wheelFR.motorTorque = _motorTorque;
        wheelRL.motorTorque = _motorTorque;
        wheelRL1.motorTorque = _motorTorque;
        wheelRR.motorTorque = _motorTorque;
        wheelRR1.motorTorque = _motorTorque;

        wheelFL.steerAngle = _steerAngle;
        wheelFR.steerAngle = _steerAngle;

    }
    public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {

        closestPointLine1 = Vector3.zero;
        closestPointLine2 = Vector3.zero;

        // d = a*e - b*b is zero exactly when the directions are parallel or one of them is zero,
        // and that is the only case rejected. In that case both outputs stay at Vector3.zero.
        // Otherwise s and t are the parameters along each line that give the two closest points.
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

    private float ComputeAlpha(Vector3 icr, Vector3 pb, Vector3 pbFront)
    {
        // Returns the signed angle, from -180 to 180 degrees, between the directions from icr to
        // pb and to pbFront. The axis is this object's up in world space: the matrix product
        // treats Vector3.up as a Vector4 with w = 0, so translation is ignored. The sign is
        // positive when the cross product of the two directions points along that axis.
        Vector3 firstLine = pb - icr;
        Vector3 secondLine = pbFront - icr;

        return Vector3.SignedAngle(Vector3.Normalize(firstLine), Vector3.Normalize(secondLine), this.transform.localToWorldMatrix * Vector3.up);

    }
    public Vector3 projectOnSegment(Transform node0, Transform node1, Vector3 pb)
    {
        // Projects pb onto the unbounded line through node0 and node1. Two helper planes sit at
        // the midpoint and face node0, so both local z axes lie along the line. plane is given a
        // 90 degree roll, so its local y is perpendicular to the other plane's local y and to the
        // line. Zeroing the compensator's local y in each plane in turn removes both perpendicular
        // offsets. Example: node0 (0,0,0), node1 (10,0,0) and pb (4,0,3) return (4,0,0).
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        GameObject denominatorPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);

        MeshCollider mc = plane.GetComponent<MeshCollider>();
        MeshCollider mcDenom = denominatorPlane.GetComponent<MeshCollider>();

        mcDenom.enabled = false;
        mc.enabled = false;


        Vector3 middle = node1.position + node0.position;
        middle = middle / 2;

        denominatorPlane.transform.position = middle;
        plane.transform.position = middle;

        plane.transform.LookAt(node0);
        denominatorPlane.transform.LookAt(node0);

        plane.transform.rotation = Quaternion.Euler(new Vector3(plane.transform.rotation.eulerAngles.x, plane.transform.rotation.eulerAngles.y, 90));

        GameObject compensator = new GameObject();
        compensator.transform.position = pb;
        // SetParent keeps the world position by default, so each step removes only the local y
        // offset.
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

        node0.transform.LookAt(node1);
        node1.transform.LookAt(node0);

        // Destroy is deferred to the end of the frame, so compensator still has a valid position
        // when read below. As a child of plane it is destroyed along with it.
        Destroy(punto0);
        Destroy(punto1);
        Destroy(denominatorPlane);
        Destroy(plane);



        return compensator.transform.position;

    }
    // Determines the intersection point of two lines, each given by a point and a direction.
    // The return value indicates whether an intersection was found. If the lines do not
    // intersect, the intersection is returned as 0,0,0.
    public static bool LineLineIntersection(out Vector3 intersection, Vector3 linePoint1,
    Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {

        Vector3 lineVec3 = linePoint2 - linePoint1;
        Vector3 crossVec1and2 = Vector3.Cross(lineVec1, lineVec2);
        Vector3 crossVec3and2 = Vector3.Cross(lineVec3, lineVec2);

        // planarFactor is the scalar triple product and is near zero when the lines share a plane;
        // the second test rejects parallel directions. Example: point (0,0,0) with direction
        // (1,0,0) and point (2,0,-1) with direction (0,0,1) give cross products (0,-1,0) and
        // (0,-2,0). That gives s = 2 and the intersection (2,0,0).
        float planarFactor = Vector3.Dot(lineVec3, crossVec1and2);

        //lines are coplanar and not parallel
        if (Mathf.Abs(planarFactor) < 0.0001f && crossVec1and2.sqrMagnitude > 0.0001f)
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
        // plane0ICR becomes a strip along the line from p0 toward p1; then a ray from p2 toward p3
        // is cast against layer 9 only. The plane primitive is 10 by 10 units, so scale (0.1, 0.1,
        // 100) makes it 1 unit wide and 1000 units long, centred on p0. The -90 degree roll stands
        // it on edge so it is vertical. plane1ICR's collider is off, so the ray, which starts at
        // plane1ICR, can only hit plane0ICR.
        MeshCollider planeCollider = plane1ICR.GetComponent<MeshCollider>();
        planeCollider.enabled = false;
        plane0ICR.layer = 9;
        plane1ICR.layer = 9;
        plane0ICR.transform.position = p0;
        plane1ICR.transform.position = p2;

        plane0ICR.transform.LookAt(p1);
        plane1ICR.transform.LookAt(p3);
        plane0ICR.transform.localScale = new Vector3(0.1f, 0.1f, 100f);
        plane1ICR.transform.localScale = new Vector3(0.1f, 0.1f, 100f);
        plane0ICR.transform.Rotate(0f, 0f, -90.0f);
        plane1ICR.transform.Rotate(0f, 0f, -90.0f);
        junkBool = false;

        int layerMask = 1 << 9;
        RaycastHit hitInfo;
        if (Physics.Raycast(p2, p3 - p2, out hitInfo, Mathf.Infinity, layerMask))
        {
            // A hit stores the point in _ICR and moves the ICR marker there; a miss leaves both
            // unchanged.
            _ICR = hitInfo.point;
            capsuleDebugICR.transform.position = _ICR;
            return true;
        }
        else return false;

    }
    public bool isPp2(Transform node0, Transform node1, Vector3 pp)
    {
        // In each node's local space, z > 0 from both nodes means pp lies between the planes
        // through node0 and node1 that are perpendicular to the segment. The method returns true
        // when pp is outside that band or exactly on either plane. Example: node0 (0,0,0) and
        // node1 (0,0,10) with pp (1,0,4) give z 4 and 6, so false. With pp (0,0,12), node1 gives z
        // -2, so true.
        node0.transform.LookAt(node1);
        node1.transform.LookAt(node0);
        Vector3 localPointNode0 = node0.transform.InverseTransformPoint(pp);
        Vector3 localPointNode1 = node1.transform.InverseTransformPoint(pp);

        if (localPointNode0.z > 0 && localPointNode1.z > 0)
        {
            return false;
        }
        else {
            return true;
       }
    }


    private Vector3 ComputeICR(Vector3 pp, Vector3 pb, Vector3 pm, Vector3 randomPoint)
    {
        Vector3 icr = Vector3.zero;

        Vector3 _pp = pp;
        Vector3 _pb = pb;
        Vector3 _pm = pm;
        Vector3 _randomPoint = randomPoint;

        // Uses the same line solve as setIcr.ComputeICR, but directly on world x and z. The y
        // values only carry this object's height. Parallel lines return Vector3.zero, the world
        // origin, with y 0.
        _pp.y = this.transform.position.y;
        _pb.y = this.transform.position.y;
        _pm.y = this.transform.position.y;
        _randomPoint.y = this.transform.position.y;

        //a1x+b1y = c1 and a2x +b2y = c2

        float a1 = _pb.z - _pp.z;
        float b1 = _pp.x - _pb.x;
        float c1 = a1 * _pp.x + b1 * _pp.z;

        float a2 = _pm.z - _randomPoint.z;
        float b2 = _randomPoint.x - _pm.x;
        float c2 = a2 * _randomPoint.x + b2 * _randomPoint.z;

        //parallel lines have no single intersection
        float matDet = a1 * b2 - a2 * b1;
        if (matDet <= 0.0001 && matDet >= -0.0001)
        {
            Debug.Log("lines are parallel");
        }
        else
        {
            icr.x = (b2 * c1 - b1 * c2) / matDet;
            icr.y = this.transform.position.y;
            icr.z = (a1 * c2 - a2 * c1) / matDet;
        }

        return icr;
    }

    private Vector3 Computeicr(Vector3 pp, Vector3 pb, Vector3 pm, Vector3 trajPoint)
    {

        return new Vector3();
    }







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
    void DrawDebugAlpha(Vector3 pb, Vector3 pbFront, Vector3 icr)
    {
        Debug.DrawRay(icr, pb - icr, Color.magenta);
        Debug.DrawRay(icr, pbFront - icr, Color.magenta);
    }
    void DrawLines(Vector3 pm, Vector3 icr, Vector3 pb, Vector3 pbFront)
    {
        // Each ray starts at its point and points away from icr, with a length equal to that
        // point's distance from icr.
        Debug.DrawRay(pb, pb - icr, Color.black);
        Debug.DrawRay(pbFront, pbFront - icr, Color.magenta);
        Debug.DrawRay(pm, pm - icr, Color.green);
    }
    float computeAlpha(Vector3 pb, Vector3 pbFront, Vector3 ICR)
    {


        Vector3 v1 = pb - ICR;
        Vector3 v2 = pbFront - ICR;
        // An unsigned counterpart of ComputeAlpha, from 0 to 180 degrees. A point equal to ICR
        // normalizes to zero, which gives a dot of 0 and 90 degrees.
        v1 = Vector3.Normalize(v1);
        v2 = Vector3.Normalize(v2);


        float dot = Vector3.Dot(v2, v1);

        float anglerad = Mathf.Acos(dot);

        float angledeg = anglerad * Mathf.Rad2Deg;


        return angledeg;
    }
    private bool isPositiveAngle(Vector3 icr)
    {
        // Returns true when icr is on this object's local +x side; a point exactly on the local z
        // axis gives false.
        icr = this.transform.worldToLocalMatrix.MultiplyPoint(icr);
        if (icr.x > 0)
            return true;
        else return false;
    }
    float computeAngularCoeff(Vector3 p1, Vector3 p2)
    {
        Vector3 _p1 = p1;
        Vector3 _p2 = p2;
        _p2.y = 0;
        _p1.y = 0;
        // Slope dz/dx on the x/z plane. For example, (3,_,5) and (1,_,1) give 4/2 = 2. Equal x
        // values divide by zero and give infinity or NaN.
        float m = (_p1.z - _p2.z) / (_p1.x - _p2.x);
        return m;
    }
    float computeQ(float m, Vector3 p1)
    {
        Vector3 _p1 = p1;
        p1.y = this.transform.position.y;
        // Intercept of z = m*x + q, using only x and z. With m 2 and p1 (3,_,5), q = 5 - 6 = -1.
        float q = _p1.z - (_p1.x * m);

        return q;

    }

    void drawLineRenderer()
    {
        Color eletOrange = new Color(0.9432f, 0.6671f, 0.1468f, 0f);

        Color asphaltBlack = new Color(0.3692f, 0.3794f, 0.3794f, 0f);

        // When pp falls outside the current node segment, the lines use the markers whose names
        // end in 2; otherwise they use the plain ones. Only this branch sets lr6 to trace the
        // segment, so the other branch leaves lr6 where it was.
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




            lr1.material.color = asphaltBlack;
            lr2.material.color = eletOrange;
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


            lr1.material.color = asphaltBlack;
            lr2.material.color = eletOrange;
            lr3.material.color = Color.green;
            lr4.material.color = Color.yellow;
            lr5.material.color = Color.blue;
        }

    }
}
