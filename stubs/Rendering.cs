// Stand-in for Unity (not Unity): rendering, sound and animation hold state only; nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class Sprite : Object { }
    public class Texture2D : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];

        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? Physics.WorldBox(transform, mesh.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public int renderQueue = 2000;

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
            renderQueue = source.renderQueue;
        }

        public bool HasProperty(string property) => properties.ContainsKey(property);
        public void SetColor(string property, Color value) => properties[property] = value;
        public Color GetColor(string property) => properties.TryGetValue(property, out object v) && v is Color c ? c : default;
        public void SetFloat(string property, float value) => properties[property] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// These are fixed here, while Unity uses the camera's fieldOfView and the screen's aspect.
        /// </summary>
        const float FieldOfView = 60f, Aspect = 16f / 9f;

        public static Camera main => World.Current.LiveObjects()
            .Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public Ray ViewportPointToRay(Vector3 viewport)
        {
            float h = (float)Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((2f * viewport.x - 1f) * h * Aspect, (2f * viewport.y - 1f) * h, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public struct AnimatorStateInfo
    {
        public float length { get; internal set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        internal float clipLength;

        public void SetBool(string name, bool value) => parameters[name] = value;
        /// <summary>A trigger reads as true once set, as Unity's GetBool does for a trigger parameter.</summary>
        public bool GetBool(string name) => parameters.TryGetValue(name, out bool v) && v;
        public void SetTrigger(string name) => parameters[name] = true;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { length = clipLength };
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float duration { get; internal set; }
        }

        internal float duration = 5f;
        public MainModule main => new MainModule { duration = duration };
        /// <summary>Nothing is drawn: playing has no state that the scripts read.</summary>
        public void Play() { }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, spatialBlend;
        public bool loop, playOnAwake = true;
        /// <summary>
        /// This stays true until Stop, even after the clip's length has passed, unlike Unity, where
        /// a clip that is not looping stops playing at its end.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.spatialBlend = 1f;
            source.Play();
            Destroy(go, clip.length);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { One = 1, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }
}
