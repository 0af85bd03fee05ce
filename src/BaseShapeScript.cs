using UnityEngine;
using Windows.Kinect;
using System; // for Exception 

/*
 * BaseShapeScript.cs
 * 
 * This script is different from all the others as it is attached to the empty body manager
 * object outside of the scene manager. This is because this script sets up a few very important 
 * objects that are necessary for the rest of the application to use, i.e. calculating X.   
 * 
 */
public class BaseShapeScript : MonoBehaviour
{
    //the source manager for the kinect
    public GameObject BodySourceManager;
    //the setup script
    public BodyInitialize Child;

    // these global variables were made global rather than local to increase performance
    // and reduce the creation of new objects. 
    private GameObject shape;
    /// <summary>
    /// Null until the first tracked body gets an object from CreateBodyObject; destroyed again
    /// whenever a frame has no tracked body.
    /// </summary>
    private GameObject _body;
    private bool bodyFound;
    private Vector2 near;
    private Vector2 far;
    /// <summary>
    /// Zero means no body is followed yet. The next tracked body in the frame is then adopted, and
    /// resetBody or a frame with no tracked body sets this back to zero.
    /// </summary>
    private UInt64 trackingBod = 0;

    //these are protected so that the other scripts that inherit these variables do not
    //have to create a new object or instance to use them.
    //this class should not be instantiated on its own anyways so the variables will stay within their classes. 
    protected BodySourceManager _BodyManager;
    /// <summary>
    /// These are declared for subclasses and never assigned in this class.
    /// </summary>
    protected float X_Scale; // X initial size multiplied by this value to scale it
    protected float Y_Scale;
    protected float Z_Scale;
    //this array will hold the near and far coordinates returned after calibration.
    private Vector2[] _nearFar;
    //This variable dictates the size of the shape being rendered in the game. Used for
    //scaling objects.
    private float scaleCoord = 100;
    //coordinates for the game floor, used for positioning objects.
    private float gameFloor = -60;
    //these were used for smoothing functions for the shapes
    public int numFrames = 5;

    // simple getter methods for the global body variables in the tracking loop
    public ulong getTrackingBod() { return trackingBod; }
    public GameObject getBody() {return _body;}
    public float getScale() { return scaleCoord; }

    //this is the main tracking loop in the scene. All of the logic for tracking gets called from
    //this part of the script, which is inherited by other scripts. 
    void FixedUpdate()
    {
        // if shape is created and a person leaves the scene it will set this boolean to false,
        // if a person is in the scene and the shape is being rendered it will set the boolean to
        // true, which can be checked outside this loop.
        bodyFound = false;
        // Any missing source, manager or data skips the whole frame, so bodyFound stays false. The
        // loop's end-of-frame Destroy is skipped too, and the last body object survives.
        if (BodySourceManager == null)
        {
            return;
        }

        _BodyManager = BodySourceManager.GetComponent<BodySourceManager>();
        if (_BodyManager == null)
        {
            return;
        }
        //getData returns an array of kinect bodies which contain joints
        Body[] data = _BodyManager.GetData();
        if (data == null)
        {
            return;
        }
        //main loop for this script. Detects the bodies and renders the shape onto them
        foreach (var body in data)
        {
            //null check
            if (body == null)
            {
                continue;
            }
            //if the body is tracked, run shape rendering code
            if (body.IsTracked)
            {
                // Only the first tracked body is adopted here. A body with another id reaches the
                // !bodyFound branch below instead.
                if (trackingBod == 0) // when config script finishes, refreshes global tracking body
                {
                    trackingBod = body.TrackingId;
                    _body = CreateBodyObject(body, trackingBod);
                }
                //if new body is not found, dispose of old and create empty placeholder body objects
                //to avoid errors.
                if (body.TrackingId == trackingBod)
                {
                    RefreshMethods(body, _body, scaleCoord);
                    bodyFound = true;
                }

                // A tracked body that is not the followed one replaces it only when the followed
                // body is missing from this frame's data, wherever the stranger stands in the array.
                if (!bodyFound && !Array.Exists(data, b => b != null && b.IsTracked && b.TrackingId == trackingBod))
                {
                    Destroy(_body);
                    trackingBod = body.TrackingId;
                    _body = CreateBodyObject(body, trackingBod);
                    RefreshMethods(body, _body, scaleCoord);
                    bodyFound = true;
                }

            }
        }
        //if no body is found destroy the tracking objects, could be deleted for performance.
        if (!bodyFound)
        {
            // Destroy on a null _body is ignored by Unity, so frames with no tracked body do no
            // harm. Clearing the id lets the next tracked body, the same person too, get a new
            // object instead of the destroyed one.
            Destroy(_body);
            trackingBod = 0;
        }
    }
    //this method groups the methods that have to do with tracking together into one object
    //which runs in the main loop
    private void RefreshMethods(Body body, GameObject _body, float scaleCoord)
    {
        // The rotation is worked out once, before the shape methods run, so both overloads get the
        // same torso rotation for this frame.
        Quaternion torRot = Quaternion.Euler(TorsoRotation(body));
        RefreshShapeObject(body, _body, scaleCoord); 
        RefreshShapeObject(body, _body, scaleCoord, torRot); 
    }

    //when config script destroys itself, it calls this method to destroy the existing
    //shape object (which was created within the config), which is named the same as the shapes
    //that appear in the game. This will cause errors because of repetition for the XML parser because
    //it will create a shape object that has already been created within the config script. This removes 
    //the tracking body so that it can be destroyed at the start of the main loop.
    public void resetBody()
    {
        // Clearing the id makes the next FixedUpdate adopt the first tracked body again. That
        // recreates the body object through this class's CreateBodyObject and reloads the
        // calibration. The old object goes first, so it is not found and given a second shape.
        Destroy(_body);
        trackingBod = 0;
    }

    //method to average the the coordinates of a joint's position, smooths movement
    //of objects in the kinect. Takes in an array of vectors with "numFrames" length, this
    //is the amount of vectors being averaged
    public Vector3 AvgLastFrames(Vector3 jointPos, Vector3[] frames)
    {
        // Number of slots averaged: from the first nonzero entry to the end of the array. If every
        // entry is zero, this stays 0 and the division below gives NaN.
        int arrayFrames = 0; //stores the amount of elements in the array thats not equal to Vector(0,0,0)
        if (frames == null) {
            return jointPos;
        }
        
        //puts the latest position at the head of the array (first element) while
        //shifting all previous values down. This is the core of an array that hold an 
        //arbitrary amount of coordinates that change every frame.
        Vector3 oldestPos = frames[frames.Length-1];
        frames[frames.Length-1] = jointPos;
        for (int i = 0; i <= frames.Length-3; i++)
        {
            frames[i] = frames[i+1];
        }

        frames[frames.Length - 2] = oldestPos;

        //flow of operation for average is taking a sum of all the values
        //and then dividing by the amount of elements in the array.
        //this splits the sum of all the elements by the amount of last coordinates
        //we want to average. Default is 5 frames

        //if an element in the array is empty, this will count how many values are non null
        for (int i = 0; i < frames.Length; i++)
        {
            // A zero slot counts as empty, so a real position at the exact origin is also treated
            // as empty.
            if (frames[i] != Vector3.zero)
            {
                arrayFrames = frames.Length - i;
                i = frames.Length; //exits so it only runs through this once
            }
        }
        
        //sum of all elements coordinates
        Vector3 avgSum = Vector3.zero;
        for (int i = 0; i < frames.Length; i++)
        {
            avgSum += frames[i];
        }

        // The sum over all slots equals the sum over filled slots, because empty slots are zero.
        // Example: [0,0,0,4,6] gives 10/2 = 5.
        return avgSum / arrayFrames;
    }

    //these virtual methods are overwritten by the other scripts in Assets to render
    //shapes. 
    virtual protected GameObject CreateBodyObject(Body body, ulong id)
    {
        //find the body, it should never be able to find two bodies with the same name
        //the find method will fail to give it multiple instances of a body. Used to set position
        //and rotation of all the children in the body object.
        if (GameObject.Find("Body:" + id) == null)
        {
            _body = new GameObject("Body:" + id);
        }
        else
        {
            _body = GameObject.Find("Body:" + id);
        }

        //unique method, inherited from scripts that extend this one
        GameObject childBody = CreateShape(body, _BodyManager.GetSensor());
        if (childBody != null)
        {
            //children of the body are used to set z-depth
            childBody.transform.parent = _body.transform;
        }
        //assigns the calibration values from BodyInitialize
        _nearFar = new Vector2[2];
        _nearFar[0] = BodyInitialize.nearVect;
        _nearFar[1] = BodyInitialize.farVect;

        return _body;
    }

    //these virtual methods are overwritten by the other scripts in Assets to render
    //shapes. 
    virtual protected GameObject CreateShape(Body body, KinectSensor sensor)
    {
        return null;
    }

    virtual protected void RefreshShapeObject(Body body, GameObject _body, float scaleCoord)
    {
    }

    virtual protected void RefreshShapeObject(Body body, GameObject _body, float scaleCoord, Quaternion torRot)
    {
    }

    //this virtual method converts from kinect coordinates to unity coordinates, which will translate
    //the users movements into the game world. Takes in the array of coordinates stored from averaging joint
    //position values and finds the avg.
    public Vector3 getBodyPoint(Body body, Joint joint, Vector3[] frames)
    {

        //translating functions ensure the game world coordinates line with the objects real life counterparts.
        float floorTrans = getFloorTrans(body); // translates joint y-position to game world y
        float heightTrans = getHeightTrans(body, joint); // translates joint z-depth to game world z
        // Kinect positions come in metres and are scaled by scaleCoord, 100. Example: 1.2 m
        // becomes 120 units, before the floor and height offsets are applied.
        var jointPoint = new Vector3(joint.Position.X * scaleCoord, joint.Position.Y * scaleCoord - floorTrans, joint.Position.Z * scaleCoord + heightTrans);
        // Smoothing changes the frames array the caller passes in.
        return AvgLastFrames(jointPoint, frames);
    }

    //this virtual method converts from kinect coordinates to unity coordinates, which will translate
    //the users movements into the game world. Overloaded implementation of getBodyPoint to not take frame array.
    public Vector3 getBodyPoint(Body body, Joint joint)
    {

        //translating functions ensure the game world coordinates line with the objects real life counterparts.
        float floorTrans = getFloorTrans(body); // translates joint y-position to game world y
        float heightTrans = getHeightTrans(body, joint); // translates joint z-depth to game world z
        var jointPoint = new Vector3(joint.Position.X * scaleCoord, joint.Position.Y * scaleCoord - floorTrans, joint.Position.Z * scaleCoord + heightTrans);
        return jointPoint;
    }

    //this method translates z-depth of the kinect joint positions to z-depth in game world. This also positions the objects to line 
    //up with other objects. If the translation is different for one of the shapes, the rest of the shapes will be above or below
    //in game world coordinates. 
    public float getHeightTrans(Body body, Joint joint)
    {
        //near and far are the values recieved from the near/far calibration.
        //This method is what makes the camera bounds setup process important, since without
        //it these translations would not work.
        near = _nearFar[0];
        far = _nearFar[1];

        //vector 2 finds width and height from far and near floor coordinates.
        Vector2 heightWidth = (far - near) * 2;

        //this puts the kinect floor coordinates into unity coordinates allowing it to find the midpoint of two different coordinates.
        Vector3 jointCoord = new Vector3(joint.Position.X * scaleCoord, joint.Position.Y * scaleCoord, joint.Position.Z * scaleCoord);
        // Lerp clamps its parameter to 0 to 1, so joints above the whole range use far and joints
        // below it use near. Example: joint y 40, gameFloor -60, |heightWidth| 200 gives t = 0.5.
        Vector2 middle = Vector2.Lerp(near, far, (jointCoord.y - gameFloor) / heightWidth.magnitude);
        
        // The result is the interpolated floor height measured relative to gameFloor.
        return middle.y - gameFloor;
    }

    //this method translates the y-position of the kinect shape into the game world. Since the game world positions
    //are different to the kinect room positions, this is necessary to render the object at the correct location in the
    //game world. This also positions the objects to line 
    //up with other objects.
    public float getFloorTrans(Body body)
    {
        //near and far are the values recieved from the near/far calibration.
        //This method is what makes the camera bounds setup process important, since without
        //it these translations would not work.
        near = _nearFar[0];
        far = _nearFar[1];

        //vector 2 finds width and height from far and near floor coordinates.
        Vector2 heightWidth = (far - near) * 2;
        // The spine base depth is what places the player between the near and far calibration
        // points.
        Joint spineBase = body.Joints[JointType.SpineBase];
        //this puts the kinect floor coordinates into unity coordinates allowing it to find the midpoint of two different coordinates.
        Vector3 jointCoord = new Vector3(spineBase.Position.X * scaleCoord, spineBase.Position.Y * scaleCoord, spineBase.Position.Z * scaleCoord);
        // t is the depth past the near spot divided by twice the span. Example: near.x 194, z 235,
        // magnitude about 165 gives t of about 0.25.
        Vector2 middle = Vector2.Lerp(near, far, (jointCoord.z - near.x) /heightWidth.magnitude);

        return middle.y - gameFloor;
    }

    //This method translates x-rotation and y-rotation of the shapes to the game object.
    //the y-rotation is calculated from the vector between one of the shoulders and the spine shoulder.
    //the x-rotation is calculated from the vector between the spine base and the head.
    private Vector3 TorsoRotation(Body body)
    {
        var shoulderRight = body.Joints[JointType.ShoulderRight];
        var shoulderLeft = body.Joints[JointType.ShoulderLeft];
        var spineShoulder = body.Joints[JointType.SpineShoulder];
        var head = body.Joints[JointType.Head];
        var spineBase = body.Joints[JointType.SpineBase];

        Vector3 shoulderRightJoint = getBodyPoint(body, shoulderRight);
        Vector3 shoulderLeftJoint = getBodyPoint(body, shoulderLeft);
        Vector3 spineShoulderJoint = getBodyPoint(body, spineShoulder);
        Vector3 headJoint = getBodyPoint(body, head);
        Vector3 spineBaseJoint = getBodyPoint(body, spineBase);

        //if you're turned right, calculate from the right shoulder and spine shoulder
        //otherwise calculate from the left shoulder and spine shoulder
        float A, B, C;
        int neg;
        // A right shoulder nearer the sensor than the spine shoulder selects the right side. The
        // sign flip below keeps the yaw consistent between the two sides.
        if (shoulderRight.Position.Z - spineShoulder.Position.Z < 0)
        {
            A = shoulderRightJoint.x - spineShoulderJoint.x;
            B = shoulderRightJoint.y - spineShoulderJoint.y;
            C = shoulderRightJoint.z - spineShoulderJoint.z;
            neg = 1;
        }
        else
        {
            A = shoulderLeftJoint.x - spineShoulderJoint.x;
            B = shoulderLeftJoint.y - spineShoulderJoint.y;
            C = shoulderLeftJoint.z - spineShoulderJoint.z;
            neg = -1;
        }

        //calculate angle rotation from vector (0, 0, 1)
        float angleInRadians = Mathf.Acos(C / Mathf.Sqrt(Mathf.Pow(A, 2) + Mathf.Pow(B, 2) + Mathf.Pow(C, 2)));
        float angleInDegY = ((angleInRadians * 180 / Mathf.PI) - 90)*neg;
        
        //calculate angle rotation from vector (0, 0, -1)
        A = headJoint.x - spineBaseJoint.x;
        B = headJoint.y - spineBaseJoint.y;
        C = headJoint.z - spineBaseJoint.z;

        // The angle is measured from -z, so an upright torso whose head lies level with the spine
        // base in depth gives 90 degrees.
        angleInRadians = Mathf.Acos((-C) / Mathf.Sqrt(Mathf.Pow(A, 2) + Mathf.Pow(B, 2) + Mathf.Pow(C, 2)));
        float angleInDegX = (angleInRadians * 180 / Mathf.PI);
        
        return new Vector3(angleInDegX, angleInDegY, 0);
    }

    //these methods are not used, but displays information about the Kinect tracking information
    //to the user, which is useful for testing.
    public void GetConfidence(Joint joint, GameObject shape)
    {
        // Accessing material makes a per-renderer material instance.
        Renderer SphereRenderer = shape.GetComponent<Renderer>();
        if (joint.TrackingState != TrackingState.Tracked)
        {
            SphereRenderer.material.SetColor("_Color", Color.red);
        }
        else
        {
            SphereRenderer.material.SetColor("_Color", Color.green);
        }

    }

    public void GetHandState(Boolean left, Body body, GameObject shape)
    {
        Renderer SphereRenderer = shape.GetComponent<Renderer>();

        if (left)
        {
            if (body.HandLeftState == HandState.Closed)
            {
                SphereRenderer.material.SetColor("_Color", Color.blue);
            }
            if (body.HandLeftState == HandState.Open)
            {
                SphereRenderer.material.SetColor("_Color", Color.yellow);
            }
            if (body.HandLeftState == HandState.Unknown)
            {
                SphereRenderer.material.SetColor("_Color", Color.red);
            }

        }
        if (!left)
        {
            if (body.HandRightState == HandState.Closed)
            {
                SphereRenderer.material.SetColor("_Color", Color.blue);
            }
            if (body.HandRightState == HandState.Open)
            {
                SphereRenderer.material.SetColor("_Color", Color.yellow);
            }
            if (body.HandRightState == HandState.Unknown)
            {
                SphereRenderer.material.SetColor("_Color", Color.red);
            }

        }

    }
}
