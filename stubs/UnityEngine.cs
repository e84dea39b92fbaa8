// Stand-in for the Unity engine's object model (UnityEngine): objects, components, transforms, the
// live scene with its fixed tick, textures, sprites, physics against flat ground, and asset loading.
// No rendering, sound, animation or networking.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static implicit operator bool(Object value)
        {
            return !ReferenceEquals(value, null) && !value.destroyed;
        }

        /// <summary>
        /// Destroys at once, as DestroyImmediate does; Unity waits until the end of the current
        /// frame before the object goes.
        /// </summary>
        public static void Destroy(Object value)
        {
            DestroyImmediate(value);
        }

        public static void DestroyImmediate(Object value)
        {
            if (value is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    DestroyImmediate(child.gameObject);
                }
                gameObject.transform.parent = null;
                Scene.objects.Remove(gameObject);
                gameObject.components.ForEach(component => component.destroyed = true);
            }
            else if (value is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            value.destroyed = true;
        }

        /// <summary>
        /// Only GameObjects and components can be copied here, while Unity also clones other
        /// objects such as ScriptableObjects; the copy keeps the source name instead of gaining
        /// Unity's "(Clone)" suffix.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject root = original as GameObject ?? (original as Component).gameObject;
            return (T)Scene.Copy(root, true)[original];
        }

        internal Object ShallowCopy()
        {
            return (Object)MemberwiseClone();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool live;

        public GameObject(string name) : this(name, new Transform())
        {
            live = true;
            Scene.objects.Add(this);
        }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            if (transform != null)
            {
                transform.gameObject = this;
                components.Add(transform);
                this.transform = transform;
            }
        }

        public Transform transform { get; internal set; }

        public GameObject gameObject => this;

        internal static GameObject Asset(string name, Transform parent = null)
        {
            GameObject asset = new GameObject(name, new Transform());
            asset.transform.parent = parent;
            return asset;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            if (live)
            {
                Scene.Call(component, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => Hierarchy().SelectMany(o => o.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Hierarchy()
        {
            return new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.Hierarchy()));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        internal bool started;

        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unlike Unity, this stub runs no Awake or OnEnable on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T));
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>Setting the parent keeps the local values.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                // Unity's parent setter keeps the world position and recomputes the local one
                // instead.
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// Scale plays no part here; Unity's world position also applies the parents' localScale.
        /// </summary>
        public Vector3 position
        {
            get { return parentTransform ? parentTransform.position + parentTransform.rotation * localPosition : localPosition; }
            set { localPosition = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position) : value; }
        }

        public Quaternion rotation
        {
            get { return parentTransform ? parentTransform.rotation * localRotation : localRotation; }
            set { localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value; }
        }

        public void Translate(Vector3 translation)
        {
            position += rotation * translation;
        }
    }

    public class Renderer : Component
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    /// <summary>The live objects and the fixed tick that runs their behaviours.</summary>
    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        internal static IEnumerable<T> FindAll<T>() => objects.SelectMany(o => o.components.OfType<T>());

        /// <summary>Runs a message such as Awake, Start or FixedUpdate, found by name as the engine does.</summary>
        internal static void Call(Component component, string message)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(component, null);
                }
                catch (TargetInvocationException exception)
                {
                    ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                }
                return;
            }
        }

        internal static void StartPending()
        {
            foreach (Behaviour behaviour in FindAll<Behaviour>().ToArray())
            {
                if (behaviour && behaviour.enabled && !behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
        }

        internal static void Tick()
        {
            StartPending();
            foreach (Behaviour behaviour in FindAll<Behaviour>().ToArray())
            {
                if (behaviour && behaviour.enabled)
                {
                    Call(behaviour, "FixedUpdate");
                }
            }
        }

        /// <summary>
        /// Copies a hierarchy. Fields that point into it point at the copies; other objects stay
        /// shared; arrays, lists and structs are copied.
        /// </summary>
        internal static Dictionary<Object, Object> Copy(GameObject root, bool live)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> copies = new List<GameObject>();
            CopyShell(root, map, copies);
            foreach (Component component in copies.SelectMany(copy => copy.components))
            {
                Remap(component, map);
            }
            Transform rootTransform = ((GameObject)map[root]).transform;
            rootTransform.parentTransform = null;
            foreach (GameObject copy in copies)
            {
                copy.live = live;
            }
            if (live)
            {
                objects.AddRange(copies);
                foreach (Component component in copies.SelectMany(copy => copy.components).ToArray())
                {
                    Call(component, "Awake");
                }
            }
            return map;
        }

        private static void CopyShell(GameObject source, Dictionary<Object, Object> map, List<GameObject> copies)
        {
            GameObject copy = new GameObject(source.name, null);
            map[source] = copy;
            copies.Add(copy);
            foreach (Component component in source.components)
            {
                Component componentCopy = (Component)component.ShallowCopy();
                map[component] = componentCopy;
                copy.components.Add(componentCopy);
            }
            copy.transform = (Transform)map[source.transform];
            foreach (Transform child in source.transform.children)
            {
                CopyShell(child.gameObject, map, copies);
            }
        }

        private static void Remap(object target, Dictionary<Object, Object> map)
        {
            for (Type type = target.GetType(); type != typeof(Object) && type != typeof(ValueType); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(target, CopyValue(field.GetValue(target), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object asset:
                    return map.TryGetValue(asset, out Object copy) ? copy : asset;
                case Array array:
                    Array arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return arrayCopy;
                case IList list:
                    IList listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum)
            {
                Remap(value, map);
            }
            return value;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>The world is flat ground at y = 0, hit from above.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // The layer mask and trigger setting are ignored, and the hit carries only point and
            // distance, not the normal or collider that Unity fills in.
            hitInfo = default;
            if (ray.origin.y < 0f || ray.direction.y >= 0f || ray.origin.y / -ray.direction.y > maxDistance)
            {
                return false;
            }
            hitInfo.distance = ray.origin.y / -ray.direction.y;
            hitInfo.point = ray.origin + ray.direction * hitInfo.distance;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public enum QueryTriggerInteraction
    {
        Ignore
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture2D : Object
    {
        private readonly Color[] pixels;

        /// <summary>
        /// The format and mipChain arguments are ignored; pixels are kept as Color values.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }

        public int height { get; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                return pixels[Math.Min(Math.Max(y, 0), height - 1) * width + Math.Min(Math.Max(x, 0), width - 1)];
            }
            return pixels[(y % height + height) % height * width + (x % width + width) % width];
        }

        /// <summary>Uploads the pixels to the graphics card, which this stand-in has not.</summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => RoR2.StockAssets.Load(path) as T;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) where TObject : Object
        {
            // The asset is looked up at once, so WaitForCompletion returns without waiting,
            // whereas Addressables loads asynchronously.
            return new AsyncOperationHandle<TObject>(RoR2.StockAssets.Load((string)key) as TObject);
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        private readonly TObject result;

        internal AsyncOperationHandle(TObject result)
        {
            this.result = result;
        }

        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// active is fixed at true, whereas in Unity's networking it stays false until a server is
    /// started.
    /// </summary>
    public static class NetworkServer
    {
        /// <summary>The host is the server.</summary>
        public static bool active => true;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public bool hasAuthority { get; internal set; }
    }
}
