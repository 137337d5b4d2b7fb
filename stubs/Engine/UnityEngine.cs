// Stand-in for the Unity engine's object model: a registry of live objects, game objects with
// their components, scenes, time, cursor and screen. The example host builds the level with it
// and drives its frames; nothing is rendered.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum CursorLockMode { None, Locked, Confined }

    public class Object : Il2CppObjectBase
    {
        internal static readonly List<Object> live = new List<Object>();

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public Object() { live.Add(this); }
        public Object(IntPtr pointer) : base(pointer) { }

        // The native handle is unique for each live object, so it serves as the instance id.
        public int GetInstanceID() { return (int)Pointer; }

        // Only game objects and their components live in a scene.
        internal virtual bool ActiveInLoadedScene { get { return false; } }

        internal Object Copy()
        {
            Object o = (Object)MemberwiseClone();
            o.Bind();
            live.Add(o);
            return o;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject;
            if (source == null) return original.Copy();
            // The clone goes into the active scene, keeping the source's active flag.
            GameObject clone = new GameObject(source.name + "(Clone)");
            clone.SetActive(source.activeSelf);
            clone.transform.position = position;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component copy = (Component)c.Copy();
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            return clone;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.FindAll(Resources.FindObjectsOfTypeAll<T>(), o => o.ActiveInLoadedScene);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        // A game object is made in the active scene; a prefab has the invalid default scene.
        public Scene scene { get; set; }
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            scene = SceneManager.GetActiveScene();
            transform = AddComponent<Transform>();
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal override bool ActiveInLoadedScene { get { return activeInHierarchy && scene.isLoaded; } }

        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in components)
            {
                T t = c as T;
                if (t != null) return t;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public Component() { }
        public Component(IntPtr pointer) : base(pointer) { }

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        internal override bool ActiveInLoadedScene { get { return gameObject != null && gameObject.ActiveInLoadedScene; } }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        public Behaviour() { }
        public Behaviour(IntPtr pointer) : base(pointer) { }
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) : base(pointer) { }
    }

    /// <summary>
    /// Positions are world positions; a parent only groups objects and carries their activity.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = new Vector3(0f, 0f, 1f);
        public Vector3 right { get { return Vector3.Cross(Vector3.up, forward).normalized; } }
        public Transform parent { get; set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                Camera[] cams = FindObjectsOfType<Camera>();
                return cams.Length > 0 ? cams[0] : null;
            }
        }

        /// <summary>
        /// A perspective ray through a screen pixel, counted from the bottom-left corner.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tanHalf = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float nx = (pos.x / Screen.width * 2f - 1f) * tanHalf * Screen.width / Screen.height;
            float ny = (pos.y / Screen.height * 2f - 1f) * tanHalf;
            Vector3 f = transform.forward.normalized;
            Vector3 r = transform.right;
            Vector3 u = Vector3.Cross(f, r);
            return new Ray(transform.position, f + r * nx + u * ny);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
    }

    /// <summary>
    /// Every collider is a sphere of the given radius around its object's position.
    /// </summary>
    public class Collider : Component
    {
        public float radius = 0.5f;

        public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in Object.live)
            {
                T t = o as T;
                if (t != null) found.Add(t);
            }
            return found.ToArray();
        }

        public static Il2CppReferenceArray<Object> FindObjectsOfTypeAll(Il2CppSystem.Type type)
        {
            return new Il2CppReferenceArray<Object>(Object.live.FindAll(type.Managed.IsInstanceOfType).ToArray());
        }
    }

    /// <summary>
    /// Set by the host as it runs frames.
    /// </summary>
    public static class Time
    {
        public static float time { get; set; }
        public static float unscaledTime { get; set; }
        public static float unscaledDeltaTime { get; set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class StandIn
    {
        /// <summary>
        /// Empties the engine: no objects, no scenes, and time, input and physics as at start.
        /// </summary>
        public static void Reset()
        {
            Object.live.Clear();
            Il2CppObjectBase.ClearNatives();
            SceneManager.scenes.Clear();
            Time.time = Time.unscaledTime = Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Event.current = null;
            GUI.drawn.Clear();
            InputSystem.Keyboard.current = new InputSystem.Keyboard();
            InputSystem.Mouse.current = new InputSystem.Mouse();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int handle;

        internal Scene(int handle, string name)
        {
            this.handle = handle;
            this.name = name;
        }

        public string name { get; }
        // Scenes are never unloaded here, so every valid scene is loaded.
        public bool isLoaded { get { return handle != 0; } }

        public bool IsValid() { return handle != 0; }
    }

    public static class SceneManager
    {
        internal static readonly List<Scene> scenes = new List<Scene>();

        public static int sceneCount { get { return scenes.Count; } }

        // The first scene made stays the active one.
        public static Scene GetActiveScene() { return scenes.Count > 0 ? scenes[0] : default(Scene); }
        public static Scene GetSceneAt(int index) { return scenes[index]; }

        public static Scene CreateScene(string sceneName)
        {
            Scene s = new Scene(scenes.Count + 1, sceneName);
            scenes.Add(s);
            return s;
        }
    }
}
