// Plain stand-in for Unity's UI components (UnityEngine.UI): only the members that the scripts, the
// example and the tests call. Unity itself does not run here.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text { get; set; }
        public Color color { get; set; }
    }

    public class Image : Component
    {
        public Sprite sprite { get; set; }
    }
}
