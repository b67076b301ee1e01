using UnityEngine;

/// <summary>
/// Draws debug guide lines between the marker objects every frame, so the lines follow the markers
/// as they move.
/// </summary>
public class linePointICR : MonoBehaviour
{
    public GameObject pb; //posteriore backShaft punto medio tra le ruote di dietro
    public GameObject pbFront; //posteriore frontShaft secondo punto dell'asse rispetto a cui ruota il veicolo
    public GameObject pp; //proiezione dell'assetto ideale sulla traiettoria
    public GameObject pm;
    public GameObject pm2;
    public GameObject pc;
    public GameObject pc2;
    public GameObject ICR;
    public GameObject ICR2;
    public GameObject pp2;
    public LineRenderer lr1;
    public LineRenderer lr2;
    public LineRenderer lr3;
    public LineRenderer lr4;
    public LineRenderer lr5;




    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        lr1.SetPosition(0, pb.transform.position);
        lr1.SetPosition(1, pp.transform.position);
        lr2.SetPosition(0, pb.transform.position);
        lr2.SetPosition(1, pc.transform.position);
        

        lr3.SetPosition(0, pm.transform.position);
        lr3.SetPosition(1, ICR.transform.position);

        lr4.SetPosition(0, pb.transform.position);
        lr4.SetPosition(1, ICR.transform.position);

        lr5.SetPosition(0, pbFront.transform.position);
        lr5.SetPosition(1, ICR.transform.position);
    }
    /// <summary>
    /// Turns node0 and node1 to face each other as a side effect. Returns false only when pp lies
    /// in front of both nodes, between their planes across the segment; true means pp is beyond
    /// either end.
    /// </summary>
    public bool isPp2(Transform node0, Transform node1, Vector3 pp)
    {
        node0.transform.LookAt(node1);
        node1.transform.LookAt(node0);
        Vector3 n0 = node0.transform.InverseTransformPoint(pp);
        Vector3 n1 = node1.transform.InverseTransformPoint(pp);
        if (n0.z > 0 && n1.z > 0)
        {
            return false;
        }
        else
            return true;
    }
}
