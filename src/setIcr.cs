/*
 * Finds where the line through _pp and _pb crosses the line through _pm and _randomPoint on this
 * object's local horizontal plane, and moves _ICR there. It then logs the angle at _ICR between
 * _pb and _pbFront. Update places _ICR before measuring, so the logged angle uses this frame's
 * intersection.
 */
using UnityEngine;

public class setIcr : MonoBehaviour
{
    public Transform _pp;
    public Transform _pb;
    public Transform _pbFront;
    public Transform _pm;
    public Transform _randomPoint;
    public Transform _ICR;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        DrawDebugICR(_pp, _pb, _pm, _randomPoint);
        _ICR.position = ComputeICR(_pp, _pb, _pm, _randomPoint);
        float alpha = computeAlpha(_pb, _pbFront, _ICR);
        DrawDebugAlpha(_pb, _pbFront, _ICR);
        Debug.Log("alpha = " + alpha);

    }



    Vector3 ComputeICR(Transform pp, Transform pb, Transform pm, Transform randomPoint)
    {
        Vector3 icr = Vector3.zero;

        // All four points go into this object's local space so the solve works on its own x and z
        // axes; the result is mapped back to world space at the end.
        Vector3 _pp = pp.position;
        _pp = this.transform.worldToLocalMatrix.MultiplyPoint(_pp);
        Vector3 _pb = pb.position;
        _pb = this.transform.worldToLocalMatrix.MultiplyPoint(_pb);
        Vector3 _pm = pm.position;
        _pm = this.transform.worldToLocalMatrix.MultiplyPoint(_pm);
        Vector3 _randomPoint = randomPoint.position;
        _randomPoint = this.transform.worldToLocalMatrix.MultiplyPoint(_randomPoint);

        //just local x and z need to find x,z of icr
        _pp.y = 0;
        _pb.y = 0;
        _pm.y = 0;
        _randomPoint.y = 0;

        //a1x+b1y = c1 and a2x +b2y = c2

        float a1 = _pb.z - _pp.z;
        float b1 = _pp.x - _pb.x;
        float c1 = a1 * _pp.x + b1 * _pp.z;

        float a2 = _pm.z - _randomPoint.z;
        float b2 = _randomPoint.x - _pm.x;
        float c2 = a2 * _randomPoint.x + b2 * _randomPoint.z;

        //parallel lines have no single intersection
        float matDet = a1 * b2 - a2 * b1;
        // With a near-zero determinant icr keeps its zero components, so the returned point is this
        // object's origin.
        if (matDet <= 0.0001 && matDet >= -0.0001)
        {
            Debug.Log("lines are parallel");
        }
        else
        {
            icr.x = (b2 * c1 - b1 * c2) / matDet;
            icr.z = (a1 * c2 - a2 * c1) / matDet;
        }
        icr = this.transform.localToWorldMatrix.MultiplyPoint(icr);

        return icr;
    }




    void DrawDebugICR(Transform pp, Transform pb, Transform pm, Transform randomPoint)
    {

        // DrawRay draws a segment as long as its direction vector, so the rays out of each point
        // extend each line one segment length past both of its points.
        Debug.DrawRay(pp.position, pp.position - pb.position, Color.yellow);
        Debug.DrawRay(pp.position, -(pp.position - pb.position), Color.yellow);

        Debug.DrawRay(pb.position, pp.position - pb.position, Color.yellow);
        Debug.DrawRay(pb.position, -(pp.position - pb.position), Color.yellow);

        Debug.DrawRay(pm.position, pm.position - randomPoint.position, Color.red);
        Debug.DrawRay(pm.position, randomPoint.position - pm.position, Color.red);

        Debug.DrawRay(randomPoint.position, pm.position - randomPoint.position, Color.red);
        Debug.DrawRay(randomPoint.position, randomPoint.position - pm.position, Color.red);
    }
    void DrawDebugAlpha(Transform pb, Transform pbFront, Transform icr)
    {
        Debug.DrawRay(icr.position, pb.position - icr.position, Color.magenta);
        Debug.DrawRay(icr.position, pbFront.position - icr.position, Color.magenta);
    }

    float computeAlpha(Transform pb, Transform pbFront, Transform ICR)
    {


        Vector3 v1 = pb.position - ICR.position;
        Vector3 v2 = pbFront.position - ICR.position;
        // Unsigned angle from 0 to 180 degrees. If a point equals ICR its normalized vector is
        // zero, so the dot is 0 and the result is 90.
        v1 = Vector3.Normalize(v1);
        v2 = Vector3.Normalize(v2);


        float dot = Vector3.Dot(v2, v1);

        float anglerad = Mathf.Acos(dot);

        float angledeg = anglerad * Mathf.Rad2Deg;


        return angledeg;
    }
}
