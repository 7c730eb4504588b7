// A stand-in for the Unity engine: scene objects, their components and the prefabs under Resources.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        public Transform transform = new Transform();
        public bool activeSelf { get; private set; } = true;
        internal readonly List<Component> components = new List<Component>();

        // A new object joins the scene, after every object made before it.
        public GameObject(string name) : this(name, true) {}

        internal GameObject(string name, bool in_scene)
        {
            this.name = name;
            if(in_scene) Engine.scene.Add(this);
        }

        public static GameObject Find(string name) => Engine.scene.Find(g => g.name == name);

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
    }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation = new Quaternion(0, 0, 0, 1);
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent;
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        // A copy of the original and of its components with their field values, put in the scene under parent.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name+"(Clone)");
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.parent = parent;
            foreach(Component component in original.components) copy.components.Add(component.CopyTo(copy));
            return copy;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute {}

    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // A prefab served under name: it stays out of the scene, so Find does not see it and it is never run.
        public static GameObject Prefab(string name) => prefabs[name] = new GameObject(name, false);

        public static GameObject Load(string path) => prefabs.GetValueOrDefault(path);
    }
}
