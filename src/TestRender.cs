/*
 * An empty Unity component that declares no fields and no behaviour.
 */
using UnityEngine;

public class TestRender : MonoBehaviour {
}
