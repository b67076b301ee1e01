// The host's part, which the engine, its physics and its keyboard play in a game: builds one scene in
// code as a user's scene would hold it, runs frames through the stand-in's player loop, and between
// frames moves the car along the route at a steady pace. Prints what the scripts computed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Metres per second of Time.deltaTime. At timeScale 1 a frame of 0.02 s moves the car 0.11 m,
    /// so the route's roughly 40.1 m take about 365 frames, within MaxFrames.
    /// </summary>
    const float Speed = 5.5f;
    const float Offset = 0.3f;
    const int MaxFrames = 400;
    static readonly string[] Controllers = { "Carrot", "CarrotV2", "CarrotV3", "ICRv3", "ICRTrailer", "traction" };
    /// <summary>
    /// WheelNames, MeshNames and the rows of WheelPositions are parallel. Index i gives the
    /// collider field, the mesh object and that wheel's local (x, z) on the car.
    /// </summary>
    static readonly string[] WheelNames = { "wheelFL", "wheelFR", "wheelRL", "wheelRL1", "wheelRR", "wheelRR1" };
    static readonly string[] MeshNames = { "leftFront", "rightFront", "leftMiddle", "leftBack", "rightMiddle", "rightBack" };
    static readonly float[,] WheelPositions = { { -1, 1.5f }, { 1, 1.5f }, { -1, -1 }, { -1, -2.2f }, { 1, -1 }, { 1, -2.2f } };
    static readonly Vector3[] Route = { new Vector3(0, 0, 0), new Vector3(6, 1, 8), new Vector3(14, 1, 14), new Vector3(20, 0, 22), new Vector3(28, 0, 28) };
    /// <summary>
    /// Keys ignore case, so field names that differ only in case share one marker object.
    /// </summary>
    static readonly Dictionary<string, GameObject> markers = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

    static int Main(string[] args)
    {
        if (args.Length == 0 || Array.IndexOf(Controllers, args[0]) < 0)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- NAME [Pace]   NAME: " + string.Join(", ", Controllers));
            return 2;
        }

        GameObject path = new GameObject("path");
        List<Waypoint> waypoints = new List<Waypoint>();
        foreach (Vector3 point in Route)
        {
            GameObject node = new GameObject("node" + waypoints.Count);
            node.transform.position = point;
            node.transform.SetParent(path.transform);
            waypoints.Add(node.AddComponent<Waypoint>());
        }
        // Links the waypoints as a chain of predecessor and successor, so the two ends get one
        // neighbour and the inner nodes two.
        for (int i = 0; i < waypoints.Count; i++)
        {
            waypoints[i].neighbors = new List<Waypoint>();
            if (i > 0) waypoints[i].neighbors.Add(waypoints[i - 1]);
            if (i < waypoints.Count - 1) waypoints[i].neighbors.Add(waypoints[i + 1]);
        }

        GameObject car = new GameObject("car");
        Rigidbody rb = car.AddComponent<Rigidbody>();
        // The default arm is reached only by traction, since unknown names were rejected above.
        MonoBehaviour controller = args[0] switch
        {
            "Carrot" => car.AddComponent<Carrot>(),
            "CarrotV2" => car.AddComponent<CarrotV2>(),
            "CarrotV3" => car.AddComponent<CarrotV3>(),
            "ICRv3" => car.AddComponent<ICRv3>(),
            "ICRTrailer" => car.AddComponent<ICRTrailer>(),
            _ => car.AddComponent<traction>(),
        };
        WheelCollider[] wheels = new WheelCollider[WheelNames.Length];
        Transform frontLeftMesh = null;
        for (int i = 0; i < wheels.Length; i++)
        {
            Vector3 local = new Vector3(WheelPositions[i, 0], -0.4f, WheelPositions[i, 1]);
            wheels[i] = Child(car, WheelNames[i], local).AddComponent<WheelCollider>();
            // Set skips names the controller lacks, so each controller receives only the wheels it
            // declares.
            Set(controller, WheelNames[i], wheels[i]);
            CarWheel mesh = Child(car, MeshNames[i], local).AddComponent<CarWheel>();
            mesh.targetWheel = wheels[i];
            // Keeps the first mesh, leftFront, whose local rotation is printed each frame.
            frontLeftMesh = frontLeftMesh ?? mesh.transform;
        }
        // These are values an inspector would hold, and each is dropped where the controller has
        // no public field of that name.
        Set(controller, "path", path.transform);
        Set(controller, "rb", rb);
        Set(controller, "maxSteerAngle", 30f);
        Set(controller, "maxMotorTorque", 1000f);
        Set(controller, "maxBrakeTorque", 1000f);
        Set(controller, "maxSpeed", 15f);
        Set(controller, "lookDistance", 20f);
        Set(controller, "gainFactor", 1f);

        // The controller's capsuleDebugpp and linePointICR's pp are one marker, and so on.
        GameObject debug = new GameObject("debug");
        linePointICR guide = debug.AddComponent<linePointICR>();
        foreach (object script in new object[] { controller, guide })
        {
            foreach (FieldInfo field in script.GetType().GetFields())
            {
                if (field.FieldType == typeof(GameObject))
                {
                    // Stripping capsuleDebug lets a controller field and a guide field with the
                    // same remaining name, such as capsuleDebugpp and pp, share one marker.
                    field.SetValue(script, Marker(field.Name.Replace("capsuleDebug", "")));
                }
                else if (field.FieldType == typeof(LineRenderer))
                {
                    field.SetValue(script, new GameObject(field.Name).AddComponent<LineRenderer>());
                }
            }
        }
        // The key setIcr ICR keeps this ICR marker apart from any marker for a field named ICR.
        setIcr icr = debug.AddComponent<setIcr>();
        icr._pp = Marker("pp").transform;
        icr._pb = Marker("pb").transform;
        icr._pbFront = Marker("pbFront").transform;
        icr._pm = Marker("pm").transform;
        icr._randomPoint = Marker("trajpoint").transform;
        icr._ICR = Marker("setIcr ICR").transform;

        GameObject trailer = new GameObject("trailer");
        trailer.AddComponent<Rigidbody>();
        trailer.AddComponent<SimulateCollider>().rb = rb;
        // The optional second argument is parsed with the invariant culture, so a dot is the
        // decimal mark, and an unparsable value throws.
        new GameObject("time").AddComponent<TimeScale>().Pace = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 1f;

        float travelled = 0;
        float routeLength = 0;
        for (int i = 1; i < Route.Length; i++)
        {
            routeLength += Vector3.Distance(Route[i - 1], Route[i]);
        }
        // Puts the car at the route start before the first frame, so the scripts' Start sees that
        // pose.
        Place(car, 0);
        for (int frame = 1; frame <= MaxFrames; frame++)
        {
            PlayerLoop.RunFrame();
            Console.WriteLine("frame " + frame + " car " + car.transform.position + " steer " + F(wheels[0].steerAngle)
                + " torque " + Join(wheels, w => w.motorTorque) + " brake " + Join(wheels, w => w.brakeTorque)
                + Field(controller, "alpha") + Field(controller, "currentSteer") + Field(controller, "currentTorque") + Field(controller, "lookDistance")
                + " wheel " + frontLeftMesh.localRotation.eulerAngles + " trailer " + trailer.transform.position + " ICR " + icr._ICR.position);

            // The test comes after printing, so the frame that triggers the stop still appears.
            if (Array.Exists(wheels, w => w.brakeTorque > 0) || travelled >= routeLength)
            {
                Console.WriteLine(travelled >= routeLength ? "end of the route" : "the controller brakes: the car stops");
                break;
            }
            // Clamped at routeLength so Place never runs past the last point, and the end test
            // fires on the next frame.
            travelled = Math.Min(routeLength, travelled + Speed * Time.deltaTime);
            Vector3 heading = Place(car, travelled);
            // Nothing simulates motion, so the host writes the body's velocity along the segment
            // direction.
            rb.velocity = heading * Speed;
            foreach (WheelCollider wheel in wheels)
            {
                // The wheels roll at the fixed speed. With radius 0.5 the circumference is about
                // 3.14 m, and 5.5 / 3.14 * 60 gives about 105 rpm.
                wheel.rpm = Speed / (2 * Mathf.PI * wheel.radius) * 60;
            }
            Input.SetAxis("Vertical", 1);
            // The steering input is the signed angle in degrees from the heading to the next route
            // point, divided by 30 and clamped by SetAxis, so a point 15 degrees to the right
            // gives 0.5.
            Input.SetAxis("Horizontal", Vector3.SignedAngle(heading, Route[Segment(travelled, out _) + 1] - car.transform.position, Vector3.up) / 30);
        }

        // Gizmos.lines is cleared before each frame's OnDrawGizmos pass, so only the last frame's
        // lines remain.
        Console.WriteLine("Waypoint gizmo lines of the last frame:");
        foreach ((Vector3 from, Vector3 to, Color color) line in Gizmos.lines)
        {
            Console.WriteLine("  " + line.from + " -> " + line.to);
        }
        return 0;
    }

    /// <summary>Index of the route segment at distance s along the route, and how far along that segment.</summary>
    static int Segment(float s, out float along)
    {
        // Subtracts each segment's length while s is past it, but stops at the last segment. For s
        // = 15, the first segment's 10.05 m leaves 4.95, which fits the 10 m second segment, so it
        // returns 1 with along 4.95. A value exactly at a segment's end stays on that segment.
        int i = 0;
        while (i < Route.Length - 2 && s > Vector3.Distance(Route[i], Route[i + 1]))
        {
            s -= Vector3.Distance(Route[i], Route[i + 1]);
            i++;
        }
        along = s;
        return i;
    }

    /// <summary>Puts the car s metres along the route, Offset to the right of it, heading along the segment.</summary>
    static Vector3 Place(GameObject car, float s)
    {
        int i = Segment(s, out float along);
        Vector3 heading = Vector3.Normalize(Route[i + 1] - Route[i]);
        // Cross(up, heading) is the segment's right-hand side: for heading (0, 0, 1) it is (1, 0,
        // 0).
        car.transform.position = Route[i] + heading * along + Vector3.Normalize(Vector3.Cross(Vector3.up, heading)) * Offset;
        car.transform.LookAt(car.transform.position + heading);
        return heading;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        // SetParent keeps the world position, so the local position is set afterwards to place the
        // child relative to its parent.
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>The controller's marker of that name, or a standalone one at a waypoint where it has none.</summary>
    static GameObject Marker(string name)
    {
        if (!markers.ContainsKey(name))
        {
            markers[name] = new GameObject(name);
            // Uses the marker count after adding, so the first marker goes to Route[1] and the
            // fifth to Route[0].
            markers[name].transform.position = Route[markers.Count % Route.Length];
        }
        return markers[name];
    }

    /// <summary>Sets a public field as the inspector would, where the script has it.</summary>
    static void Set(object script, string name, object value)
    {
        script.GetType().GetField(name)?.SetValue(script, value);
    }

    static string Field(object script, string name)
    {
        FieldInfo field = script.GetType().GetField(name);
        // Unboxing to float requires the field to be exactly float. A missing field gives an empty
        // string.
        return field == null ? "" : " " + name + " " + F((float)field.GetValue(script));
    }

    static string Join(WheelCollider[] wheels, Func<WheelCollider, float> value)
    {
        return string.Join("/", Array.ConvertAll(wheels, w => F(value(w))));
    }

    static string F(float value)
    {
        // Gives at most two decimals, no trailing zeros and a dot as the decimal mark: 1.5f gives
        // 1.5, and 0f gives 0.
        return value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
