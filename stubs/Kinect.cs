// Plain stand-in for the Kinect v2 SDK (Windows.Kinect): a sensor that holds the bodies that the
// example's play script or a test puts in front of it. No Kinect runs here.
using System.Collections.Generic;

namespace Windows.Kinect
{
    public enum JointType
    {
        SpineBase = 0,
        SpineMid = 1,
        Head = 3,
        ShoulderLeft = 4,
        HandLeft = 7,
        ShoulderRight = 8,
        HandRight = 11,
        FootLeft = 15,
        FootRight = 19,
        SpineShoulder = 20,
    }

    public enum TrackingState
    {
        NotTracked = 0,
        Tracked = 2,
    }

    public enum HandState
    {
        Unknown = 0,
        Open = 2,
        Closed = 3,
    }

    // Metres: x right, y up, z away from the sensor.
    public struct CameraSpacePoint
    {
        public float X, Y, Z;
    }

    // Pixels of the colour image.
    public struct ColorSpacePoint
    {
        public float X, Y;
    }

    public struct Joint
    {
        public CameraSpacePoint Position;
        public TrackingState TrackingState;
    }

    public class Body
    {
        public bool IsTracked { get; set; }
        public ulong TrackingId { get; set; }
        public Dictionary<JointType, Joint> Joints { get; } = new Dictionary<JointType, Joint>();
        public HandState HandLeftState { get; set; }
        public HandState HandRightState { get; set; }
    }

    public class CoordinateMapper
    {
        // Projects onto the 1920x1080 colour image as the Kinect v2 colour camera does.
        public ColorSpacePoint MapCameraPointToColorSpace(CameraSpacePoint point)
        {
            return new ColorSpacePoint { X = 1081.37f * point.X / point.Z + 959.5f, Y = 539.5f - 1081.37f * point.Y / point.Z };
        }
    }

    public class KinectSensor
    {
        static readonly KinectSensor sensor = new KinectSensor();

        public static KinectSensor GetDefault() { return sensor; }

        public CoordinateMapper CoordinateMapper { get; } = new CoordinateMapper();

        // The people in front of the sensor now, in the order they came.
        public List<Body> Bodies { get; } = new List<Body>();
    }
}
