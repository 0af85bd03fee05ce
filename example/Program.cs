// The engine's part of the game on this machine: builds the scripts' scenes in code, registers them
// with the engine stand-in, opens scene 0 and runs the play script read from standard input
// (its commands are in README.md).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Windows.Kinect;

public static class Program
{
    static KinectSensor Sensor { get { return KinectSensor.GetDefault(); } }

    public static void Main()
    {
        // Hooked before Start, so a load raised while scene 0 opens is printed too.
        Engine.SceneLoaded += scene => Console.WriteLine("scene " + scene);
        Start();
        string line;
        // ReadLine gives null only at the end of input, which ends the run; an exception from any
        // command ends it as well, since nothing here catches one.
        while ((line = Console.ReadLine()) != null)
            Execute(line);
    }

    public static void Start()
    {
        // Scenes must be registered before OpenScene(0); the number is the one the scene command
        // takes.
        Engine.Register(0, BuildCalibration);
        Engine.Register(1, BuildGame);
        Engine.Register(2, BuildPreview);
        Engine.OpenScene(0);
    }

    public static void Execute(string line)
    {
        // Only spaces separate words and runs of them count as one, so a blank line gives no
        // words; a first word starting with # makes the line a comment.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return;
        switch (words[0])
        {
            case "body": SetBody(words); break;
            // Removes every body with that id; an id not in the list changes nothing. A command
            // missing its argument throws IndexOutOfRangeException, here and in the cases below.
            case "gone": Sensor.Bodies.RemoveAll(b => b.TrackingId == ulong.Parse(words[1])); break;
            // Key names match case-sensitively, as in key Return; an unknown name throws.
            case "key": Engine.Press(Enum.Parse<KeyCode>(words[1])); break;
            case "frames": Engine.RunFrames(int.Parse(words[1])); break;
            case "click": Click(words); break;
            case "set": Set(words); break;
            case "scene": Engine.OpenScene(int.Parse(words[1])); break;
            // The rest is joined back so names with spaces, such as Center Panel, can be shown;
            // runs of spaces come back as one.
            case "show": Show(string.Join(" ", words.Skip(1))); break;
            default: Console.Error.WriteLine("unknown command: " + line); break;
        }
    }

    // body ID JOINT=x,y,z ... [left=STATE] [right=STATE]: the joints not listed are not tracked.
    static void SetBody(string[] words)
    {
        // Each body line is a whole new snapshot: joints and hand states left out do not carry
        // over from an earlier line for this id.
        var body = new Body { IsTracked = true, TrackingId = ulong.Parse(words[1]) };
        // Every joint type gets a default entry first, so the unlisted ones are present with
        // default values rather than absent.
        foreach (JointType type in Enum.GetValues(typeof(JointType)))
            body.Joints[type] = new Joint();
        // A word without = throws on pair[1] below.
        foreach (string[] pair in words.Skip(2).Select(w => w.Split('=')))
        {
            if (pair[0] == "left")
                body.HandLeftState = Enum.Parse<HandState>(pair[1]);
            else if (pair[0] == "right")
                body.HandRightState = Enum.Parse<HandState>(pair[1]);
            else
            {
                // Invariant culture keeps the decimal point a dot in any locale; fewer than three
                // numbers throws, and more are ignored.
                float[] xyz = pair[1].Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                var position = new CameraSpacePoint { X = xyz[0], Y = xyz[1], Z = xyz[2] };
                // A joint named twice keeps its last position, so a later word overrides an
                // earlier one.
                body.Joints[Enum.Parse<JointType>(pair[0])] = new Joint { Position = position, TrackingState = TrackingState.Tracked };
            }
        }
        // An existing id is replaced where it stands, keeping its place in the list; a new id goes
        // to the end, so the order of first appearance holds.
        int index = Sensor.Bodies.FindIndex(b => b.TrackingId == body.TrackingId);
        if (index < 0)
            Sensor.Bodies.Add(body);
        else
            Sensor.Bodies[index] = body;
    }

    // A UI button: calls the public method of the script on the named object.
    static void Click(string[] words)
    {
        var script = GameObject.Find(words[1]).GetComponent<MonoBehaviour>();
        // Only one integer argument is passed; words past the fourth are ignored, and with three
        // words the method is called with no arguments.
        object[] arguments = words.Length > 3 ? new object[] { int.Parse(words[3]) } : null;
        // GetMethod takes public methods by exact name; DoNotWrapExceptions lets the method's own
        // exception surface instead of a TargetInvocationException.
        script.GetType().GetMethod(words[2]).Invoke(script, BindingFlags.DoNotWrapExceptions, null, arguments, null);
    }

    // The inspector: sets a public number field of the script on the named object.
    static void Set(string[] words)
    {
        var script = GameObject.Find(words[1]).GetComponent<MonoBehaviour>();
        var field = script.GetType().GetField(words[2]);
        // The value is read as a double and converted to the field's type, so for an int field 2.5
        // becomes 2 and 3.5 becomes 4 (halves go to even).
        field.SetValue(script, Convert.ChangeType(double.Parse(words[3], CultureInfo.InvariantCulture), field.FieldType));
    }

    static void Show(string name)
    {
        // Prints one line for each object with exactly this name, and nothing when none has it.
        foreach (var shown in Engine.Objects.Where(o => o.name == name))
        {
            var t = shown.transform;
            string line = string.Format("{0} active={1} position={2} scale={3} rotation={4} children={5}",
                name, shown.activeSelf, t.position, t.localScale, t.rotation, t.childCount);
            var text = shown.GetComponentInChildren<Text>();
            if (text != null)
                line += string.Format(" text=\"{0}\" color={1}", text.text, text.color);
            var canvasRenderer = shown.GetComponentInChildren<CanvasRenderer>();
            if (canvasRenderer != null)
                line += " alpha=" + canvasRenderer.GetAlpha().ToString(CultureInfo.InvariantCulture);
            var image = shown.GetComponentInChildren<Image>();
            if (image != null && image.sprite != null)
                line += " sprite=" + image.sprite.name;
            var renderer = shown.GetComponentInChildren<Renderer>();
            if (renderer != null && renderer.material != null)
                line += " material=" + renderer.material.name;
            var rect = shown.GetComponentInChildren<RectTransform>();
            if (rect != null)
                line += " anchored=" + rect.anchoredPosition3D;
            Console.WriteLine(line);
        }
    }

    static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    static GameObject TextPanel(string name, GameObject parent)
    {
        var panel = Child(name, parent);
        panel.AddComponent<Text>();
        return panel;
    }

    // An Image with a Text child, as the icons and the warning are.
    static GameObject ImageWithText(string name)
    {
        var icon = new GameObject(name);
        icon.AddComponent<Image>();
        TextPanel("Text", icon);
        return icon;
    }

    // Scene 0, calibration.
    static void BuildCalibration()
    {
        var manager = new GameObject("BodySourceManager");
        manager.AddComponent<BodySourceManager>();
        // BuildGame only finds this object by name and never makes one, so it has to outlive the
        // change to scene 1.
        manager.AddComponent<DontDestroy>();
        // Half the canvas's scale is the range that the colour image maps onto, and 1 behind its
        // position less the player panel's 150 toward the camera puts the panel on its plane.
        var canvas = new GameObject("Canvas");
        canvas.transform.localScale = new Vector3(1920, 1080, 1);
        canvas.transform.position = new Vector3(0, 0, 151);
        var panels = Child("Panels", canvas);
        foreach (string name in new[] { "Top Panel", "Mid Panel", "Bottom Panel", "Center Panel" })
            TextPanel(name, panels);
        var config = Child("Config", canvas).AddComponent<BodyInitialize>();
        config.BodySourceManager = manager;
        config.parentPanel = panels;
        config.countPanel = TextPanel("Count Panel", canvas);
        config.playerPanel = Child("Player Panel", canvas);
        // Show reports the anchored position only through this RectTransform.
        config.playerPanel.AddComponent<RectTransform>();
    }

    // Scene 1, the game: each script reads the BodySourceManager that came through from scene 0.
    static void BuildGame()
    {
        var manager = GameObject.Find("BodySourceManager");
        new GameObject("TorsoScript").AddComponent<Torso>().BodySourceManager = manager;
        var shapes = new GameObject("Shapes").AddComponent<ControlEqnShapes>();
        shapes.BodySourceManager = manager;
        shapes.sliceCheck = new GameObject("Slice Check");
        // Slice Check starts hidden; the tests expect it shown only after sliceObject is clicked.
        shapes.sliceCheck.SetActive(false);
        shapes.baseIcon = ImageWithText("Base Icon");
        shapes.sliceIcon = ImageWithText("Slice Icon");
        shapes.equation = new GameObject("Equation");
        shapes.equation.AddComponent<Image>();
        // Named sprites let Show and the tests tell which one an Image holds.
        shapes.uninitialized = new Sprite { name = "uninitialized" };
        shapes.empty = new Sprite { name = "empty" };
        var warning = ImageWithText("Warning");
        // The warning's visibility is read from this CanvasRenderer's alpha.
        warning.AddComponent<CanvasRenderer>();
        warning.AddComponent<WarningScript>().BodySourceManager = manager;
    }

    // Scene 2, the shape preview.
    static void BuildPreview()
    {
        new GameObject("TestShape").AddComponent<TestShape>();
    }
}
