// Stand-in for the Unity engine, written for this project: renderers, colliders, camera, projector, audio and
// particle components as value holders (nothing is drawn, simulated or played).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Only the enabled flag and hierarchy activation are checked here, unlike Unity, where
        /// isVisible is true only while some camera actually renders the object.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        /// <summary>Stand-in: size of the drawn mesh in local space (bounds = this around the transform).</summary>
        public Bounds localBounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds => new Bounds(transform.TransformPoint(localBounds.center), Vector3.Scale(localBounds.size, transform.lossyScale));
        Material[] Mats => mats ??= new[] { new Material((Shader)null) { name = "Default-Material" } };
        public Material sharedMaterial { get => Mats.Length > 0 ? Mats[0] : null; set { if (mats == null || mats.Length == 0) mats = new[] { value }; else mats[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])Mats.Clone(); set => mats = (Material[])value?.Clone(); }
        /// <summary>
        /// This returns the shared material itself here, unlike Unity, where the material and
        /// materials getters give this renderer its own copies on first access so that edits do not
        /// reach other renderers.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        internal override void OnCloned(Component original) { if (mats != null) mats = mats.Select(m => m == null ? null : new Material(m)).ToArray(); }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Transform rootBone { get; set; } }
    public class SpriteRenderer : Renderer { public Sprite sprite { get; set; } public Color color { get; set; } = Color.white; }
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Clear removes all current trail points.
        /// </summary>
        public void Clear() { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// Radius and height do not feed bounds here, which falls back to the base Collider box of
        /// position and lossyScale, unlike Unity, where a capsule's bounds are sized from them.
        /// </summary>
        public float height { get; set; } = 2f;
    }
    public class Collider2D : Behaviour { public bool isTrigger { get; set; } public Vector2 offset { get; set; } }
    public class BoxCollider2D : Collider2D { public Vector2 size { get; set; } = Vector2.one; }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int pixelWidth => (int)(rect.width * Screen.width);
        public int pixelHeight => (int)(rect.height * Screen.height);
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Runtime.FindObjects(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Runtime.FindObjects(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToArray();

        // Simple projection: an orthographic box or a pinhole with fieldOfView, looking along the camera's forward.
        float HalfHeight(float depth) => orthographic ? orthographicSize : Math.Max(1e-5f, depth) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = Math.Max(1e-5f, HalfHeight(local.z));
            return new Vector3(local.x / (2f * h * aspect) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z);
            return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2f * h * aspect, (v.y - 0.5f) * 2f * h, v.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(rect.x * Screen.width + v.x * pixelWidth, rect.y * Screen.height + v.y * pixelHeight, v.z);
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(pixelWidth > 0 ? (s.x - rect.x * Screen.width) / pixelWidth : 0, pixelHeight > 0 ? (s.y - rect.y * Screen.height) / pixelHeight : 0, s.z);
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public float orthographicSize { get; set; } = 2f;
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; } = 60f;
    }

    public class AudioSource : Behaviour
    {
        float startedAt = -1f;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool isPlaying => startedAt >= 0f && clip != null && (loop || Time.time - startedAt < clip.length);
        /// <summary>Stand-in: every clip played on this source (Play and PlayOneShot), oldest first.</summary>
        public readonly List<AudioClip> playedClips = new List<AudioClip>();
        public void Play() { startedAt = Time.time; if (clip != null) playedClips.Add(clip); }
        public void PlayOneShot(AudioClip clip) { if (clip != null) playedClips.Add(clip); }
        public void PlayOneShot(AudioClip clip, float volumeScale) => PlayOneShot(clip);
        public void Stop() => startedAt = -1f;
    }

    /// <summary>Plays on creation (playOnAwake); time runs from Play at playbackSpeed; alive while looping or within duration + startLifetime.</summary>
    public class ParticleSystem : Component
    {
        bool playing = true;
        float startedAt = Time.time;
        internal bool emissionEnabled = true;
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public float startLifetime { get; set; } = 5f;
        public float startRotation { get; set; }
        float Elapsed => (Time.time - startedAt) * playbackSpeed;
        public float time => playing ? (loop ? Elapsed % Math.Max(duration, 1e-4f) : Math.Min(Elapsed, duration)) : 0f;
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public EmissionModule emission => new EmissionModule(this);
        internal override void OnCloned(Component original) { startedAt = Time.time; playing = playOnAwake; }

        public bool IsAlive() => IsAlive(true);
        /// <summary>
        /// withChildren is ignored here, so live child systems do not count, unlike Unity, where
        /// IsAlive(true) also reports true while any child system is alive.
        /// </summary>
        public bool IsAlive(bool withChildren) => playing && (loop || Elapsed < duration + startLifetime);
        public void Play() => Play(true);
        public void Play(bool withChildren) { startedAt = Time.time; playing = true; if (withChildren) foreach (var c in Children()) c.Play(false); }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { playing = false; if (withChildren) foreach (var c in Children()) c.Stop(false); }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Clear removes all particles already
        /// emitted.
        /// </summary>
        public void Clear(bool withChildren = true) { }
        IEnumerable<ParticleSystem> Children() => GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this);

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
        }
    }
}
