/*
 * Builds a row of cross-section pieces along the x axis, each sized by a chosen equation, under
 * one parent object. Each frame, Update places and turns that parent from the public fields, then
 * lifts the piece at x = 0 to height 40 and spins it. Update relies on the objects Start creates.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestShape: MonoBehaviour
{
	public int myEquationChoice;
	public int mySliceChoice;
	public float xTrans;
	public float yTrans;
	public float zTrans;
	public float xRot;
	public float yRot;
	public float zRot;
	GameObject slices;
	GameObject myDisc;
	GameObject midSlice;
	bool close;
	bool open;
	float yPos;
	int countOpen;
	int countClose;
	bool isSliced = true;
	string[] mySlice = {"circle","square","semicircle","isosceles","right"};

	// Use this for initialization
	void Start ()
	{
		float xAxis = 0f;
		float yAxis = 0f;
		float zAxis = 0f;

		int baseMin = -3;
		int baseMax = 3;

		if (mySliceChoice >= 3) {
			xAxis = 0f;
			yAxis = 0f;
			zAxis = 90f;
		} else if (mySliceChoice < 3) {
			xAxis = 0f;
			yAxis = 0f;
			zAxis = 90f;
		}




		slices = new GameObject ("slices");
		float sliceSize = 0;
		// Integer division: (3 + -3) / 2 gives 0, so the middle piece is the one at x = 0.
		float medMax = (baseMax + baseMin) / 2;


		for (float i = baseMin; i < baseMax; i += .05f) {
			// Rounding to two decimals removes drift from the repeated 0.05 steps, so the 0.25
			// test and the x = 0 match succeed.
			i *= 100;
			i = Mathf.Round (i);
			i = i / 100;
			// With isSliced true, only multiples of 0.25 from -3 to 2.75 make pieces, 24 in all.
			if(i%.25==0||!isSliced) {
				switch (myEquationChoice) {
				case 0:
					// For example, i = 1 gives 1.5 * 2 = 3, so the x and z scale become 2.1.
					sliceSize = 1.5f * Mathf.Sqrt (i + 3);
					break;
				case 1:
					sliceSize = (4 - Mathf.Sin (i));
					break;
				case 2:
					sliceSize = (-Mathf.Sqrt (9f - Mathf.Pow (i, 2)));
					break;
				default:
					sliceSize = (i);
					break;
				}

				myDisc = (GameObject)Instantiate (Resources.Load (mySlice [mySliceChoice]));
				Material glassopacity = (Material)Resources.Load ("Glass Opaque");

				myDisc.GetComponent<Renderer> ().material = glassopacity;

				myDisc.transform.localScale = new Vector3 (.7f * sliceSize, 1f, .7f * sliceSize);
				if (i == medMax) {
					midSlice = myDisc;
				}
				myDisc.transform.position = new Vector3 (i, 0, 0);
				myDisc.transform.rotation = Quaternion.Euler (xAxis, yAxis, zAxis);
				myDisc.transform.parent = slices.transform;
			}
		}
		// The parent scale grows from 1 to 4 on each axis, and the middle piece's y scale grows
		// from 1 to 6.
		slices.transform.localScale += new Vector3 (3f, 3f, 3f);
		midSlice.transform.localScale += new Vector3 (0f, 5f, 0f);
	}
	
	// Update is called once per frame
	void Update ()
	{
		slices.transform.position = new Vector3 (xTrans, yTrans, zTrans);
		slices.transform.rotation = Quaternion.Euler (new Vector3(xRot,yRot,zRot));
		if (midSlice.transform.position.y < 40) {
			midSlice.transform.position += new Vector3 (0, Time.deltaTime * 20, 0);
		} else {
			midSlice.transform.RotateAround (Vector3.up, Time.deltaTime * 2.4f);
		}
	}
}
