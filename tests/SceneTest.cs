using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The player loop and the scene are static, as in the engine: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds its own scene, as the host does, and runs frames through the stand-in's player
/// loop. The scripts' log is kept, and a frame in which a script threw fails the test.
/// </summary>
public abstract class SceneTest : IDisposable
{
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();
    protected Transform path;

    protected SceneTest()
    {
        PlayerLoop.UnloadScene();
        Time.timeScale = 1;
        Console.SetOut(log);
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }

    protected void Frame()
    {
        int start = log.GetStringBuilder().Length;
        PlayerLoop.RunFrame();
        Assert.DoesNotContain("Exception", log.ToString().Substring(start));
    }

    protected static Vector3 V(float x, float y, float z)
    {
        return new Vector3(x, y, z);
    }

    protected static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
    }

    protected static GameObject Make(string name, Vector3 position)
    {
        GameObject made = new GameObject(name);
        made.transform.position = position;
        return made;
    }

    /// <summary>A path whose children are the waypoints, in order.</summary>
    protected Transform[] Route(params Vector3[] points)
    {
        path = new GameObject("path").transform;
        Transform[] nodes = new Transform[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            nodes[i] = Make("node" + i, points[i]).transform;
            nodes[i].SetParent(path);
        }
        return nodes;
    }

    /// <summary>
    /// A car at the origin heading +z (turned by yaw about y) on the last route made. Wheels 1 to each
    /// side: front axle 2 ahead, wheelRL/RR 1 behind, wheelRL1/RR1 2 behind. Every marker and line
    /// renderer field gets an object of its own, as the inspector would.
    /// </summary>
    protected T Car<T>(float yaw = 0) where T : MonoBehaviour, new()
    {
        GameObject body = new GameObject("car");
        body.transform.rotation = Quaternion.Euler(V(0, yaw, 0));
        T controller = body.AddComponent<T>();
        Wire(controller);
        foreach (FieldInfo field in typeof(T).GetFields())
        {
            if (field.FieldType == typeof(WheelCollider))
            {
                GameObject wheel = new GameObject(field.Name);
                wheel.transform.SetParent(body.transform);
                float axle = field.Name[5] == 'F' ? 2 : field.Name.EndsWith("1") ? -2 : -1;
                wheel.transform.localPosition = V(field.Name[6] == 'L' ? -1 : 1, 0, axle);
                field.SetValue(controller, wheel.AddComponent<WheelCollider>());
            }
            else if (field.FieldType == typeof(Transform))
            {
                field.SetValue(controller, path);
            }
            else if (field.FieldType == typeof(Rigidbody))
            {
                field.SetValue(controller, body.AddComponent<Rigidbody>());
            }
        }
        return controller;
    }

    /// <summary>A new marker for each GameObject field and a new line for each LineRenderer field.</summary>
    protected static void Wire(object script)
    {
        foreach (FieldInfo field in script.GetType().GetFields())
        {
            if (field.FieldType == typeof(GameObject))
            {
                field.SetValue(script, new GameObject(field.Name));
            }
            else if (field.FieldType == typeof(LineRenderer))
            {
                field.SetValue(script, new GameObject(field.Name).AddComponent<LineRenderer>());
            }
        }
    }

    protected static WheelCollider[] Wheels(object controller)
    {
        return Array.ConvertAll(new[] { "wheelFL", "wheelFR", "wheelRL", "wheelRL1", "wheelRR", "wheelRR1" },
            name => (WheelCollider)controller.GetType().GetField(name)?.GetValue(controller));
    }
}
