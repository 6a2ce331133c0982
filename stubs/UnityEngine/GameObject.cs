// Stand-in for Unity's GameObject, Component, Behaviour, MonoBehaviour, Transform, Camera, Renderer,
// BoxCollider, Material and Shader: only the members this app calls, without a renderer.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            this.AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeSelf { get { return this.active; } }
        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return this.GetComponent<Transform>(); } }
        public Renderer renderer { get { return this.GetComponent<Renderer>(); } }

        /// <summary>
        /// Unlike Unity, changing the flag here sends no OnEnable or OnDisable to the object's
        /// components.
        /// </summary>
        public void SetActive(bool value)
        {
            this.active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)this.AddComponent(typeof(T));
        }

        public Component AddComponent(System.Type type)
        {
            Component c = (Component)System.Activator.CreateInstance(type);
            c.gameObject = this;
            this.components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)this.GetComponent(typeof(T));
        }

        public Component GetComponent(System.Type type)
        {
            return this.components.Find(c => type.IsInstanceOfType(c));
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public string name { get { return this.gameObject.name; } }
        public Transform transform { get { return this.gameObject.transform; } }
        public Camera camera { get { return this.GetComponent<Camera>(); } }
        public Renderer renderer { get { return this.GetComponent<Renderer>(); } }

        public T GetComponent<T>() where T : Component
        {
            return this.gameObject.GetComponent<T>();
        }

        public Component GetComponent(System.Type type)
        {
            return this.gameObject.GetComponent(type);
        }

        // Objects have no children here: the object's own components.
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return this.gameObject.components.FindAll(c => c is T).ConvertAll(c => (T)c).ToArray();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here; in Unity, changing enabled calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(routine);
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        // No parents here: local and world coordinates are the same.
        public Vector3 localPosition { get { return this.position; } set { this.position = value; } }
        public Quaternion localRotation { get { return this.rotation; } set { this.rotation = value; } }

        public void LookAt(Transform target)
        {
            Vector3 forward = target.position - this.position;
            if (forward.magnitude > 0f)
            {
                this.rotation = Quaternion.LookRotation(forward);
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            this.position = point + q * (this.position - point);
            this.rotation = q * this.rotation;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Unity's Camera.main is the first enabled camera tagged MainCamera; here it is the first
        /// Camera constructed, whatever its tag or state.
        /// </summary>
        public static Camera main { get; internal set; }

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        bool customProjection;
        bool customWorldToCamera;
        Matrix4x4 projection;
        Matrix4x4 worldToCamera;

        public Camera()
        {
            if (main == null) main = this;
        }

        public float aspect { get { return (float)Screen.width / (float)Screen.height; } }

        public Matrix4x4 projectionMatrix
        {
            get { return this.customProjection ? this.projection : Matrix4x4.Perspective(this.fieldOfView, this.aspect, this.nearClipPlane, this.farClipPlane); }
            set { this.projection = value; this.customProjection = true; }
        }

        // Follows the transform (camera looking down its -z in camera space) until a matrix is set.
        public Matrix4x4 worldToCameraMatrix
        {
            get { return this.customWorldToCamera ? this.worldToCamera : Matrix4x4.WorldToCamera(this.transform.position, this.transform.rotation); }
            set { this.worldToCamera = value; this.customWorldToCamera = true; }
        }

        public void ResetProjectionMatrix()
        {
            this.customProjection = false;
        }

        public void ResetWorldToCameraMatrix()
        {
            this.customWorldToCamera = false;
        }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class BoxCollider : Behaviour
    {
    }

    public class Material
    {
    }

    public class Shader
    {
        public string name;

        // Every shader the app asks for is there and runs.
        public bool isSupported { get { return true; } }

        /// <summary>
        /// Unity's Shader.Find gives null for a name with no shader; this stub always returns a new
        /// Shader of that name.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }
}
