// Stand-in for the Unity engine, written for this project: renderers, colliders, camera, projector, audio and
// particle components as value holders (nothing is drawn, simulated or played).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public class Renderer : Component
    {
        Material[] mats;
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool receiveShadows { get; set; }
        /// <summary>Stand-in: size of the drawn mesh in local space (bounds = this around the transform).</summary>
        public Bounds localBounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds => new Bounds(transform.TransformPoint(localBounds.center), Vector3.Scale(localBounds.size, transform.lossyScale));
        Material[] Mats => mats ??= new[] { new Material((Shader)null) { name = "Default-Material" } };
        public Material sharedMaterial { get => Mats.Length > 0 ? Mats[0] : null; set { if (mats == null || mats.Length == 0) mats = new[] { value }; else mats[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])Mats.Clone(); set => mats = (Material[])value?.Clone(); }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        internal override void OnCloned(Component original) { if (mats != null) mats = mats.Select(m => m == null ? null : new Material(m)).ToArray(); }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        public bool updateWhenOffscreen { get; set; }
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        public void Clear() { }
    }
    public class LineRenderer : Renderer
    {
        public int positionCount { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public void SetPosition(int index, Vector3 position) { }
    }
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
        public int vertexCount => vertices.Length;
        public void RecalculateBounds() { }
    }
    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.Scale(Vector3.one, transform.lossyScale));
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(Vector3.one * radius * 2f, transform.lossyScale));
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } public bool convex { get; set; } }
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public void AddForce(Vector3 force) { }
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
    }
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        public bool OverlapPoint(Vector2 point) => false;
    }
    public class BoxCollider2D : Collider2D { public Vector2 size { get; set; } = Vector2.one; }
    public class CircleCollider2D : Collider2D { public float radius { get; set; } = 0.5f; }
    public class Rigidbody2D : Component { public Vector2 velocity { get; set; } public bool isKinematic { get; set; } }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = Color.black;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public int pixelWidth => (int)(rect.width * Screen.width);
        public int pixelHeight => (int)(rect.height * Screen.height);
        public float aspect { get => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; set { } }
        public RenderTexture targetTexture { get; set; }
        public bool useOcclusionCulling { get; set; } = true;

        public static Camera main => Runtime.FindObjects(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera current => main;
        public static Camera[] allCameras => Runtime.FindObjects(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToArray();
        public static int allCamerasCount => allCameras.Length;

        // Simple projection: orthographic box or a pinhole with fieldOfView, looking along the camera's forward.
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float halfH = orthographic ? orthographicSize : Math.Max(1e-5f, local.z) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (halfH == 0) halfH = 1e-5f;
            return new Vector3(local.x / (2f * halfH * aspect) + 0.5f, local.y / (2f * halfH) + 0.5f, local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float halfH = orthographic ? orthographicSize : v.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((v.x - 0.5f) * 2f * halfH * aspect, (v.y - 0.5f) * 2f * halfH, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(pixelRect.x + v.x * pixelWidth, pixelRect.y + v.y * pixelHeight, v.z);
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(pixelWidth > 0 ? (s.x - pixelRect.x) / pixelWidth : 0, pixelHeight > 0 ? (s.y - pixelRect.y) / pixelHeight : 0, s.z);
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Ray ViewportPointToRay(Vector3 v) { var a = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)); var b = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane + 1)); return new Ray(a, b - a); }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
        public void Render() { }
    }
    public class RenderTexture : Texture { public RenderTexture(int width, int height, int depth) { w = width; h = height; } }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public float orthographicSize { get; set; } = 2f;
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float aspectRatio { get; set; } = 1f;
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 100f;
        public int ignoreLayers { get; set; }
    }
    public enum LightType { Spot, Directional, Point, Area }
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; public static bool pause { get; set; } }
    public class AudioSource : Behaviour
    {
        float startedAt = -1f;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float time { get => isPlaying ? Time.time - startedAt : 0f; set { } }
        public bool isPlaying => startedAt >= 0f && clip != null && (loop || Time.time - startedAt < clip.length);
        /// <summary>Stand-in: every clip played on this source (Play and PlayOneShot), oldest first.</summary>
        public readonly List<AudioClip> playedClips = new List<AudioClip>();
        public void Play() { startedAt = Time.time; if (clip != null) playedClips.Add(clip); }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip clip) { if (clip != null) playedClips.Add(clip); }
        public void PlayOneShot(AudioClip clip, float volumeScale) => PlayOneShot(clip);
        public void Stop() => startedAt = -1f;
        public void Pause() { }
        public void UnPause() { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public class ParticleSystem : Component
    {
        bool playing = true, paused;
        float startedAt = Time.time;
        public ParticleSystem() { }
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startRotation { get; set; }
        public Color startColor { get; set; } = Color.white;
        public int maxParticles { get; set; } = 1000;
        public int particleCount => isPlaying ? 1 : 0;
        public float time { get => playing ? (loop ? Elapsed % Math.Max(duration, 1e-4f) : Math.Min(Elapsed, duration)) : 0f; set => startedAt = Time.time - value / Math.Max(playbackSpeed, 1e-4f); }
        float Elapsed => (Time.time - startedAt) * playbackSpeed;
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing;
        public bool isEmitting => isPlaying && (loop || Elapsed < duration);
        internal bool emissionEnabled = true;
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);
        internal override void OnCloned(Component original) { startedAt = Time.time; playing = playOnAwake; paused = false; }

        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => playing && (loop || Elapsed < duration + startLifetime);
        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            if (!playing || !paused) startedAt = Time.time;
            playing = true; paused = false;
            if (withChildren) foreach (var c in Children()) c.Play(false);
        }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            playing = false; paused = false;
            if (withChildren) foreach (var c in Children()) c.Stop(false);
        }
        public void Pause(bool withChildren = true) { paused = true; if (withChildren) foreach (var c in Children()) c.Pause(false); }
        public void Clear(bool withChildren = true) { }
        public void Simulate(float t, bool withChildren = true, bool restart = true) { }
        public void Emit(int count) { }
        IEnumerable<ParticleSystem> Children() => GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this);

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
        }
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public float simulationSpeed { get => ps.playbackSpeed; set => ps.playbackSpeed = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
        }
    }
}
