using UnityEngine;
using System.Collections;
using Windows.Kinect;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/*
 * BodyInitialize.cs
 * 
 * This is a subclass of BaseShapeScript, BaseShape script runs the methods in
 * the main loop but BodyInitialize overrides many of the virtual methods to
 * create a simple skeleton tracking setup to allow the user to configure the 
 * gameboard coordinates. 
 */

public class BodyInitialize : BaseShapeScript
{
    /// <summary>
    /// Half of the 1920x1080 Kinect colour frame. It maps colour pixels onto a range centred at
    /// zero.
    /// </summary>
    private const float HALFKINECTCOLORWIDTH = 960.0f;
    private const float HALFKINECTCOLORHEIGHT = 540.0f;

    public GameObject parentPanel;
    public GameObject countPanel;
    public GameObject playerPanel;
    public float offset;

    private GameObject top, mid, bot, center, _bodyInit;
    private bool _bodyFound;
    /// <summary>
    /// Both calibration buffers hold this many foot samples, which is about 1.8 s at Unity's
    /// default 50 Hz fixed step.
    /// </summary>
    private int numFloorFrames = 90; // number of frames to average for each foot loc
    private int count, countBlink, countStand;
    private Vector3 average;
    /// <summary>
    /// These are static, so the buffers are shared by every instance and outlive any single one.
    /// </summary>
    private static Vector3[] nearFrames;
    private static Vector3[] farFrames;
    private ulong _trackingBod;
    private float _scaleCoord;
    private bool done;
    /// <summary>
    /// These are static so that BaseShapeScript.CreateBodyObject can read them in the game scene
    /// after this scene has been replaced.
    /// </summary>
    public static Vector2 nearVect;
    public static Vector2 farVect;

    //initializes the parent and child panels
    void Awake()
    {
        nearFrames = new Vector3[numFloorFrames];
        farFrames = new Vector3[numFloorFrames];
        _scaleCoord = getScale();
        done = false;
        top = parentPanel.transform.FindChild("Top Panel").gameObject;
        mid = parentPanel.transform.FindChild("Mid Panel").gameObject;
        bot = parentPanel.transform.FindChild("Bottom Panel").gameObject;
        center = parentPanel.transform.FindChild("Center Panel").gameObject;
        top.SetActive(false);
        mid.SetActive(false);
        bot.SetActive(false);
    }

    void FixedUpdate()
    {
        // After calibration finishes, tracking and the Return key stop being read.
        if (!done)
        {
            _bodyFound = false;
            if (BodySourceManager == null)
            {
                return;
            }

            _BodyManager = BodySourceManager.GetComponent<BodySourceManager>();
            if (_BodyManager == null)
            {
                return;
            }

            Body[] data = _BodyManager.GetData();
            if (data == null)
            {
                return;
            }

            foreach (var body in data)
            {
                if (body == null)
                {
                    continue;
                }
                if (body.IsTracked)
                {
                    if (_trackingBod == 0)
                    {
                        _trackingBod = body.TrackingId;
                        _bodyInit = CreateBodyObject(body, _trackingBod);
                    }
                    if (body.TrackingId == _trackingBod)
                    {
                        RefreshMethods(body, _bodyInit);
                        _bodyFound = true;
                    }

                    // The current user is replaced only when missing from this frame's data.
                    if (!_bodyFound && !System.Array.Exists(data, b => b != null && b.IsTracked && b.TrackingId == _trackingBod))
                    {
                        Destroy(_bodyInit);
                        _trackingBod = body.TrackingId;
                        _bodyInit = CreateBodyObject(body, _trackingBod);
                        RefreshMethods(body, _bodyInit);
                        _bodyFound = true;
                    }

                }
            }
            if (!_bodyFound)
            {
                setPanels(center, "No user detected", Color.red);
            }
        }
        // Return skips calibration with fixed near and far values and starts the countdown, once.
        if (!done && Input.GetKeyDown(KeyCode.Return))
        {
            nearVect = new Vector2(194.1f, -86.7f);
            farVect = new Vector2(276.4f, -86.5f);
            done = true;
            StartCoroutine(Countdown());
        }
    }

    //overridden method to create an empty game object called BodyInit
    override protected GameObject CreateBodyObject(Body body, ulong id)
    {
        if (GameObject.Find("Body:" + id) == null)
            _bodyInit = new GameObject("Body:" + id);
        else
            _bodyInit = GameObject.Find("Body:" + id);

        return _bodyInit;
    }

    //overridden method to run initialize methods in the body initialize script
    private void RefreshMethods(Body body, GameObject _body)
    {
        setPlayerPanel(body);
        // The first 140 qualifying frames are spent checking framing; count resets to 0 on any
        // failed check. Only after that does the near and far capture begin.
        if (count < 140)
        {
            CheckInFrame(body);
        }
        else
        {
            getNearFar(body);
        }
    }

    //this method sets the player plane to be x-frames in front of the user and 25 frames up
    //to provide a basic window to help them line up their feetspots, refreshes every draw call
    private void setPlayerPanel(Body body)
    {
        var head = body.Joints[JointType.Head];
        Vector3 headPos = CameraSpacePointToVector3(head.Position); //KINECT RESOLUTION: 512,424
        // The head position is averaged with itself, so this is just headPos. The offset places
        // the panel 25 units up and 150 toward the camera.
        Vector3 headPosColor = DepthToColor(Vector3ToCameraSpacePoint((headPos + headPos) * 0.5F)) + new Vector3(0, 25f, -150f);

        playerPanel.SetActive(true); //just in case deactivated when the countdown finishes and the app destroys the panels
        RectTransform rect = playerPanel.GetComponent<RectTransform>();
        rect.anchoredPosition3D = headPosColor;
    }

    //this sets and checks the user's position to make sure they are in frame on any missing legs,
    //if not it prompts user to make the necessary corrections to the location or camera height
    protected virtual void CheckInFrame(Body body)
    {
        var leftFoot = body.Joints[JointType.FootLeft];
        var rightFoot = body.Joints[JointType.FootRight];
        var head = body.Joints[JointType.Head];
        // An untracked head together with untracked feet is read as the player being too close; an
        // untracked head on its own as the camera aimed too low.
        if (head.TrackingState != TrackingState.Tracked) //head not tracked means most likely feet are not being tracked
        {
            if (leftFoot.TrackingState != TrackingState.Tracked || rightFoot.TrackingState != TrackingState.Tracked)
            {
                countPanel.SetActive(false);
                setPanels(mid, "Step back", Color.black); //most likely because too close
                count = 0;
            }
            else
            {
                countPanel.SetActive(false);
                setPanels(top, "Head not detected. Tilt Camera Up.", Color.black);
                count = 0;
            }
        }
        else if (leftFoot.TrackingState != TrackingState.Tracked || rightFoot.TrackingState != TrackingState.Tracked)
        {
            countPanel.SetActive(false);
            setPanels(bot, "Feet not detected. Tilt Camera Down", Color.black);
            count = 0;
        }
        else
        {
            setPanels(center, "All good", Color.green);
            count++;
            // From 80 frames on, the status changes to announce the bounds step. This is before
            // the calibration starts at 140.
            if (count >= 80)
            {
                setPanels(center, "Camera bounds setup", Color.black);
            }
        }
    }

    //this sets the instructions for the camera bounds setup process, uses the color panels
    private void getNearFar(Body body)
    {
        var head = body.Joints[JointType.Head];
        var rightFoot = body.Joints[JointType.FootRight];
        Vector3 Foot_Pos = new Vector3(rightFoot.Position.X * _scaleCoord, rightFoot.Position.Y * _scaleCoord, rightFoot.Position.Z * _scaleCoord);
        // The hold-off counter decrements every frame. Each check below runs only once it reaches
        // zero or below.
        countStand--;

        if (rightFoot.TrackingState != TrackingState.Tracked || head.TrackingState != TrackingState.Tracked)
        {
            CheckInFrame(body);
        }
        //this timer means the check for the standing still are delayed by a
        //0.25 second allowing the user to reposition their feet before a check
        if (countStand <= 0)
        {
            // An empty first slot means the near capture is not finished, so the near phase runs.
            // Once the buffer is full, the far phase takes over.
            if (nearFrames[0] == Vector3.zero)
            {
                if (rightFoot.TrackingState != TrackingState.Tracked)
                {
                    nearFrames = new Vector3[numFloorFrames];
                    setPanels(mid, "Foot not detected", Color.magenta); //most likely because too close
                    countStand = 20;
                }
                //once the foot is tracked, checks z-distance is okay, then provides correct corrective feedback to user
                //to line their feet up with the floor and keep in frame
                else if (Foot_Pos.z > 210)
                {
                    nearFrames = new Vector3[numFloorFrames];
                    Text text = setPanels(mid, "Step forward", Color.black);
                    blinkText(text, Color.black); //blinks the text
                }
                else if (Foot_Pos.z < 170)
                {
                    nearFrames = new Vector3[numFloorFrames];
                    setPanels(mid, "Too close. Step back", Color.red);
                }
                //once in frame, a recording process is initialized when the ball is at floor near "1"
                else if (Foot_Pos.z >= 170 && Foot_Pos.z <= 210)
                {
                    nearFrames = userStandStill(nearFrames, Foot_Pos);
                    // The buffer's first slot fills only after numFloorFrames steady samples. Only
                    // then is nearVect taken, stored as depth and height.
                    if (nearFrames[0] != Vector3.zero)
                    {
                        average = AvgLastFrames(Foot_Pos, nearFrames);
                        nearVect = new Vector2(average.z, average.y);
                    }
                }
            }
            //similar process to the code above except it runs for the far plane values.
            if (nearFrames[0] != Vector3.zero)
            {
                if (rightFoot.TrackingState != TrackingState.Tracked)
                {
                    farFrames = new Vector3[numFloorFrames];
                    setPanels(mid, "Foot not detected", Color.magenta); //most likely because too close
                    countStand = 20;
                }
                // The far spot must be 270 to 310 deep, and is recorded from 280 to 300.
                else if (Foot_Pos.z < 270)
                {
                    farFrames = new Vector3[numFloorFrames];
                    Text text = setPanels(mid, "Step backwards", Color.black);
                    blinkText(text, Color.black);
                }
                else if (Foot_Pos.z > 310)
                {
                    farFrames = new Vector3[numFloorFrames];
                    setPanels(mid, "Too far. Step forward", Color.red);
                }
                else if (Foot_Pos.z >= 280 && Foot_Pos.z <= 300)
                {
                    farFrames = userStandStill(farFrames, Foot_Pos);
                    if (farFrames[0] != Vector3.zero)
                    {
                        average = AvgLastFrames(Foot_Pos, farFrames);
                        farVect = new Vector2(average.z, average.y);
                        // Finishing the far capture ends tracking in this scene and starts the
                        // countdown to the game.
                        done = true;
                        StartCoroutine(Countdown());
                    }
                }
            }
        }
    }

    //this method checks that the user is standing still, since we average the values of
    //the range over the past three seconds or so, too much movement will result in an off
    //measurement. returns the frames array, this is used multiple times outside the method.
    private Vector3[] userStandStill(Vector3[] frames, Vector3 foot)
    {
        Text text = setPanels(mid, "STOP. Stand still", Color.green);
        average = AvgLastFrames(foot, frames);
        //this results in some flashy red text to deter the user from moving, because they must stand still.
        if (frames[numFloorFrames - 30] != Vector3.zero)
        {
            // A foot more than 10 units (10 cm) from the running average restarts the capture and
            // holds off checks for 30 frames.
            if (Vector3.Magnitude(foot - average) > 10)
            {
                frames = new Vector3[numFloorFrames];
                text.color = Color.red;
                text.text = "I SAID STAND STILL!!!";
                countStand = 30; //revert the timer for this location back to 30 frames
            }
        }
        return frames;
    }

    //This method just provides a subtle text blink to grab the users attention. 
    private void blinkText(Text text, Color color)
    {
        countBlink++;

        // The 42-frame cycle shows the text for 26 frames and hides it for 16, through its alpha.
        if (countBlink > 25 && countBlink < 42)
        {
            text.color = new Color(color.r, color.g, color.b, 0);
        }
        else
        {
            text.color = new Color(color.r, color.g, color.b, 1);
        }

        if (countBlink == 42)
            countBlink = 0;
    }

    //this will set up the parent panels to reveal only one message to the user at a given time.
    private Text setPanels(GameObject active, string textString, Color textColor)
    {
        parentPanel.SetActive(true);
        // Children are matched by name, so two panels that share a name would both stay active.
        foreach (Transform obj in parentPanel.transform)
        {
            if (obj.gameObject.name == active.name)
            {
                active.SetActive(true);
            }
            else
            {
                obj.gameObject.SetActive(false);
            }

        }
        Text text = active.GetComponentInChildren<Text>();
        text.text = textString;
        text.color = textColor;
        return text;
    }

    IEnumerator Countdown()
    {
        //deactivate the panels and set the countdown panel to active
        parentPanel.SetActive(false);
        playerPanel.SetActive(false); //player plane panel, artifact from earlier iterations of game 
        countPanel.SetActive(true);
        //finds the text field inside the countdown panel
        Text countDown = countPanel.GetComponentInChildren<Text>();
        // 326/255 is above 1; the colour is stored as given.
        countDown.color = new Color(0.0f / 255.0f, 80.0f / 255.0f, 326.0f / 255.0f);
        countDown.text = "Game will start in 3";
        yield return new WaitForSeconds(1.3f);
        countDown.text = "Game will start in 2";
        yield return new WaitForSeconds(1.3f);
        countDown.text = "Game will start in 1";
        yield return new WaitForSeconds(1.3f);
        countDown.color = new Color(10f / 255.0f, 216.0f / 255.0f, 11.0f / 255.0f);
        countDown.text = "Start!";

        // The scene loads asynchronously first and then synchronously again with LoadScene. This
        // creates scene 1 a second time.
        AsyncOperation async = SceneManager.LoadSceneAsync(1); //loads the scene asynchronously to avoid delays that havent converged to
        // lower system latency yet.
        while (!async.isDone)
        {
            yield return null;
        }

        //loads the game and replaces the config scene.
        SceneManager.LoadScene(1);
    }

    //these methods convert from the color(feet spots on game board in world coordinates) space to the 
    //world coordinates space(kinect tracked body). This is used to position the player plane window
    protected Vector3 DepthToColor(CameraSpacePoint cameraPoint)
    {
        // The parent's half-scale defines the panel range that the colour pixels map into.
        float xF = this.transform.parent.localScale.x / 2;
        float yF = this.transform.parent.localScale.y / 2;

        var Point = _BodyManager.GetSensor().CoordinateMapper.MapCameraPointToColorSpace(cameraPoint);
        // Colour pixels from 0 to 1920 map to -xF to +xF, and from 0 to 1080 map to +yF to -yF,
        // because colour y grows downward.
        return new Vector3(Point.X * (xF / HALFKINECTCOLORWIDTH) - xF, Point.Y * (-yF / HALFKINECTCOLORHEIGHT) + yF, this.transform.parent.localPosition.z - this.transform.parent.localScale.z);
    }

    public static CameraSpacePoint Vector3ToCameraSpacePoint(Vector3 vector)
    {
        CameraSpacePoint csp = new CameraSpacePoint();
        csp.X = vector.x;
        csp.Y = vector.y;
        csp.Z = vector.z;
        return csp;
    }

    public static Vector3 CameraSpacePointToVector3(CameraSpacePoint csp)
    {
        return new Vector3(csp.X, csp.Y, csp.Z);
    }
}
