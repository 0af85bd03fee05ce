// Plain stand-in for Unity's objects (UnityEngine): only the members that the scripts, the example
// and the tests call. Unity itself does not run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = (object)a == null || a.destroyed;
            bool bGone = (object)b == null || b.destroyed;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return base.Equals(other); }

        public override int GetHashCode() { return base.GetHashCode(); }

        // A GameObject takes its children with it and leaves the scene; null or a destroyed one is ignored.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject && !gameObject.destroyed)
            {
                gameObject.transform.parent = null;
                gameObject.Kill();
            }
        }

        // A copy of a loaded prefab in the scene, with its components copied.
        public static Object Instantiate(Object original)
        {
            var prefab = (GameObject)original;
            var copy = new GameObject(prefab.name + "(Clone)");
            foreach (var component in prefab.components.Where(c => !(c is Transform)))
                copy.Add(component.Copy());
            return copy;
        }

        public static void DontDestroyOnLoad(Object target) { ((GameObject)target).keepOnLoad = true; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        readonly Transform ownTransform;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            ownTransform = Add(new Transform());
            if (inScene)
                Engine.objects.Add(this);
        }

        // As in Unity, a destroyed object's transform can no longer be reached.
        public Transform transform
        {
            get
            {
                if (destroyed)
                    throw new InvalidOperationException("GameObject " + name + " was destroyed and is still used");
                return ownTransform;
            }
        }
        public bool activeSelf { get; private set; } = true;

        // A live object of the scene by name.
        public static GameObject Find(string name) { return Engine.objects.FirstOrDefault(o => o.name == name); }

        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new() { return Add(new T()); }

        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

        // The object itself first, then its children in order, each with its own children.
        public T GetComponentInChildren<T>() where T : Component
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform)
                if (found == null)
                    found = child.gameObject.GetComponentInChildren<T>();
            return found;
        }

        internal T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                Engine.behaviours.Add(behaviour);
            return component;
        }

        internal void Kill()
        {
            destroyed = true;
            components.ForEach(c => c.destroyed = true);
            foreach (Transform child in ownTransform)
                child.gameObject.Kill();
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        internal Component Copy() { return (Component)MemberwiseClone(); }
    }

    // Plain: each object keeps its own position, rotation and scale; parents do not compose them, so
    // the local and the world values are the same.
    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Vector3 localPosition { get { return position; } }
        public Quaternion localRotation { get { return rotation; } set { rotation = value; } }
        public int childCount { get { return children.Count; } }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        // Direct children only.
        public Transform FindChild(string name) { return children.FirstOrDefault(c => c.gameObject.name == name); }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        // The old overload: turns the object's own rotation about a world axis by an angle in radians; it does not move.
        public void RotateAround(Vector3 axis, float angle)
        {
            rotation = Quaternion.AngleAxis(angle * 180 / Mathf.PI, axis) * rotation;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, started;

        public void StartCoroutine(IEnumerator routine) { Engine.StartCoroutine(this, routine); }
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        internal Material(string name) { this.name = name; }

        public void SetColor(string property, Color color) { colors[property] = color; }

        public Color GetColor(string property) { return colors[property]; }
    }

    public class Sprite : Object
    {
    }

    public class RectTransform : Component
    {
        public Vector3 anchoredPosition3D { get; set; }
    }

    public class CanvasRenderer : Component
    {
        float alpha = 1;

        public void SetAlpha(float value) { alpha = value; }

        public float GetAlpha() { return alpha; }
    }

    public static class Resources
    {
        // Reads the blank placeholders in Resources/ beside the program: NAME.prefab gives a prefab
        // outside the scene with a Renderer, NAME.mat a Material; a missing name gives null.
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(file + ".mat"))
                return new Material(path);
            if (!File.Exists(file + ".prefab"))
                return null;
            var prefab = new GameObject(path, false);
            prefab.AddComponent<Renderer>();
            return prefab;
        }
    }
}
