// A stand-in for the Unity engine: the frame loop and the keyboard.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly List<GameObject> scene = new List<GameObject>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        const float fixed_step = 0.02f;

        // Empties the scene, the prefabs and the keys, for a new play.
        public static void Clear()
        {
            scene.Clear();
            started.Clear();
            Resources.prefabs.Clear();
            Input.keys.Clear();
        }

        // One frame: Start for each behaviour not started yet, Update on active objects in the order they
        // were made, then the physics step, which moves each Rigidbody by its velocity (no gravity).
        public static void Step()
        {
            // By index, so that objects made by a Start are started in the same frame.
            for(int i=0; i<scene.Count; i++){
                if(!scene[i].activeSelf) continue;
                foreach(Component c in scene[i].components.ToArray()){
                    if(c is MonoBehaviour && started.Add(c)) Call(c, "Start");
                }
            }
            foreach(GameObject g in scene.ToArray()){
                if(!g.activeSelf) continue;
                foreach(Component c in g.components.ToArray()){
                    if(started.Contains(c)) Call(c, "Update");
                }
            }
            foreach(GameObject g in scene){
                Rigidbody rb = g.GetComponent<Rigidbody>();
                if(g.activeSelf && rb != null) g.transform.position += rb.velocity*fixed_step;
            }
            Input.keys.Clear();
        }

        static void Call(Component c, string method) =>
            c.GetType().GetMethod(method, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic)?.Invoke(c, null);
    }

    public enum KeyCode { A, C, I, Alpha2, Alpha3 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        // The key is down on the next frame only.
        public static void PressKey(KeyCode key) => keys.Add(key);

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }
}
