// Stand-in for the Unity engine: assets, render/physics/audio holders and the Animator.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { public Rect rect; }
    public class Avatar : Object { }
    public class RuntimeAnimatorController : Object { }
    public class AudioClip : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { color = source.color; m_Name = source.m_Name; }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        /// <summary>
        /// material is the same object as sharedMaterial in this stub, so a change shows on every
        /// renderer sharing it, unlike Unity, where reading material gives this renderer its own
        /// copy.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }
    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] points = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        /// <summary>
        /// Rotation is ignored here, since the size is only scaled and the centre moved, unlike
        /// Unity, whose bounds enclose the box as it is rotated in the world.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                var s = Vector3.Scale(size, transform.lossyScale);
                return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    // There is no physics world: nothing is ever hit.
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            hitInfo = default;
            return false;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity) => false;
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        /// <summary>
        /// Returns the point unchanged, unlike Unity, which projects screen coordinates through the
        /// camera into the world.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class ParticleSystem : Component
    {
        public void Play(bool withChildren = true) { }
        public void Stop(bool withChildren = true) { }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop;
        /// <summary>
        /// Play, Stop and PlayOneShot do nothing in this stub, unlike Unity, where they start or
        /// stop sound.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public struct AnimatorStateInfo
    {
        readonly string name;
        internal AnimatorStateInfo(string name, float normalizedTime, float length)
        {
            this.name = name;
            this.normalizedTime = normalizedTime;
            this.length = length;
        }
        public float normalizedTime { get; }
        public float length { get; }
        public bool IsName(string name) => this.name != null && (name == this.name || name == "Base Layer." + this.name);
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // A played state runs for stateLength seconds, then the animator goes back to defaultState,
    // which is also its next state. Behaviours hear each enter/exit and, every frame, move.
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
        public string defaultState = "idle";
        public float stateLength = 1f;

        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        string state;
        float time;
        bool entered;

        string Current => state ?? defaultState;
        public int layerCount => 1;

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) { h ^= c; h *= 16777619; }
            return (int)h;
        }

        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        /// <summary>
        /// Parameters here are only stored and read back, and no transition reads them to change
        /// state, unlike Unity, where the controller's transitions can act on them.
        /// </summary>
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void SetLayerWeight(int layerIndex, float weight) { }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string next = stateName == defaultState ? null : stateName;
            if (next != state) ChangeState(next);
            if (!float.IsNegativeInfinity(normalizedTime)) time = normalizedTime;
        }

        AnimatorStateInfo Info(string name, float t) => new AnimatorStateInfo(name, t, stateLength);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Info(Current, time);
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => Info(defaultState, 0);

        // Host only: the behaviour Unity would take from the controller.
        public void AddBehaviour(StateMachineBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            Host.AwakeOnce(behaviour);
        }

        internal void CopyBehaviours(Animator src, Dictionary<object, object> map)
        {
            foreach (var b in src.behaviours)
            {
                var n = (StateMachineBehaviour)Host.New(b.GetType());
                Host.CopyFields(b, n, map, 0);
                AddBehaviour(n);
            }
        }

        internal void Tick(float dt)
        {
            if (!entered)
            {
                entered = true;
                var first = Info(Current, time);
                Notify(b => b.OnStateEnter(this, first, 0));
            }
            time += dt / (stateLength > 0 ? stateLength : 1f);
            if (state != null && time >= 1) { ChangeState(null); return; }
            var info = Info(Current, time);
            Notify(b => b.OnStateMove(this, info, 0));
        }

        void ChangeState(string next)
        {
            var old = Info(Current, time);
            state = next;
            time = 0;
            if (!entered) return;
            Notify(b => b.OnStateExit(this, old, 0));
            var now = Info(Current, 0);
            Notify(b => b.OnStateEnter(this, now, 0));
        }

        void Notify(Action<StateMachineBehaviour> call)
        {
            foreach (var b in behaviours.ToArray())
            {
                try { call(b); }
                catch (Exception e) { Host.Report(e); }
            }
        }
    }
}
