/*
 * Tests the helper scripts and the static geometry methods that the followers share. Each test
 * builds its objects in the static scene that SceneTest clears, runs one or more frames through
 * Frame, and then checks transforms, line renderer points, gizmo lines, the log or the engine's
 * time scale. The geometry tests bind the same-named methods of several classes to one delegate,
 * so that one body checks them all.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The helper scripts, and the geometry calls that the followers share.</summary>
public class ScriptTests : SceneTest
{
    /// <summary>
    /// Compares each Euler component modulo 360, because eulerAngles reports values in 0 to 360: an
    /// expected -10 against an actual 350 differs by -360, and IEEERemainder turns that into 0.
    /// </summary>
    static void AssertAngles(Vector3 expected, Vector3 actual)
    {
        foreach ((float e, float a) in new[] { (expected.x, actual.x), (expected.y, actual.y), (expected.z, actual.z) })
        {
            Assert.True(Math.Abs(Math.IEEERemainder(e - a, 360)) < 1e-3, "expected " + expected + ", got " + actual);
        }
    }

    [Fact]
    public void CarWheel_steers_and_spins_by_its_name()
    {
        // 60 rpm for 0.02 s is 7.2 degrees of spin; the wheels start at Euler (20, 30, 0).
        foreach ((string name, Vector3 expected) in new[] { ("leftFront", V(-10, 30, -7.2f)), ("rightFront", V(10, 30, 7.2f)), ("leftBack", V(-20, 30, -7.2f)), ("rightBack", V(20, 30, 7.2f)) })
        {
            // Clears the scene for each case, so that a CarWheel from an earlier case doesn't go
            // on running.
            PlayerLoop.UnloadScene();
            GameObject mesh = new GameObject(name);
            mesh.transform.localRotation = Quaternion.Euler(V(20, 30, 0));
            CarWheel wheel = mesh.AddComponent<CarWheel>();
            wheel.targetWheel = new GameObject("collider").AddComponent<WheelCollider>();
            wheel.targetWheel.steerAngle = 10;
            wheel.targetWheel.rpm = 60;
            Frame();
            // Going by these expected values, the front meshes take the collider's steer of 10 as
            // x while the back ones keep their starting x of 20. The left meshes negate both x and
            // the spin z, and y stays at 30.
            AssertAngles(expected, mesh.transform.localRotation.eulerAngles);
        }
    }

    [Fact]
    public void SetIcr_puts_the_marker_where_the_two_lines_cross_and_logs_parallel_lines()
    {
        setIcr icr = new GameObject("icr").AddComponent<setIcr>();
        icr._pp = Make("pp", V(1, 0, 1)).transform;
        icr._pb = Make("pb", V(3, 2, 5)).transform;
        icr._pbFront = Make("pbFront", V(3, 0, 8)).transform;
        icr._pm = Make("pm", V(0, 0, 4)).transform;
        icr._randomPoint = Make("randomPoint", V(4, 0, 0)).transform;
        // The marker starts at (9,9,9), so a frame that doesn't move it fails the check.
        icr._ICR = Make("ICR", V(9, 9, 9)).transform;

        // z = 2x - 1 (heights dropped) meets x + z = 4 at (5/3, 7/3).
        Frame();
        // The first line runs through pp and pb, and the second through pm and randomPoint.
        AssertNear(V(5f / 3, 0, 7f / 3), icr._ICR.position);
        Assert.DoesNotContain("lines are parallel", log.ToString());

        // Moved to (2,3,1), the object's local XZ plane is y = 3.
        icr.transform.position = V(2, 3, 1);
        Frame();
        AssertNear(V(5f / 3, 3, 7f / 3), icr._ICR.position);

        // pm to (1,0,6) runs along (1,2), which is parallel to pp-to-pb's (2,4), so the lines
        // never cross.
        icr._randomPoint.position = V(1, 0, 6);
        Frame();
        // With parallel lines the marker ends up on the object's own position, (2,3,1).
        AssertNear(V(2, 3, 1), icr._ICR.position);
        Assert.Contains("lines are parallel", log.ToString());
    }

    [Fact]
    public void LinePointICR_draws_its_lines_and_tells_a_point_beyond_the_segment()
    {
        linePointICR lines = new GameObject("lines").AddComponent<linePointICR>();
        Wire(lines);
        lines.pb.transform.position = V(0, 0, -1);
        lines.pbFront.transform.position = V(0, 0, 2);
        lines.pp.transform.position = V(3, 0, -1);
        lines.pc.transform.position = V(3, 0, 5);
        lines.pm.transform.position = V(1, 0, 2);
        lines.ICR.transform.position = V(-4, 0, -1);

        // The check pairs each of lr1 to lr5 with the two markers it should join.
        Frame();
        foreach ((LineRenderer lr, GameObject from, GameObject to) in new[] { (lines.lr1, lines.pb, lines.pp), (lines.lr2, lines.pb, lines.pc), (lines.lr3, lines.pm, lines.ICR), (lines.lr4, lines.pb, lines.ICR), (lines.lr5, lines.pbFront, lines.ICR) })
        {
            AssertNear(from.transform.position, lr.GetPosition(0));
            AssertNear(to.transform.position, lr.GetPosition(1));
        }

        Transform node0 = Make("node0", V(0, 0, 0)).transform;
        Transform node1 = Make("node1", V(4, 0, 8)).transform;
        // (2,0,4) is the segment's midpoint, so it lies within the segment. (-1,0,-1) projects
        // before node0 (dot -12), and (5,0,9) projects past node1 (dot 92 against a squared length
        // of 80).
        Assert.False(lines.isPp2(node0, node1, V(2, 0, 4)));
        Assert.True(lines.isPp2(node0, node1, V(-1, 0, -1)));
        Assert.True(lines.isPp2(node0, node1, V(5, 0, 9)));
    }

    [Fact]
    public void SimulateCollider_takes_the_leaders_position_each_frame()
    {
        Rigidbody leader = Make("car", V(1, 2, 3)).AddComponent<Rigidbody>();
        GameObject trailer = new GameObject("trailer");
        trailer.AddComponent<Rigidbody>();
        trailer.AddComponent<SimulateCollider>().rb = leader;

        // The trailer starts at the origin, so reaching (1,2,3) shows that it copied the leader.
        Frame();
        AssertNear(V(1, 2, 3), trailer.transform.position);
        leader.position = V(4, 0, 6);
        Frame();
        AssertNear(V(4, 0, 6), trailer.transform.position);
    }

    [Fact]
    public void TimeScale_sets_the_engines_time_scale_from_Pace()
    {
        new GameObject("time").AddComponent<TimeScale>().Pace = 2.5f;
        // The constructor resets timeScale to 1, so 2.5 can only come from the script.
        Frame();
        Assert.Equal(2.5f, Time.timeScale);
    }

    [Fact]
    public void Waypoint_draws_a_line_to_each_assigned_neighbour()
    {
        Waypoint a = Make("a", V(0, 0, 0)).AddComponent<Waypoint>();
        Waypoint b = Make("b", V(5, 1, 0)).AddComponent<Waypoint>();
        Waypoint c = Make("c", V(0, 0, 7)).AddComponent<Waypoint>();
        // The null entry is skipped, so only two lines are drawn, in list order.
        a.neighbors = new System.Collections.Generic.List<Waypoint> { b, null, c };

        Frame();
        Assert.Equal(new[] { (V(0, 0, 0), V(5, 1, 0)), (V(0, 0, 0), V(0, 0, 7)) }, Gizmos.lines.Select(l => (l.from, l.to)));
    }

    /// <summary>
    /// These delegate shapes take the static methods of ICRv3, ICRTrailer and traction, which share
    /// these signatures.
    /// </summary>
    delegate bool Closest(out Vector3 onLine1, out Vector3 onLine2, Vector3 point1, Vector3 vector1, Vector3 point2, Vector3 vector2);
    delegate bool Intersection(out Vector3 intersection, Vector3 point1, Vector3 vector1, Vector3 point2, Vector3 vector2);

    [Theory]
    [InlineData("ICRv3")]
    [InlineData("ICRTrailer")]
    [InlineData("traction")]
    public void ClosestPoints_and_LineLineIntersection_solve_crossing_lines_and_refuse_the_others(string name)
    {
        Closest closest = name == "ICRv3" ? ICRv3.ClosestPointsOnTwoLines : name == "ICRTrailer" ? ICRTrailer.ClosestPointsOnTwoLines : traction.ClosestPointsOnTwoLines;
        Intersection intersect = name == "ICRv3" ? ICRv3.LineLineIntersection : name == "ICRTrailer" ? ICRTrailer.LineLineIntersection : traction.LineLineIntersection;

        // The x axis and the line along z through (2,1,-1) come nearest at x = 2, 1 apart.
        Assert.True(closest(out Vector3 a, out Vector3 b, V(0, 0, 0), V(1, 0, 0), V(2, 1, -1), V(0, 0, 1)));
        AssertNear(V(2, 0, 0), a);
        AssertNear(V(2, 1, 0), b);
        // The directions (1,0,0) and (2,0,0) are parallel, so the call refuses and leaves its
        // outputs at zero.
        Assert.False(closest(out a, out b, V(0, 0, 0), V(1, 0, 0), V(0, 1, 0), V(2, 0, 0)));
        AssertNear(Vector3.zero, a);

        // The x axis and the vertical line through (2,-1,0) cross at (2,0,0).
        Assert.True(intersect(out Vector3 crossing, V(0, 0, 0), V(1, 0, 0), V(2, -1, 0), V(0, 1, 0)));
        AssertNear(V(2, 0, 0), crossing);
        // Moved to z = 1, the vertical line is skew to the x axis: no crossing, and a zero output.
        Assert.False(intersect(out crossing, V(0, 0, 0), V(1, 0, 0), V(2, -1, 1), V(0, 1, 0)));
        AssertNear(Vector3.zero, crossing);
    }

    [Theory]
    [InlineData("CarrotV2")]
    [InlineData("CarrotV3")]
    [InlineData("ICRv3")]
    [InlineData("ICRTrailer")]
    [InlineData("traction")]
    public void ProjectOnSegment_gives_the_foot_on_the_line_beyond_the_segment_too(string name)
    {
        GameObject car = new GameObject("car");
        // Binds the instance method of a fresh component of the named class.
        Func<Transform, Transform, Vector3, Vector3> project = name switch
        {
            "CarrotV2" => car.AddComponent<CarrotV2>().projectOnSegment,
            "CarrotV3" => car.AddComponent<CarrotV3>().projectOnSegment,
            "ICRv3" => car.AddComponent<ICRv3>().projectOnSegment,
            "ICRTrailer" => car.AddComponent<ICRTrailer>().projectOnSegment,
            _ => car.AddComponent<traction>().projectOnSegment,
        };

        // The segment runs 6 along (4,2,4)/6 from (1,0,1); (8,0,9) lies 10 along it.
        Vector3 foot = project(Make("node0", V(1, 0, 1)).transform, Make("node1", V(5, 2, 5)).transform, V(8, 0, 9));
        // The projection is (7,0,8)·(4,2,4)/6 = 60/6 = 10, past the segment's length of 6, and the
        // foot isn't clamped to node1.
        AssertNear(V(1, 0, 1) + V(4, 2, 4) * (10f / 6), foot);
    }
}
