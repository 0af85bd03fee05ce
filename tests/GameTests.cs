using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Windows.Kinect;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as the example does and plays commands through it.
public class GameTests
{
    /// <summary>
    /// x and y are metres from the sensor's axis; dz is added to the person's depth, so the hands
    /// stand 0.3 m nearer the sensor than the rest.
    /// </summary>
    static readonly (string name, float x, float y, float dz)[] Standing =
    {
        ("Head", 0, 0.7f, 0), ("SpineShoulder", 0, 0.45f, 0), ("SpineMid", 0, 0.2f, 0), ("SpineBase", 0, -0.05f, 0),
        ("ShoulderLeft", -0.2f, 0.45f, 0), ("ShoulderRight", 0.2f, 0.45f, 0), ("HandLeft", -0.3f, 0.1f, -0.3f),
        ("HandRight", 0.3f, 0.1f, -0.3f), ("FootLeft", -0.1f, -0.9f, 0), ("FootRight", 0.1f, -0.9f, 0),
    };

    /// <summary>
    /// xUnit makes a new instance for each test, so this resets the engine objects, the sensor's
    /// body list and the static calibration before each one; that shared static state is why
    /// parallel runs are turned off.
    /// </summary>
    public GameTests()
    {
        foreach (var gameObject in Engine.Objects)
            Object.Destroy(gameObject);
        KinectSensor.GetDefault().Bodies.Clear();
        // The capture tests read a zero x as no spot recorded yet.
        BodyInitialize.nearVect = BodyInitialize.farVect = new Vector2(0, 0);
        Program.Start();
    }

    static void Play(params string[] lines)
    {
        foreach (string line in lines)
            Program.Execute(line);
    }

    // An upright person with the feet z metres from the sensor and the hands 0.3 m in front; the
    // joints in `without` are not tracked, and `extra` may move joints or set the hands' states.
    static string Person(int id, float z, string without = "", string extra = "")
    {
        // With the default empty string, without splits into one empty name, which matches no
        // joint.
        var joints = Standing.Where(j => !without.Split(' ').Contains(j.name))
            .Select(j => string.Format(CultureInfo.InvariantCulture, "{0}={1},{2},{3}", j.name, j.x, j.y, z + j.dz));
        // extra comes after the standing joints, so a joint named there replaces its standing
        // position.
        return "body " + id + " " + string.Join(" ", joints) + " " + extra;
    }

    // Scene 1 after scene 0's first frame, calibrated with the near and far spots 190 and 290 deep,
    // both 90 below the sensor.
    static void EnterGame()
    {
        BodyInitialize.nearVect = new Vector2(190, -90);
        BodyInitialize.farVect = new Vector2(290, -90);
        Play("frames 1", "scene 1");
    }

    static GameObject Find(string name) { return GameObject.Find(name); }

    static Text TextOf(string name) { return Find(name).GetComponentInChildren<Text>(); }

    // The text of a panel that must be showing.
    static string Shown(string panel)
    {
        Assert.True(Find(panel).activeSelf, panel + " is hidden");
        return TextOf(panel).text;
    }

    /// <summary>
    /// Vectors count as near when they lie within 0.01 of each other.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void FramingCheckTellsWhatIsOutOfFrame()
    {
        Play("frames 1");
        Assert.Equal("No user detected", Shown("Center Panel"));
        Assert.Equal(Color.red, TextOf("Center Panel").color);
        Play(Person(1, 1.9f, "Head FootLeft"), "frames 1");
        Assert.Equal("Step back", Shown("Mid Panel"));
        Play(Person(1, 1.9f, "Head"), "frames 1");
        Assert.Equal("Head not detected. Tilt Camera Up.", Shown("Top Panel"));
        Play(Person(1, 1.9f, "FootRight"), "frames 1");
        Assert.Equal("Feet not detected. Tilt Camera Down", Shown("Bottom Panel"));
        // 79 full frames still read All good; the 80th moves on to the setup message.
        Play(Person(1, 1.9f), "frames 79");
        Assert.Equal("All good", Shown("Center Panel"));
        Assert.Equal(Color.green, TextOf("Center Panel").color);
        Assert.False(Find("Mid Panel").activeSelf);
        Play("frames 1");
        Assert.Equal("Camera bounds setup", Shown("Center Panel"));
    }

    [Fact]
    public void CalibrationRecordsBothSpotsAndCountsDownIntoTheGameWithTheSensorKept()
    {
        var manager = Find("BodySourceManager");
        // 140 framing frames, then the first capture frame brings the stop message.
        Play(Person(1, 1.9f), "frames 141");
        Assert.Equal("STOP. Stand still", Shown("Mid Panel"));
        Play("frames 89");
        // Feet 1.9 m deep and 0.9 m below give (190, -90), metres times 100, after 90 sampled
        // frames in all.
        Assert.Equal(190, BodyInitialize.nearVect.x, 2);
        Assert.Equal(-90, BodyInitialize.nearVect.y, 2);
        Assert.Equal("Step backwards", Shown("Mid Panel"));
        Play(Person(1, 2.9f), "frames 90");
        // The far spot takes another 90 frames, at the 2.9 m depth.
        Assert.Equal(290, BodyInitialize.farVect.x, 2);
        Assert.Equal(-90, BodyInitialize.farVect.y, 2);
        Assert.Equal("Game will start in 3", Shown("Count Panel"));
        Assert.False(Find("Panels").activeSelf);
        // The countdown runs 195 frames to Start!, and the next frame opens scene 1.
        Play("frames 195");
        Assert.Equal("Start!", Shown("Count Panel"));
        Play("frames 1");
        Assert.Null(Find("Config"));
        Assert.NotNull(Find("Shapes"));
        // The manager carried over is the same object, not a new one.
        Assert.Same(manager, Find("BodySourceManager"));
        Assert.NotNull(Find("Body:1"));
    }

    [Fact]
    public void CaptureRestartsWhenTheFootMovesOrIsLost()
    {
        // 140 framing frames, then 40 steady samples; the 41st is 15 cm deeper.
        Play(Person(1, 1.9f), "frames 180", Person(1, 1.9f, extra: "FootRight=0.1,-0.9,2.05"), "frames 1");
        Assert.Equal("I SAID STAND STILL!!!", Shown("Mid Panel"));
        Assert.Equal(Color.red, TextOf("Mid Panel").color);
        // 30 frames held off, then 31 new samples: an unbroken capture would have ended by now.
        Play(Person(1, 1.9f), "frames 61");
        Assert.Equal(0, BodyInitialize.nearVect.x);
        Play(Person(1, 1.9f, "FootRight"), "frames 1");
        Assert.Equal("Foot not detected", Shown("Mid Panel"));
        Assert.Equal(Color.magenta, TextOf("Mid Panel").color);
        // 140 framing frames, 20 held off, then 90 samples from an empty buffer.
        Play(Person(1, 1.9f), "frames 230");
        Assert.Equal(0, BodyInitialize.nearVect.x);
        Play("frames 20");
        Assert.Equal(190, BodyInitialize.nearVect.x, 2);
    }

    [Fact]
    public void ReturnSkipsTheCaptureWithTheFixedSpots()
    {
        Play("key Return", "frames 1");
        Assert.Equal(new Vector2(194.1f, -86.7f), BodyInitialize.nearVect);
        Assert.Equal(new Vector2(276.4f, -86.5f), BodyInitialize.farVect);
        Assert.Equal("Game will start in 3", Shown("Count Panel"));
    }

    [Fact]
    public void PlayerPanelFollowsTheHead()
    {
        var panel = Find("Player Panel").GetComponent<RectTransform>();
        Play(Person(1, 1.9f), "frames 1");
        Near(new Vector3(-0.5f, 423.9f, 0), panel.anchoredPosition3D);
        Play(Person(1, 1.9f, extra: "Head=0.19,0.7,1.9"), "frames 1");
        // Moving the head 0.19 m sideways moves the panel 108.14 units in x, from -0.5 to 107.64;
        // y does not change.
        Near(new Vector3(107.64f, 423.9f, 0), panel.anchoredPosition3D);
    }

    [Fact]
    public void GameFollowsTheFirstTrackedBodyUntilItLeaves()
    {
        EnterGame();
        // Both people are in view from the same frame; only the first listed gets a body object.
        Play(Person(1, 2.3f), Person(2, 2.3f), "frames 1");
        Assert.NotNull(Find("Body:1"));
        Assert.Null(Find("Body:2"));
        Play("gone 1", "frames 1");
        Assert.Null(Find("Body:1"));
        Assert.NotNull(Find("Body:2"));
        Play("gone 2", "frames 1");
        Assert.Null(Find("Body:2"));
        // Back under the same id, the person gets a new body object.
        Play(Person(2, 2.3f), "frames 1");
        Assert.Same(Find("Body:2").transform, Find("Torso").transform.parent);
    }

    // "gone 1" and person 1 again within one frame put the stranger first in the sensor's list.
    [Fact]
    public void AStrangerListedBeforeTheFollowedBodyDoesNotTakeOver()
    {
        // The stranger lacks the head and a foot, so a switch to it would show a framing warning
        // instead of All good.
        Play(Person(1, 1.9f), "frames 1", "gone 1", Person(2, 1.9f, "Head FootLeft"), Person(1, 1.9f), "frames 1");
        Assert.Equal("All good", Shown("Center Panel"));
        Play("gone 1", "gone 2");
        EnterGame();
        Play(Person(1, 2.3f), "frames 1", "gone 1", Person(2, 2.3f), Person(1, 2.3f), "frames 1");
        Assert.NotNull(Find("Body:1"));
        Assert.Null(Find("Body:2"));
    }

    [Fact]
    public void TorsoSitsBetweenSpineBaseAndShouldersOnTheCalibratedFloor()
    {
        EnterGame();
        Play(Person(1, 2.3f), "frames 1");
        var torso = Find("Torso").transform;
        Assert.Same(Find("Body:1").transform, torso.parent);
        Near(new Vector3(0, 50, 200), torso.position);
        Near(new Vector3(12.5f, 0.5f, 25), torso.localScale);
        // 0.707 is sin 45°, matching a 90° turn about x.
        Assert.Equal(0.707, torso.rotation.x, 3);
    }

    [Fact]
    public void ShapeFollowsTheHandsAndFistsLockItsPitch()
    {
        EnterGame();
        Play(Person(1, 2.3f, extra: "HandLeft=-0.3,0.1,2.0 HandRight=0.3,0.1,2.1"), "frames 1");
        var shape = Find("childShape").transform;
        Assert.Same(Find("Body:1").transform, shape.parent);
        Near(new Vector3(0, 40, 155), shape.position);
        Near(new Vector3(9.73f, 9.73f, 9.73f), shape.localScale);
        Assert.Equal(-0.148, shape.rotation.y, 3);
        Play(Person(1, 2.3f, extra: "HandLeft=-0.3,0.2,2.0 HandRight=0.3,0.2,2.1 left=Closed right=Closed"), "frames 1");
        // Raising both fists 0.1 m lifts the shape 5 units, from 40 to 45.
        Near(new Vector3(0, 45, 155), shape.position);
        Play("frames 4", Person(1, 2.3f, extra: "HandLeft=-0.3,0.3,2.0 HandRight=0.3,0.3,2.1 left=Closed right=Closed"), "frames 1");
        Assert.Equal(0.256, shape.rotation.x, 3);
        Play(Person(1, 2.3f, extra: "HandLeft=-0.3,0.3,2.0 HandRight=0.3,0.3,2.1 left=Open right=Open"), "frames 29");
        Assert.Equal(0.256, shape.rotation.x, 3);
        // The 30th open frame releases the grip: the pitch then stays, and no longer follows the hands.
        Play("frames 1", Person(1, 2.3f, extra: "HandLeft=-0.3,0.1,2.0 HandRight=0.3,0.1,2.1"), "frames 1");
        Assert.Equal(0.256, shape.rotation.x, 3);
    }

    [Fact]
    public void ShapeButtonsRebuildTheSlices()
    {
        EnterGame();
        Play(Person(1, 2.3f), "frames 1", "click Shapes pickSlice 2", "click Shapes pickEqn 1");
        var discs = Find("slices").transform.Cast<Transform>().Select(t => t.gameObject).ToList();
        Assert.Equal(120, discs.Count);
        Assert.Equal("semicircle(Clone)", discs[0].name);
        Assert.Equal("Glass Opaque", discs[0].GetComponent<Renderer>().material.name);
        Near(new Vector3(3, 3, 3), Find("midSlice").transform.localScale);
        Assert.False(Find("Slice Check").activeSelf);
        Play("click Shapes sliceObject");
        discs = Find("slices").transform.Cast<Transform>().Select(t => t.gameObject).ToList();
        Assert.Equal(24, discs.Count);
        Assert.Equal("Glass 1", discs[0].GetComponent<Renderer>().material.name);
        Assert.True(Find("Slice Check").activeSelf);
        Play("click Shapes pickEqn 0");
        Near(new Vector3(2.6f, 3, 2.6f), Find("midSlice").transform.localScale);
        Play("click Shapes pickRandom");
        Assert.Equal(24, Find("slices").transform.childCount);
        Assert.Contains(Find("slices").transform.Cast<Transform>().First().gameObject.name, new[] { "square(Clone)", "circle(Clone)", "semicircle(Clone)", "right(Clone)" });
        // 20 frames bring the slice out to (0, 80, 150); 55 more slide it to x 110, and only then
        // does it start turning.
        Play("click Shapes extractSlice", "frames 20");
        var midSlice = Find("midSlice").transform;
        Assert.Null(midSlice.parent);
        Near(new Vector3(0, 80, 150), midSlice.position);
        Play("frames 55");
        Near(new Vector3(110, 80, 150), midSlice.position);
        var upright = midSlice.rotation;
        Play("frames 1");
        Assert.NotEqual(upright, midSlice.rotation);
        // A second press finds no slice left to take out, and the taken one keeps turning.
        Play("click Shapes extractSlice", "frames 1");
        Near(new Vector3(110, 80, 150), midSlice.position);
        // The extracted slice goes with the lost body; the next body gets a new shape.
        Play("gone 1", "frames 1", Person(2, 2.3f), "frames 1");
        Assert.Same(Find("Body:2").transform, Find("childShape").transform.parent);
    }

    [Fact]
    public void IconsResetOnceTheShapeIsGone()
    {
        EnterGame();
        Play(Person(1, 2.3f), "frames 1");
        // Set by hand so the reset back to ??? is visible.
        TextOf("Base Icon").text = "circle";
        Play("gone 1", "frames 1");
        Assert.Equal("???", TextOf("Base Icon").text);
        Assert.Equal("???", TextOf("Slice Icon").text);
        Assert.Equal("uninitialized", Find("Base Icon").GetComponent<Image>().sprite.name);
        Assert.Equal("uninitialized", Find("Slice Icon").GetComponent<Image>().sprite.name);
        Assert.Equal("empty", Find("Equation").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void WarningShowsOutsideThePlayArea()
    {
        EnterGame();
        var panel = Find("Warning").GetComponent<CanvasRenderer>();
        // At 1.6 m and 3.1 m the feet lie outside the 190 to 290 calibrated depths; at 2.3 m they
        // lie inside.
        Play(Person(1, 1.6f), "frames 1");
        Assert.Equal("Too close! Step back", TextOf("Warning").text);
        Assert.Equal(1, panel.GetAlpha());
        Play(Person(1, 3.1f), "frames 1");
        Assert.Equal("Too far! Step forward", TextOf("Warning").text);
        Assert.Equal(1, panel.GetAlpha());
        Play(Person(1, 2.3f), "frames 1");
        Assert.Equal("", TextOf("Warning").text);
        Assert.Equal(0, panel.GetAlpha());
    }

    [Fact]
    public void PreviewLiftsAndSpinsTheTallerMiddleSlice()
    {
        // The inspector sets the preview's fields before its first frame.
        Play("scene 2", "set TestShape mySliceChoice 2", "set TestShape xTrans 5", "frames 1");
        var slices = Find("slices").transform;
        var discs = slices.Cast<Transform>().ToList();
        Assert.Equal(24, discs.Count);
        Assert.Equal("semicircle(Clone)", discs[0].gameObject.name);
        // The middle disc, index 12 of 24, is six times as tall as its neighbours.
        Assert.Equal(6, discs[12].localScale.y, 3);
        Assert.Equal(1, discs[11].localScale.y, 3);
        Near(new Vector3(5, 0, 0), slices.position);
        Play("set TestShape yRot 90", "frames 100");
        Assert.Equal(Quaternion.Euler(0, 90, 0), slices.rotation);
        // After 100 frames the middle disc stands at height 40, and the frame after it has turned.
        Assert.Equal(40, discs[12].position.y, 3);
        var upright = discs[12].rotation;
        Play("frames 1");
        Assert.NotEqual(upright, discs[12].rotation);
    }

    [Fact]
    public void ResetBodyReadsTheCalibrationAgain()
    {
        EnterGame();
        Play(Person(1, 2.3f), "frames 1");
        BodyInitialize.nearVect = new Vector2(190, -80);
        BodyInitialize.farVect = new Vector2(290, -80);
        // A changed calibration alone does not move the torso, which stays at 50.
        Play("frames 1");
        Assert.Equal(50, Find("Torso").transform.position.y, 3);
        Play("click TorsoScript resetBody", "click Shapes resetBody", "click Warning resetBody", "frames 5");
        // With the floor at -80 instead of -90 the torso sits 10 lower, at 40.
        Assert.Equal(40, Find("Torso").transform.position.y, 3);
        // The reset leaves exactly one torso and one shape under the body, in that order.
        Assert.Equal(new[] { "Torso", "childShape" }, Find("Body:1").transform.Cast<Transform>().Select(t => t.gameObject.name));
    }

    [Fact]
    public void ConfidenceAndHandStateColourTheMaterial()
    {
        EnterGame();
        Play(Person(1, 2.3f, extra: "left=Closed right=Open"), "frames 1");
        var script = Find("TorsoScript").GetComponent<Torso>();
        var disc = Find("midSlice");
        var material = disc.GetComponent<Renderer>().material;
        var body = KinectSensor.GetDefault().Bodies[0];
        // A tracked joint gives green and a default one red.
        script.GetConfidence(body.Joints[JointType.Head], disc);
        Assert.Equal(Color.green, material.GetColor("_Color"));
        script.GetConfidence(new Joint(), disc);
        Assert.Equal(Color.red, material.GetColor("_Color"));
        // With the left hand Closed and the right Open, left gives blue, right yellow, and an
        // Unknown right hand red.
        script.GetHandState(true, body, disc);
        Assert.Equal(Color.blue, material.GetColor("_Color"));
        script.GetHandState(false, body, disc);
        Assert.Equal(Color.yellow, material.GetColor("_Color"));
        body.HandRightState = HandState.Unknown;
        script.GetHandState(false, body, disc);
        Assert.Equal(Color.red, material.GetColor("_Color"));
    }

    [Fact]
    public void AverageCountsFromTheFirstFilledSlot()
    {
        var script = Find("Config").GetComponent<BodyInitialize>();
        var frames = new Vector3[5];
        frames[4] = new Vector3(2, 2, 2);
        // Only the filled slot and the new value count: (2 + 4) / 2 = 3; the buffer shifts left,
        // so the old last value moves to slot 3.
        Near(new Vector3(3, 3, 3), script.AvgLastFrames(new Vector3(4, 4, 4), frames));
        Near(new Vector3(2, 2, 2), frames[3]);
        // A null buffer gives the new value back.
        Near(new Vector3(7, 7, 7), script.AvgLastFrames(new Vector3(7, 7, 7), null));
    }

    [Fact]
    public void FloorAndDepthTranslationsHoldAtTheCalibratedEnds()
    {
        EnterGame();
        BodyInitialize.farVect = new Vector2(290, -80);
        // Person 1 is replaced in place at 9 m and person 2 added at 0.5 m with no frame run, so
        // the methods read these bodies directly.
        Play(Person(1, 2.3f), "frames 1", Person(1, 9f), Person(2, 0.5f));
        var script = Find("TorsoScript").GetComponent<Torso>();
        var bodies = KinectSensor.GetDefault().Bodies;
        // 9 m lies past the far spot and 0.5 m short of the near one, so each gets its end's
        // value; the 10 between -20 and -30 matches the 10 between the floors -80 and -90.
        Assert.Equal(-20, script.getFloorTrans(bodies[0]), 3);
        Assert.Equal(-30, script.getFloorTrans(bodies[1]), 3);
        var high = new Joint { Position = new CameraSpacePoint { Y = 5 } };
        var low = new Joint { Position = new CameraSpacePoint { Y = -2 } };
        // Heights far above and below the range likewise hold at the two ends.
        Assert.Equal(-20, script.getHeightTrans(bodies[0], high), 3);
        Assert.Equal(-30, script.getHeightTrans(bodies[0], low), 3);
    }
}
