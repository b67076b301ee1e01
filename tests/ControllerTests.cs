using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The path followers and the keyboard drive, each on a small scene. The car's rear axle centre pb is
/// 1 behind its origin and the front one 2 ahead, so its wheelbase is 3.
/// </summary>
public class ControllerTests : SceneTest
{
    static float Degrees(double radians)
    {
        return (float)(radians * 180 / Math.PI);
    }

    static void Set(object script, string field, float value)
    {
        script.GetType().GetField(field).SetValue(script, value);
    }

    /// <summary>
    /// A car heading +x with the route of three nodes 2 to its left, along z = 2; the look-ahead is 4
    /// and maxMotorTorque 300.
    /// </summary>
    T BesideRoute<T>(out Transform[] nodes, float maxSteerAngle) where T : MonoBehaviour, new()
    {
        nodes = Route(V(-10, 0, 2), V(30, 0, 2), V(60, 0, 2));
        T car = Car<T>(90);
        Set(car, "lookDistance", 4);
        Set(car, "maxSteerAngle", maxSteerAngle);
        Set(car, "maxMotorTorque", 300);
        Set(car, "gainFactor", 1);
        return car;
    }

    [Fact]
    public void Carrot_steers_alpha_within_maxSteerAngle_from_the_front_axle_advances_within_half_a_unit_and_cuts_torque()
    {
        Route(V(0, 0, 0.4f), V(5, 0, 10), V(15, 0, 20));
        Carrot carrot = Car<Carrot>();
        carrot.maxSteerAngle = 45;
        carrot.maxMotorTorque = 300;
        carrot.maxSpeed = 10;

        // Segment 0: pb (0,0,-1) maps to pp (0.3125, 0, 1), and lookDistance 0 puts the carrot at
        // the origin; the ray pp-to-origin against the axis front-to-rear (0,0,-3) is -atan(0.3125).
        Frame();
        Assert.Equal(Degrees(-Math.Atan(0.3125)), carrot.alpha, 3);
        Assert.Equal(carrot.alpha, carrot.wheelFL.steerAngle, 5);
        Assert.Equal(carrot.alpha, carrot.wheelFR.steerAngle, 5);
        Assert.Equal(new[] { 0f, 0f, 300f, 300f }, new[] { carrot.wheelFL.motorTorque, carrot.wheelFR.motorTorque, carrot.wheelRL.motorTorque, carrot.wheelRR.motorTorque });

        // The car stood 0.4 from node 0, so it moved on: segment 1 maps pb to pp (-4, 0, 1), and
        // alpha atan(4) is clamped. The marker shows pb's foot on the segment's line.
        Frame();
        Assert.Equal(Degrees(Math.Atan(4)), carrot.alpha, 3);
        Assert.Equal(45, carrot.wheelFL.steerAngle, 3);
        AssertNear(V(-3, 0, 2), carrot.capsuleDebugPp.transform.position);

        // The carrot lies lookDistance along the segment's reverse, (-3,0,-3) for 3√2: pp to it is
        // (1,0,-4). At 100 rpm (18.8 km/h) both rear wheels lose torque.
        carrot.lookDistance = 3 * (float)Math.Sqrt(2);
        carrot.wheelFL.rpm = 100;
        Frame();
        Assert.Equal(Degrees(Math.Atan(0.25)), carrot.wheelFL.steerAngle, 3);
        Assert.Equal(new[] { 0f, 0f }, new[] { carrot.wheelRL.motorTorque, carrot.wheelRR.motorTorque });
    }

    [Fact]
    public void CarrotV2_steers_at_the_carrot_within_its_clamp_switches_within_15_and_brakes_on_the_last_segment()
    {
        Route(V(-2, 0, -10), V(-2, 0, 18), V(-2, 0, 40));
        CarrotV2 carrot = Car<CarrotV2>();
        carrot.maxSteerAngle = 45;
        carrot.maxMotorTorque = 300;
        carrot.lookDistance = 1;
        carrot.userLD = 150;
        WheelCollider[] wheels = Wheels(carrot);

        // Carrot (-2,0,0) is atan(2/1) = 63.4 degrees to the left: clamped. The front axle's
        // projection (-2,0,2) is 16 from node 1: no switch, so flat ground at rest drives all six.
        Frame();
        Assert.Equal(-45, carrot.wheelFL.steerAngle, 3);
        Assert.All(wheels, w => Assert.Equal(300, w.motorTorque));
        Assert.All(wheels, w => Assert.Equal(0, w.brakeTorque));
        Assert.Equal(100, carrot.lookDistance);

        // The slider's 100 (150 clamped) is the look-ahead now: carrot (-2,0,101.5) from pb (0,0,1.5).
        // The projection (-2,0,4.5) is 13.5 from node 1: the last segment cuts torque and brakes.
        carrot.transform.position = V(0, 0, 2.5f);
        Frame();
        Assert.Equal(Degrees(-Math.Atan(2.0 / 100)), carrot.currentSteer, 3);
        Assert.All(wheels, w => Assert.Equal(0, w.motorTorque));
        Assert.All(wheels, w => Assert.Equal(50, w.brakeTorque));
    }

    [Fact]
    public void CarrotV3_faces_the_nodes_on_Start_then_steers_and_places_its_markers()
    {
        Transform[] nodes = Route(V(3, 0, -10), V(3, 0, 30), V(13, 0, 40));
        CarrotV3 carrot = Car<CarrotV3>();
        carrot.lookDistance = 8;
        carrot.maxSteerAngle = 25;
        carrot.maxMotorTorque = 300;
        carrot.maxSpeed = 10;

        Frame();
        AssertNear(V(0, 0, 1), nodes[0].TransformDirection(Vector3.forward));
        AssertNear(V(0, 0, -1), nodes[1].TransformDirection(Vector3.forward));
        AssertNear(Vector3.Normalize(V(-1, 0, -1)), nodes[2].TransformDirection(Vector3.forward));

        // pb (0,0,-1) projects to (3,0,-1); the carrot lies 8 further on, at (3,0,7). The steer is
        // the signed angle from the heading to pb-to-carrot (3,0,8), under the 30 degree threshold.
        AssertNear(V(0, 0, -1), carrot.capsuleDebugPb.transform.position);
        AssertNear(V(3, 0, -1), carrot.capsuleDebugPp.transform.position);
        AssertNear(V(3, 0, 7), carrot.capsuleDebugPc.transform.position);
        Assert.Equal(Degrees(Math.Atan(3.0 / 8)), carrot.wheelFL.steerAngle, 3);
        Assert.Equal(Degrees(Math.Atan(3.0 / 8)), carrot.wheelFR.steerAngle, 3);
        Assert.Equal(300, carrot.wheelRL.motorTorque);

        // 100 rpm is 18.8 km/h, over maxSpeed: both rear wheels lose torque.
        carrot.wheelFL.rpm = 100;
        Frame();
        Assert.Equal(new[] { 0f, 0f }, new[] { carrot.wheelRL.motorTorque, carrot.wheelRR.motorTorque });
    }

    [Fact]
    public void ICRv3_steers_toward_the_route_by_the_turning_centre_within_its_clamp()
    {
        ICRv3 icr = BesideRoute<ICRv3>(out _, 20);

        // Heading +x, the route 2 to the left. pb (-1,0,0), pd (3,0,2): the circle through both,
        // tangent to the heading, has its centre at (-1,0,5), so alpha = -atan(3/5) = -31: clamped.
        Frame();
        Assert.Equal(-20, icr.wheelFL.steerAngle, 3);
        AssertNear(V(-1, 0, 5), icr._ICR);

        // The slider's 20 is the look-ahead now: pd (19,0,2) puts the centre at (-1,0,101).
        Frame();
        Assert.Equal(Degrees(-Math.Atan(3.0 / 101)), icr.currentSteer, 3);
        Assert.Equal(icr.currentSteer, icr.wheelFL.steerAngle);
    }

    [Fact]
    public void ICRv3_picks_torque_by_slope_and_speed_advances_within_3_and_brakes_on_the_last_segment()
    {
        ICRv3 icr = BesideRoute<ICRv3>(out Transform[] nodes, 30);
        WheelCollider[] wheels = Wheels(icr);

        foreach ((float rise, float speed, float torque) in new[] { (0f, 5.9f, 300f), (0f, 6f, 0f), (1f, 3.9f, 4500f), (1f, 4f, 0f), (-1f, 5f, 0f), (-1f, 5.1f, -2000f) })
        {
            nodes[1].position = V(30, rise, 2);
            icr.rb.velocity = V(speed, 0, 0);
            Frame();
            Assert.All(wheels, w => Assert.Equal(torque, w.motorTorque));
            Assert.Equal(torque, icr.currentTorque);
        }

        // The front axle's projection 3.5 from node 1, then 2.5: the advance shows on the next step.
        nodes[1].position = V(30, 0, 2);
        icr.transform.position = V(24.5f, 0, 0);
        Frame();
        icr.transform.position = V(25.5f, 0, 0);
        Frame();
        Assert.All(wheels, w => Assert.Equal(0, w.brakeTorque));
        Frame();
        Assert.All(wheels, w => Assert.Equal(0, w.motorTorque));
        Assert.All(wheels, w => Assert.Equal(50, w.brakeTorque));
    }

    [Fact]
    public void ICRTrailer_drives_the_rear_wheels_brakes_all_six_when_slow_downhill_and_steers()
    {
        ICRTrailer trailer = BesideRoute<ICRTrailer>(out Transform[] nodes, 45);
        WheelCollider[] wheels = Wheels(trailer);

        // Same geometry as the ICRv3 case: the centre at (-1,0,5) gives -atan(3/5).
        trailer.rb.velocity = V(5.9f, 0, 0);
        Frame();
        Assert.Equal(Degrees(-Math.Atan(3.0 / 5)), trailer.currentSteer, 3);
        Assert.Equal(new[] { 0f, 0f, 300f, 300f, 300f, 300f }, Array.ConvertAll(wheels, w => w.motorTorque));

        nodes[1].position = V(30, -1, 2);
        trailer.rb.velocity = V(1.9f, 0, 0);
        Frame();
        Assert.Equal(new[] { 0f, 0f, 100f, 100f, 100f, 100f }, Array.ConvertAll(wheels, w => w.motorTorque));
        Assert.All(wheels, w => Assert.Equal(50, w.brakeTorque));
    }

    [Fact]
    public void ICRTrailer_projectOnSegment1_finds_where_the_ray_crosses_the_first_line()
    {
        ICRTrailer trailer = BesideRoute<ICRTrailer>(out _, 45);
        Frame();

        // A ray from (3,0,5) toward (3,0,4) meets the line along x at (3,0,0); pointed away, it misses.
        Assert.True(trailer.projectOnSegment1(V(0, 0, 0), V(10, 0, 0), V(3, 0, 5), V(3, 0, 4)));
        AssertNear(V(3, 0, 0), trailer._ICR);
        AssertNear(V(3, 0, 0), trailer.capsuleDebugICR.transform.position);
        Assert.False(trailer.projectOnSegment1(V(0, 0, 0), V(10, 0, 0), V(3, 0, 5), V(3, 0, 6)));
    }

    [Fact]
    public void Traction_sets_all_six_torques_and_the_front_steer_from_the_axes()
    {
        traction drive = Car<traction>();
        drive.maxMotorTorque = 400;
        drive.maxSteerAngle = 40;
        Input.SetAxis("Vertical", 0.5f);
        Input.SetAxis("Horizontal", -0.25f);

        Frame();
        Assert.All(Wheels(drive), w => Assert.Equal(200, w.motorTorque));
        Assert.Equal(new[] { -10f, -10f, 0f, 0f, 0f, 0f }, Array.ConvertAll(Wheels(drive), w => w.steerAngle));
    }

    /// <summary>
    /// Drives each follower through its route's waypoints and 5 m past the last one, heading along
    /// each segment: the route wraps to its start, or CarrotV2 keeps its last segment, instead of
    /// reading past its end.
    /// </summary>
    [Theory]
    [InlineData("Carrot")]
    [InlineData("CarrotV2")]
    [InlineData("CarrotV3")]
    [InlineData("ICRv3")]
    [InlineData("ICRTrailer")]
    public void Followers_go_on_steering_past_the_last_waypoint(string name)
    {
        Transform[] nodes = Route(V(0, 0, 0), V(6, 0, 8), V(14, 0, 14));
        MonoBehaviour follower = name switch
        {
            "Carrot" => Car<Carrot>(),
            "CarrotV2" => Car<CarrotV2>(),
            "CarrotV3" => Car<CarrotV3>(),
            "ICRv3" => Car<ICRv3>(),
            _ => Car<ICRTrailer>(),
        };
        Set(follower, "lookDistance", 5);
        Set(follower, "maxSteerAngle", 30);
        WheelCollider front = Wheels(follower)[0];

        for (float s = 0; s < 25; s += 0.2f)
        {
            int i = s < 10 ? 0 : 1;
            Vector3 heading = Vector3.Normalize(nodes[i + 1].position - nodes[i].position);
            follower.transform.position = nodes[i].position + heading * (s - 10 * i);
            follower.transform.LookAt(follower.transform.position + heading);
            Frame();
            Assert.False(float.IsNaN(front.steerAngle));
        }
    }
}
