/*
 * Loads the Torso prefab and, on each refresh, centres it between the SpineBase and SpineShoulder
 * points, stretched by their distance and turned by the given rotation.
 */
using UnityEngine;
using Windows.Kinect;

public class Torso : BaseShapeScript {

    public float scaleX = 1.0f;
    public float scaleY = 1.0f;

    /// <summary>
    /// One buffer per joint, sized numFrames in Awake and handed to getBodyPoint for that joint.
    /// </summary>
    private Vector3[] framesP;
    private Vector3[] framesSS;

    void Awake()
    {

        framesP = new Vector3[numFrames];
        framesSS = new Vector3[numFrames];

    }

    protected override GameObject CreateShape(Body body, KinectSensor sensor)
    {

        GameObject torso = (GameObject)Instantiate(Resources.Load("Torso"));
        torso.name = "Torso";

        return torso;
    }

    protected override void RefreshShapeObject(Body body, GameObject _body, float scaleCoord, Quaternion torRot)
    {

        // Found by the name that CreateShape sets on the instance.
        Transform shapeObject = _body.transform.FindChild("Torso");

        Joint spine = body.Joints[JointType.SpineBase];
        Joint shoulders = body.Joints[JointType.SpineShoulder];

        Vector3 spineP = getBodyPoint(body, spine, framesP);
        Vector3 shouldersP = getBodyPoint(body, shoulders, framesSS);

        Vector3 spreadShape = spineP - shouldersP;
        float betweenJoints = spreadShape.magnitude;

        shapeObject.position = (shouldersP + spineP) * 0.5f;
        // Width and depth follow the joint distance, so a gap of 0.8 gives scale (0.2, scaleY/2,
        // 0.4).
        shapeObject.localScale = new Vector3(betweenJoints / 4.0f, scaleY/2, betweenJoints/2);

        shapeObject.localRotation = torRot;
    }
}
