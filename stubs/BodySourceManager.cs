// Plain stand-in for the Kinect package's BodySourceManager script: it hands on the default sensor
// and the bodies that the sensor holds.
using UnityEngine;
using Windows.Kinect;

public class BodySourceManager : MonoBehaviour
{
    public KinectSensor GetSensor() { return KinectSensor.GetDefault(); }

    public Body[] GetData() { return GetSensor().Bodies.ToArray(); }
}
