using UnityEngine;
using Windows.Kinect;
using UnityEngine.UI;
using System;

/*
 * ControlEqnShapes.cs
 * 
 * Inherits many methods from base shape class. The ControlEqn game is the first part of gameplay.
 * The users can control the slice of the shape to be revolved to create a volume by pressing the buttons
 * on the UI canvas. This calls the child method pickSlice that updayes the global slice index tracking
 * the shape. Pressing the equation buttons call pickEqn which updates the view shown to the user.
 * 
 * Overridden methods just renders the object onto the user and scales, rotates, and
 * positions the object based off of their movement as is the case with all the shapes.
 */
public class ControlEqnShapes : BaseShapeScript
{

    public GameObject sliceCheck;
    public GameObject baseIcon;
    public GameObject sliceIcon;
    public Sprite uninitialized;
    public GameObject equation;
    public Sprite empty;

    private string[] mySlice = { "square", "circle", "semicircle", "right", "isosceles" };
    private GameObject slices;
    private GameObject myDisc;
    private GameObject midSlice;
    private GameObject childShape;
    private Vector3[] frames;
    private bool close, open, isSliced, extract, reset;
    private float yPos;
    private int countOpen, countClose;

    private int myEquationChoice;
    private int mySliceChoice;

    //sets up the initial number of frames to smooth the object being dragged by the user
    void Awake()
    {
        // The smoothing buffer is made here because CreateShape and RefreshShapeObject need it
        // before any body shows up.
        frames = new Vector3[numFrames];
        midSlice = new GameObject("midSliceOrphan");
    }

    //called in overriden method of base class to initiate the creation of the tracked object
    //sets up the necessary variables to an initial value, does not need to update
    override protected GameObject CreateShape(Body body, KinectSensor sensor)
    {
        slices = new GameObject("slices");
        childShape = new GameObject("childShape");

        // Range with int bounds excludes the maximum, so equation 2 and slice indices 4 are never
        // picked at random.
        myEquationChoice = UnityEngine.Random.Range(0, 2);
        mySliceChoice = UnityEngine.Random.Range(0, 4);

        return renderShapeObject();

    }

    //this method is called whenever trying to refresh the shape object due to change in the attributes
    //of said shape. Range of x-coords is limited to center y-axis and only -3 to 3. This function also
    //has a few optimizations for iteration speed. One is that if the shape is solid it only generates the
    //slices needed for the equation, the rest are null and do not need to be iterated through.
    GameObject renderShapeObject()
    {
        float xRot = 0f, yRot = 0f, zRot = 90f, yScale = 0;
        // x is rounded to hundredths every step, so float drift cannot knock x off exact 0 or the
        // quarter steps. This gives 120 positions from -3 to 2.95.
        for (float x = -3; x < 3; x += .05f) // .05 == increment notch size for the shape slices
        {
            x *= 100;
            x = Mathf.Round(x);
            x /= 100;

            // Sliced mode keeps only positions that are multiples of 0.25, which is 24 discs.
            // Solid mode keeps all of them.
            if (x % .25 == 0 || !isSliced)
            {
                switch (myEquationChoice)
                {
                    case 0:
                        // Example: at x = -3, sqrt(0) gives a radius of 0, and at x = 1, 1.5*2 =
                        // 3.
                        yScale = 1.5f * Mathf.Sqrt(x + 3);
                        break;
                    case 1:
                        // A semicircle of radius 3, zero at x = -3.
                        yScale = Mathf.Sqrt(9 - Mathf.Pow(x, 2));
                        break;
                    case 2:
                        yScale = 2 - (Mathf.Sin(x));
                        break;
                    default:
                        yScale = x;
                        break;
                }

                // A prefab named after the slice must exist in Resources.
                myDisc = (GameObject)Instantiate(Resources.Load(mySlice[mySliceChoice]));

                // setMaterial works on myDisc, so it has to run after the Instantiate.
                setMaterial(isSliced);
                myDisc.transform.localScale = new Vector3(yScale, 3f, yScale);

                // Rounding lets the disc at exactly 0 be found by name for extractSlice.
                if (x == 0f)  // x == 0 means slice is a middle slice
                    myDisc.name = "midSlice"; // identifies this slice for extractSlice

                myDisc.transform.position = new Vector3(x, 0f, 0f);
                myDisc.transform.rotation = Quaternion.Euler(xRot, yRot, zRot);
                myDisc.transform.parent = slices.transform;
            }
        }
        //attaches the slices to a global object and then to the child shape based on the tracked body
        //so the object can be positioned and moved about the game space -- it's necessary to attach  
        //two dynamic gameobjects together so that one can be set to a different position without affecting 
        //the object in the game (i.e slice extraction)
        slices.transform.localScale = childShape.transform.localScale;
        slices.transform.position = childShape.transform.position;
        slices.transform.rotation = childShape.transform.rotation;
        slices.transform.parent = childShape.transform;

        return childShape;
    }

    //this method is for when the user presses the make a 3-d shape button, it refreshes the render to change
    //the way the object is being rendered to the user.
    public void sliceObject()
    {
        if (childShape != null)
        {
            // Toggling first makes the rebuild below use the new mode.
            isSliced = !isSliced;
            childShape = refreshRender();
            if (isSliced)
            {
                sliceCheck.SetActive(true);
            }
            else
            {
                sliceCheck.SetActive(false);
            }
        }
    }

    //this method picks a slice and then refreshes the render if there is a body within frame to see the change
    //in the interface
    public void pickSlice(int sliceChoice)
    {
        mySliceChoice = sliceChoice;
        if (childShape != null)
            childShape = refreshRender();
    }

    //this method picks an equation and then refreshes the render if there is a body within frame to see the change
    //in the interface
    public void pickEqn(int eqnChoice)
    {
        myEquationChoice = eqnChoice;
        if (childShape != null)
            childShape = refreshRender();
    }

    //this method picks a random slice and equation, both values must be updated so that the score and the xml parser
    //can access the most up to date information about the shape currently being rendered. There can only be one shape being rendered.
    public void pickRandom()
    {
        myEquationChoice = UnityEngine.Random.Range(0, 2);
        mySliceChoice = UnityEngine.Random.Range(0, 4);
        if (childShape != null)
            childShape = refreshRender();
    }

    //this method simply extracts the 0-index slice in the device so the user can more clearly identify the middle slice
    //of the shape as it is being rotated by this code
    public void extractSlice()
    {
        // Once taken out, "midSlice" no longer hangs under slices until the next render.
        if (childShape != null && slices.transform.FindChild("midSlice") != null)
        {
            extract = true;
            // Detaching it lets it move independently of the held shape.
            midSlice = slices.transform.FindChild("midSlice").gameObject;
            midSlice.transform.position = childShape.transform.position;
            midSlice.transform.parent = null;
        }
    }
    /* this method sets the material based off of whether the object is being sliced or being rendered as one solid unit. If it is
     * a solid unit it sets the material to be opaque like glass.
     */
    public void setMaterial(Boolean isSliced)
    {
        if (!isSliced)
        {
            myDisc.GetComponent<Renderer>().material = (Material)Resources.Load("Glass Opaque");
        }
        else
        {
            myDisc.GetComponent<Renderer>().material = (Material)Resources.Load("Glass 1");
        }
    }

    //this method refreshes the game object in the inspector by deleting the existing game object and then recalling the renderShapeObject method  
    //NOTE: this will not delete the existing game object not being used by the UI, so whichever child/parent game object was used to make the most recent render
    //must be deleted outside the render method
    GameObject refreshRender()
    {
        // The old midSlice is destroyed too, since an extracted one no longer hangs under slices.
        Destroy(slices);
        Destroy(midSlice);
        midSlice = new GameObject("midSliceOrphan");
        slices = new GameObject("slices");
        return renderShapeObject();
    }

    //this method rotates and positions the object based on the user's arm length, angle from their x-y hand to the shoulder, and 
    //their own tracking movements. Overrides the original function that takes just two parameters, leaving the others to be default values
    override protected void RefreshShapeObject(Body body, GameObject _body, float scaleCoord)
    {
        // Null when the body object does not contain childShape.
        Transform shape = _body.transform.FindChild("childShape"); // the attached parent contains the spacial information, so it should be manipulated
        Joint handLeft = body.Joints[JointType.HandLeft];
        Joint handRight = body.Joints[JointType.HandRight];

        Vector3 handLeftPoint = getBodyPoint(body, handLeft);
        Vector3 handRightPoint = getBodyPoint(body, handRight);
        // The offset of -20 sets the shape 20 cm toward the camera from the midpoint between the
        // hands.
        Vector3 middlePoint = (handLeftPoint + handRightPoint) / 2 + new Vector3(0, 0, -20);

        shape.position = AvgLastFrames(middlePoint, frames); // averages the avg position to smooth it out
        // Example: hands 100 units apart gives 100/25*4 = 16.
        float size = ((handLeftPoint - handRightPoint).magnitude / 25) * 4; // calculates the scale of the body based on distance from both hands
        shape.localScale = new Vector3(size, size, size);
        // Yaw follows the depth difference between the hands, 1.7 degrees per unit; the x and z
        // angles are kept.
        shape.localRotation = Quaternion.Euler(new Vector3(shape.localRotation.eulerAngles.x, 1.7f * (handLeftPoint.z - handRightPoint.z), shape.localRotation.eulerAngles.z)); //z rotation gets set by xml parser elsewhere

        //the code below dictates the tilt of the object when the person is carrying or folding the object, for use on subsequent slice extraction GUI
        if (body.HandRightState == HandState.Closed && body.HandLeftState == HandState.Closed)
        {
            if (!close)
            {
                countClose++;
                // Both fists closed for 5 frames locks the reference height for pitch. It fires
                // only once, while close is false.
                if (countClose == 5)
                {
                    yPos = (handLeftPoint.y + handRightPoint.y) / 2;
                    close = true;
                }
            }
            countOpen = 0;
        }

        if (close)
        {
            // Pitch is three times the change in hand height since the grip locked.
            shape.localRotation = Quaternion.Euler(new Vector3(((handLeftPoint.y + handRightPoint.y) / 2 - yPos) * 3, 1.7f * (handLeftPoint.z - handRightPoint.z), shape.localRotation.eulerAngles.z));
        }

        if (body.HandRightState != HandState.Closed && body.HandLeftState != HandState.Closed)
        {
            countOpen++;
            // The grip is released after 30 frames with both hands open. Frames with one hand
            // closed are not counted.
            if (countOpen == 30)
            {
                close = false;
                countOpen = 0;
                countClose = 0;
            }
        }

        if (extract)
        {
            transMidSlice();
        }
    }

    //simple method to animate the middle slice so the sample shape shows which slice is the fold line on the object.
    void transMidSlice()
    {
        // The slice rises to y 80, then slides to x 110, then spins in place. Each motion is 100
        // units per second.
        if (midSlice.transform.position.y < 80f)
        {
            midSlice.transform.position += new Vector3(0, Time.deltaTime * 100, 0);
        }
        else if (midSlice.transform.position.x < 110f)
        {
            midSlice.transform.position += new Vector3(Time.deltaTime * 100, 0, 0);
        }
        else
        {
            midSlice.transform.RotateAround(Vector3.up, Time.deltaTime * 2.4f);
        }
    }

    //removes the label and slice icons in the GUI to indicate to the user that the object being rendered is not being 
    //tracked, i.e the object has been deleted due to lack of a tracking body.
    void Update()
    {
        // A null slices field means the shape was destroyed with the body. The icons reset once,
        // and the reset flag stops this from repeating every frame. An extracted slice goes too,
        // and with it the animation.
        if (slices == null)
        {
            Destroy(midSlice);
            extract = false;
            if (!reset)
            {
                baseIcon.GetComponent<Image>().sprite = uninitialized;
                sliceIcon.GetComponent<Image>().sprite = uninitialized;
                baseIcon.GetComponentInChildren<Text>().text = "???";
                sliceIcon.GetComponentInChildren<Text>().text = "???";
                equation.GetComponent<Image>().sprite = empty;
                reset = true;
            }

        }
        else
        {
            reset = false;
        }


    }

}
