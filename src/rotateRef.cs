using UnityEngine;

public class rotateRef : MonoBehaviour
{
    /// <summary>
    /// Only a reference is stored here; the empty Start and Update never read it.
    /// </summary>
    public Transform t;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }
}
