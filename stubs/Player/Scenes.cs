// Stand-in for the game engine's player: the scenes of the programs (the objects and components each one starts with).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace Player
{
    /// <summary>
    /// One public method per program builds what the engine would load from that program's
    /// scene; it runs inside Engine.LoadScene, so Awake/OnEnable come after it returns and the
    /// components it adds get their serialized lists, strings and UnityEvents (wire listeners with
    /// AddPersistentListener, as the inspector does). To add a program: write its method and add
    /// one line to All.
    /// </summary>
    public static partial class Scenes
    {
        public static readonly Dictionary<string, Action> All = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
        {
            { "editor", Editor },
            { "vsdxtool", VSDXTool },
            { "vsdxpacktool", VSDXPackTool },
            { "vsdxmftool", VSDXMFTool },
            { "individualtool", IndividualTool },
            { "srdxtool", SRDXTool },
        };

        public static IEnumerable<string> Names => All.Keys;

        // ---- helpers for scene builders ----

        /// <summary>A UI object (with a RectTransform) under parent (null: a root), local position kept.</summary>
        public static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        /// <summary>
        /// A template object for Instantiate: active itself but kept under the inactive root
        /// "Prefabs", so it never runs; its copies are active where they are put.
        /// </summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            GameObject root = Engine.Find("Prefabs");
            if (root == null)
            {
                root = new GameObject("Prefabs");
                root.SetActive(false);
            }
            return Ui(name, root.transform, components);
        }

        /// <summary>Position (its anchoredPosition in the parent), size and pivot of a UI object.</summary>
        public static GameObject Place(GameObject go, float x, float y, float w, float h, float pivotX = 0, float pivotY = 0)
        {
            RectTransform rect = (RectTransform)go.transform;
            rect.pivot = new Vector2(pivotX, pivotY);
            rect.sizeDelta = new Vector2(w, h);
            rect.anchoredPosition = new Vector2(x, y);
            return go;
        }

        /// <summary>A serialized field as the scene file sets it (private ones included).</summary>
        public static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>A listener bound to target, as the inspector binds a method of it: call gets target first.</summary>
        public static UnityAction<T> Bind<TTarget, T>(TTarget target, Action<TTarget, T> call)
        {
            return (UnityAction<T>)Delegate.CreateDelegate(typeof(UnityAction<T>), target, call.Method);
        }
    }
}
