// Stand-in for UnityEngine.ReflectionProbe (Unity engine): probe settings; rendering a probe finishes at once.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class ReflectionProbe : Behaviour
    {
        private int m_NextRenderId;

        public ReflectionProbeMode mode { get; set; } = ReflectionProbeMode.Baked;
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }
        public ReflectionProbeClearFlags clearFlags { get; set; } = ReflectionProbeClearFlags.Skybox;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public int resolution { get; set; } = 128;
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Color backgroundColor { get; set; }
        public bool boxProjection { get; set; }
        public float intensity { get; set; } = 1f;
        public int importance { get; set; } = 1;
        public Bounds bounds => new Bounds(transform.position + center, size);
        /// <summary>
        /// Always null, unlike Unity, which gives the probe's texture.
        /// </summary>
        public Texture texture => null;

        public int RenderProbe() => RenderProbe(null);
        /// <summary>
        /// Renders nothing and ignores targetTexture, only counting ids; Unity renders the probe.
        /// </summary>
        public int RenderProbe(RenderTexture targetTexture) => ++m_NextRenderId;
        /// <summary>
        /// Always true here, unlike Unity, where a time-sliced render can still be running.
        /// </summary>
        public bool IsFinishedRendering(int renderId) => true;
    }

    public sealed class Skybox : Behaviour
    {
        [SerializeField] private Material m_CustomMaterial;
        public Material material { get => m_CustomMaterial; set => m_CustomMaterial = value; }
    }

    public class Animator : Behaviour
    {
        private readonly System.Collections.Generic.Dictionary<int, object> m_Parameters = new System.Collections.Generic.Dictionary<int, object>();

        /// <summary>
        /// Uses the .NET string hash, not Unity's own hash, so ids can differ from Unity's.
        /// </summary>
        public static int StringToHash(string name) => name == null ? 0 : name.GetHashCode();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_Parameters[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Parameters.Remove(id);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Parameters[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Parameters.TryGetValue(id, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => m_Parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Parameters[id] = value;
        public float GetFloat(string name) => m_Parameters.TryGetValue(StringToHash(name), out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => m_Parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Parameters[id] = value;
        public void Play(string stateName) { }
        public void Play(int stateNameHash) { }
    }

    public class RuntimeAnimatorController : Object
    {
    }
}
