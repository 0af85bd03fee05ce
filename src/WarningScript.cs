/*
 * Shows or hides a distance warning from the body's scaled SpineMid depth, setting the canvas
 * renderer's alpha to full or zero and changing the message to match.
 */
using UnityEngine;
using Windows.Kinect;
using UnityEngine.UI;


public class WarningScript : BaseShapeScript {


    private Text message;
    private Image image;
    private CanvasRenderer rend;

    private float color;

    // Use this for initialization
    void Awake () {
        
        message = this.gameObject.GetComponentInChildren<Text>();
        image = this.gameObject.GetComponent<Image>();
        rend = this.gameObject.GetComponent<CanvasRenderer>();
        // Starts hidden until a refresh finds the body out of range.
        rend.SetAlpha(0);
    }

    protected override void RefreshShapeObject(Body body, GameObject _body, float scaleCoord)
    {
        Joint spineMid = body.Joints[JointType.SpineMid];
        Vector3 spineMidP = new Vector3(spineMid.Position.X * scaleCoord, spineMid.Position.Y * scaleCoord, spineMid.Position.Z * scaleCoord);
        // Depth is in scaled units: Z 1.5 with scaleCoord 100 gives 150, below 170, so too close;
        // depths from 170 to 300 inclusive hide the warning.
        if (spineMidP.z < 170 )
        {
            rend.SetAlpha(1);
            message.text = "Too close! Step back";
        }
        else if (spineMidP.z > 300)
        {
            rend.SetAlpha(1);
            message.text = "Too far! Step forward";
        }
        else
        {
            rend.SetAlpha(0);
            message.text = string.Empty;
        }
    }
}
