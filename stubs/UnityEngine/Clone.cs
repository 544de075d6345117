// Stand-in for the game engine (UnityEngine): the copy behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject (or a Component's GameObject) with its children and components.
    /// Every instance field is copied except static, readonly and [NonSerialized] ones:
    /// references to engine objects inside the copied hierarchy are remapped to their copies
    /// (others kept), arrays and List&lt;T&gt; are new collections of remapped elements, UnityEvents
    /// get their persistent listeners remapped (runtime AddListener ones are not copied), and
    /// delegates on a copied object are rebound to its copy. Other references are shared.
    /// </summary>
    internal static class Clone
    {
        internal static Object Instantiate(Object original, Transform parent)
        {
            if ((object)original == null || original.m_Destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CreateTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";

            copy.transform.Attach(parent);
            if (copy.activeInHierarchy)
            {
                Engine.HierarchyActiveChanged(copy, true);
            }
            return map[original];
        }

        private static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, true);
            go.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = go;
            foreach (Component c in source.m_Components)
            {
                if (c.m_Destroyed)
                {
                    continue;
                }
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_GameObject = go;
                go.m_Components.Add(cc);
                if (c is Transform)
                {
                    go.m_Transform = (Transform)cc;
                }
                map[c] = cc;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childCopy = CreateTree(child.gameObject, map);
                childCopy.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childCopy.transform);
            }
            return go;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Unlike Unity, which copies only serialized fields (public or
                    // [SerializeField]) and leaves other private fields at their initial values,
                    // this copies every private instance field too.
                    if (field.IsInitOnly || field.IsNotSerialized || field.IsLiteral)
                    {
                        continue;
                    }
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                // Unity does not serialize delegates, so its copies lack them; here they are
                // copied, and each target inside the copied hierarchy is rebound to its copy.
                case Delegate d:
                    return Remap(d, map);
                case UnityEventBase e:
                    return e.CopyFor(d => Remap(d, map));
                case string _:
                    return value;
                case Array array:
                    {
                        Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                        for (int i = 0; i < array.Length; i++)
                        {
                            copy.SetValue(CopyValue(array.GetValue(i), map), i);
                        }
                        return copy;
                    }
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            // Any other object, such as an instance of a [Serializable] class held in a field, is
            // shared with the original here, whereas Unity gives the copy its own instance.
            return value;
        }

        private static Delegate Remap(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate result = null;
            foreach (Delegate single in d.GetInvocationList())
            {
                Delegate one = single;
                if (single.Target is Object target && map.TryGetValue(target, out Object copy))
                {
                    one = Delegate.CreateDelegate(single.GetType(), copy, single.Method);
                }
                result = Delegate.Combine(result, one);
            }
            return result;
        }
    }
}
