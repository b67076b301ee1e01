/*
 * Spins and steers a visible wheel to follow a WheelCollider each frame. Start records the
 * starting local Euler angles, and Update picks a formula by the object's name: front wheels take
 * the steer angle on local x, and other wheels keep their initial x.
 */
using UnityEngine;

public class CarWheel : MonoBehaviour
{

    public WheelCollider targetWheel;
    Vector3 wheelPosition = new Vector3();
    Quaternion wheelRotation = new Quaternion();
    /// <summary>
    /// Set once in Start; its y is reused every frame.
    /// </summary>
    Vector3 initialRot = new Vector3();

    // Use this for initialization
    void Start()
    {
        initialRot = transform.localRotation.eulerAngles;
    }

    // Update is called once per frame
    void Update()
    {
        targetWheel.GetWorldPose(out wheelPosition, out wheelRotation);

        Vector3 myRot = Vector3.zero;

        if (transform.name == "leftFront")
        {
            // Roll per frame is rpm/60*360*deltaTime degrees, so 60 rpm at a 0.02 s frame adds
            // 7.2°. Left wheels subtract it and negate the steer angle.
            myRot = new Vector3(-targetWheel.steerAngle, initialRot.y, transform.localRotation.eulerAngles.z - ((targetWheel.rpm) / 60) * 360 * Time.deltaTime);
            Quaternion newrotfw = Quaternion.Euler(myRot);

            transform.localRotation = newrotfw;
        }
        else if (transform.name == "rightFront")
        {
            myRot = new Vector3(targetWheel.steerAngle, initialRot.y, transform.localRotation.eulerAngles.z + ((targetWheel.rpm) / 60) * 360 * Time.deltaTime);
            Debug.Log(targetWheel.rpm);
            Quaternion newrotfw = Quaternion.Euler(myRot);
            transform.localRotation = newrotfw;
        }
        else if (transform.name == "leftMiddle" || transform.name == "leftBack")
        {
            myRot = new Vector3(-initialRot.x, initialRot.y, transform.localRotation.eulerAngles.z - ((targetWheel.rpm) / 60) * 360 * Time.deltaTime);
            Quaternion newrotfw = Quaternion.Euler(myRot);

            transform.localRotation = newrotfw;
        }
        else
        {
            // Any name not matched above lands here, with positive roll and unnegated initial x.
            myRot = new Vector3(initialRot.x, initialRot.y, transform.localRotation.eulerAngles.z + ((targetWheel.rpm) / 60) * 360 * Time.deltaTime);
            Quaternion newrotfw = Quaternion.Euler(myRot);

            transform.localRotation = newrotfw;
        }
    }
}
