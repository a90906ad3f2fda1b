// Stand-in for the Unity engine: objects, game objects, components, transforms and the UI parts
// that the plug-in uses. Nothing is rendered; every game object carries a RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        static Object Alive(Object o) => o is null || o.destroyed ? null : o;

        // Copies the original's whole game object, its components and children, under parent.
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            GameObject copy = Copy(original.gameObject, parent);
            return (T)copy.components[original.gameObject.components.IndexOf(original)];
        }

        static GameObject Copy(GameObject source, Transform parent)
        {
            var go = (GameObject)source.MemberwiseClone();
            // Components are shallow copies, so reference fields such as a button's onClick still
            // point at the original's objects, and Awake is not called. Unity instead duplicates
            // serialized fields and calls Awake on active copies.
            go.components = source.components.Select(c => (Component)c.MemberwiseClone()).ToList();
            go.components.ForEach(c => c.gameObject = go);
            go.transform.children = new List<Transform>();
            go.transform.SetParent(parent);
            foreach (Transform child in source.transform) Copy(child.gameObject, go.transform);
            return go;
        }

        /// <summary>
        /// This takes effect immediately, while Unity waits until the end of the current frame to
        /// destroy the object.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is Component c) c.gameObject.components.Remove(c);
            if (!(obj is GameObject go)) return;
            go.transform.SetParent(null);
            foreach (Component part in go.GetComponentsInChildren<Component>(true))
                part.destroyed = part.gameObject.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name) { this.name = name; AddComponent<RectTransform>(); }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { active = value; }

        // Calls the new component's Awake, as the engine does.
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) found.AddRange(components.OfType<T>());
            foreach (Transform child in transform) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Transform parent { get; private set; }
        /// <summary>
        /// This only adds up local positions, while Unity also applies the parents' rotation and
        /// scale.
        /// </summary>
        public Vector3 position => parent is null ? localPosition : parent.position + localPosition;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, sizeDelta;
        /// <summary>
        /// The size always equals sizeDelta here, while in Unity that holds only when the anchors
        /// coincide.
        /// </summary>
        public Rect rect => new Rect { size = sizeDelta };
    }

    public struct Rect { public Vector2 size; }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public static class Mathf
    {
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public enum KeyCode { None = 0, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public static class Input
    {
        // The key that the host marks as pressed in the current frame.
        public static KeyCode keyDownThisFrame;
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyDownThisFrame;
    }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        /// <summary>
        /// These are plain fields, so a value outside minValue to maxValue is kept. Unity's Slider
        /// clamps the value when it is set.
        /// </summary>
        public float value, minValue, maxValue;
    }

    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            Action listeners;
            public void AddListener(Action call) { listeners += call; }
            public void Invoke() { listeners?.Invoke(); }
        }
    }

    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}
