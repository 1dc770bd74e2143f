// Stand-in for Unity (not Unity): GameObject, components, behaviours and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform transformRef;
        [NonSerialized] internal SceneData sceneData;
        [NonSerialized] bool selfActive = true;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            AttachTransform(new Transform());
            if (live) World.Current.AddRoot(this);
        }

        internal void AttachTransform(Transform t)
        {
            t.gameObject = this;
            if (transformRef != null)
            {
                components[components.IndexOf(transformRef)] = t;
                t.TakeHierarchyFrom(transformRef);
                transformRef.destroyed = true;
            }
            else components.Add(t);
            transformRef = t;
        }

        public Transform transform => transformRef;
        /// <summary>
        /// Any int is accepted. Unity allows only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted. Unity throws when a tag not defined in the Tag Manager is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (transformRef.parent == null || transformRef.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transformRef.root.gameObject.sceneData);
        internal bool IsLive => !destroyed && transformRef.root.gameObject.sceneData is SceneData s && s.valid;

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool wasActive = activeInHierarchy;
            MonoBehaviour[] disabling = value ? null : World.Current.ActiveBehaviours(this);
            selfActive = value;
            if (!IsLive || wasActive == activeInHierarchy) return;
            if (value) World.Current.Activate(this);
            else World.Current.Disable(disabling);
        }

        /// <summary>
        /// An undefined tag gives null here, where Unity throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            World.Current.LiveObjects().FirstOrDefault(go => go.activeInHierarchy && go.CompareTag(tag));

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!req.type.IsAbstract && GetComponent(req.type) == null) AddComponent(req.type);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(transformRef)) AttachTransform((Transform)Activator.CreateInstance(type, true));
                return transformRef;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Serializer.FillNulls(c);
            components.Add(c);
            if (c is MonoBehaviour mb && IsLive && activeInHierarchy) World.Current.Wake(mb);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transformRef.Hierarchy().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transformRef; t != null; t = t.parent)
                if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.GetComponent<T>() is T found)
                    return found;
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public string tag => owner.tag;
        public bool CompareTag(string t) => owner.CompareTag(t);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && mb.awoken && !destroyed && gameObject.IsLive && gameObject.activeInHierarchy)
                    World.Current.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => World.Current.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int resumeFrame;
        internal float resumeAt;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
