// Stand-in for the Unity engine (not Unity): objects, components and behaviours, only the members the scripts call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static T FindAnyObjectByType<T>() where T : Object => Engine.Find<T>();

        public static T FindObjectOfType<T>() where T : Object => Engine.Find<T>();
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Register(this);
        }

        public Transform transform { get; }

        internal IEnumerable<Component> Components => components;

        /// <summary>
        /// Unity runs Awake at once on a component added during play. Here Awake runs only from
        /// Engine.Load.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public bool CompareTag(string tag) => this.tag == tag;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this only flips a flag. Unity would also call OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(routine);

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);
    }

    public class ScriptableObject : Object { }

    public sealed class Coroutine
    {
        internal Coroutine(IEnumerator routine, int startFrame)
        {
            this.routine = routine;
            this.startFrame = startFrame;
        }

        internal readonly IEnumerator routine;
        internal readonly int startFrame;
        internal bool done;
    }

    public class AsyncOperation
    {
        public virtual bool isDone => true;
    }
}
