// Stand-in for Unity's UnityEngine.Object: identity, destroyed-equals-null, Instantiate, Destroy, DestroyImmediate, FindObjectsByType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Whether FindObjectsByType includes inactive objects.</summary>
    public enum FindObjectsInactive { Exclude, Include }

    /// <summary>Sort order of FindObjectsByType results.</summary>
    public enum FindObjectsSortMode { None, InstanceID }

    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        private static int lastInstanceId;
        private readonly int instanceId = --lastInstanceId;
        private string objectName = string.Empty;

        /// <summary>Set once the engine has destroyed the object.</summary>
        internal bool IsDestroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? string.Empty;
        }

        public int GetInstanceID() => instanceId;

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other)
        {
            if (other != null && other is not Object)
            {
                return false;
            }

            return Same(this, (Object)other);
        }

        public override string ToString() => $"{name} ({GetType().FullName})";

        private static bool Same(Object a, Object b)
        {
            var aNull = a is null || a.IsDestroyed;
            var bNull = b is null || b.IsDestroyed;

            if (aNull || bNull)
            {
                return aNull && bNull;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) => Same(a, b);

        public static bool operator !=(Object a, Object b) => !Same(a, b);

        public static implicit operator bool(Object exists) => !Same(exists, null);

        /// <summary>Destroys the object at the end of the frame (after <paramref name="t"/> seconds if given).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null)
            {
                return;
            }

            Engine.QueueDestroy(obj, t);
        }

        /// <summary>Destroys the object now: it compares equal to null on return.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is not null)
            {
                Engine.DestroyNow(obj);
            }
        }

        /// <summary>There is one scene only: the object simply stays.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>All loaded components (or GameObjects) of the type.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            // The sort mode is ignored: results come in hierarchy order, each loaded root walked
            // depth-first, while Unity sorts them by instance ID when InstanceID is asked for.
            var found = new List<T>();

            foreach (var root in Engine.LoadedRoots())
            {
                foreach (var go in root.Walk())
                {
                    if (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy)
                    {
                        continue;
                    }

                    if (go is T asT)
                    {
                        found.Add(asT);
                    }

                    found.AddRange(go.ComponentList.OfType<T>());
                }
            }

            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, true);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays);
    }

    /// <summary>
    /// Copies objects as Unity's Instantiate does: serialized fields only, references into the copied
    /// hierarchy remapped to the copies.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        private static readonly object Skip = new object();

        public static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is null || original.IsDestroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            var sourceObject = original as GameObject ?? (original as Component)?.gameObject;

            // Only GameObjects and components can be copied in this stub; Unity's Instantiate also
            // clones other objects such as ScriptableObjects, which this throws on.
            if (sourceObject is null)
            {
                throw new NotSupportedException($"Instantiate of {original.GetType().Name} is not supported.");
            }

            var map = new Dictionary<Object, Object>();
            var copy = CopyHierarchy(sourceObject, null, map);
            copy.name = sourceObject.name + "(Clone)";

            foreach (var pair in map)
            {
                if (pair.Key is Component source && source is not Transform)
                {
                    CopyFields(source, pair.Value, map);

                    if (source is Behaviour sourceBehaviour)
                    {
                        ((Behaviour)pair.Value).EnabledField = sourceBehaviour.EnabledField;
                    }
                }
            }

            var sourceTransform = sourceObject.transform;
            var copyTransform = copy.transform;

            var worldPosition = sourceTransform.position;
            var worldScale = sourceTransform.lossyScale;
            copyTransform.Attach(parent, -1);

            // Only world position and scale are restored here; Unity also keeps the world rotation
            // when worldPositionStays is true.
            if (worldPositionStays)
            {
                copyTransform.position = worldPosition;
                copyTransform.localScale = parent is null ? worldScale : Transform.Divide(worldScale, parent.lossyScale);
            }

            Engine.Sync(copy);
            return map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform, false);
            copy.ActiveSelfField = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyFrom(source.transform);

            foreach (var component in source.ComponentList)
            {
                if (component is Transform)
                {
                    continue;
                }

                var copyComponent = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachComponent(copyComponent);
                map[component] = copyComponent;
            }

            if (parent is not null)
            {
                copy.transform.Attach(parent, -1);
            }

            foreach (var child in source.transform.Children.ToList())
            {
                CopyHierarchy(child.gameObject, copy.transform, map);
            }

            return copy;
        }

        /// <summary>Copies the serialized fields of the whole class chain (engine base classes excluded).</summary>
        public static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(source.GetType()))
            {
                var value = CopyValue(field.GetValue(source), map);

                if (!ReferenceEquals(value, Skip))
                {
                    field.SetValue(target, value);
                }
            }
        }

        private static FieldInfo[] SerializedFields(Type type)
        {
            if (FieldCache.TryGetValue(type, out var cached))
            {
                return cached;
            }

            var fields = new List<FieldInfo>();

            for (var t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);

                    if (serialized && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        fields.Add(field);
                    }
                }
            }

            return FieldCache[type] = fields.ToArray();
        }

        private static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object unityObject:
                    return map.TryGetValue(unityObject, out var mapped) ? mapped : unityObject;
                case string:
                    return value;
                case Delegate:
                    return Skip;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);

                    for (var i = 0; i < array.Length; i++)
                    {
                        var element = CopyValue(array.GetValue(i), map);
                        copy.SetValue(ReferenceEquals(element, Skip) ? null : element, i);
                    }

                    return copy;
                }
            }

            var type = value.GetType();

            if (type.IsValueType)
            {
                return value;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);

                foreach (var item in (IList)value)
                {
                    var element = CopyValue(item, map);
                    list.Add(ReferenceEquals(element, Skip) ? null : element);
                }

                return list;
            }

            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !(type.Namespace ?? string.Empty).StartsWith("System"))
            {
                var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is null
                    ? RuntimeHelpers.GetUninitializedObject(type)
                    : Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }

            return Skip;
        }
    }
}
