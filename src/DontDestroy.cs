using UnityEngine;
//sets a game object to never be destroyed even as
//the scene changes
public class DontDestroy : MonoBehaviour
{
    private void Awake()
    {
        // Keeps this object when the scene is replaced. Being in the start scene again would
        // create a second copy.
        DontDestroyOnLoad(gameObject);
    }
}
