// Stand-in for the Unity engine, written for this project: navigation and physics queries. There is no navmesh or
// physics world: an agent walks straight to its destination at its speed; raycasts hit nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 dest; bool path;
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
        public bool hasPath => path;
        /// <summary>
        /// Always false, because here the path is ready as soon as SetDestination returns, while
        /// Unity computes it over later frames.
        /// </summary>
        public bool pathPending => false;
        public bool isOnNavMesh => true;
        public float remainingDistance => path ? Vector3.Distance(transform.position, dest) : 0f;
        public Vector3 destination { get => path ? dest : transform.position; set => SetDestination(value); }

        public NavMeshAgent() { Runtime.agents.Add(this); }
        internal override void OnCloned(Component original) { Runtime.agents.Add(this); }

        public bool SetDestination(Vector3 target) { dest = target; path = true; return true; }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; path = false; velocity = Vector3.zero; return true; }
        public void ResetPath() => path = false;
        public void Move(Vector3 offset) => transform.position += offset;

        /// <summary>Straight-line walk (ignoring height) toward the destination; run once per frame by the frame loop.</summary>
        internal void Step(float dt)
        {
            if (!enabled || !path || isStopped || gameObject == null || !gameObject.activeInHierarchy) return;
            var pos = transform.position;
            var to = dest - pos; to.y = 0;
            float dist = to.magnitude;
            if (dist <= Math.Max(stoppingDistance, 1e-3f)) { velocity = Vector3.zero; return; }
            var dir = to / dist;
            // Velocity jumps to full speed at once and the rotation snaps to the walking
            // direction. acceleration and angularSpeed are stored but never read, whereas Unity's
            // agent speeds up and turns at those rates.
            velocity = dir * speed;
            if (updatePosition) transform.position = pos + dir * Math.Min(dist - stoppingDistance, speed * dt);
            if (updateRotation) transform.rotation = Quaternion.LookRotation(dir);
        }
    }
    public class NavMeshObstacle : Behaviour
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool carving { get; set; }
    }
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }
    public static class NavMesh
    {
        public const int AllAreas = -1;
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition) };
            return false;
        }
        /// <summary>
        /// Always succeeds with the source point itself, whatever maxDistance is. Unity's returns
        /// the nearest navmesh point within maxDistance, or false if there is none.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { hitInfo = default; return false; }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) => false;
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) { hitInfo = default; return false; }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) => Array.Empty<Collider>();
    }

    public struct LayerMask
    {
        static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
        /// <summary>Built-in names keep Unity's indices; other names get 8, 9, ... in order of first use (stable per run).</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (layers)
            {
                int i = layers.IndexOf(layerName);
                if (i >= 0) return i;
                if (layers.Count >= 32) return -1;
                layers.Add(layerName);
                return layers.Count - 1;
            }
        }
        public static string LayerToName(int layer) { lock (layers) return layer >= 0 && layer < layers.Count ? layers[layer] : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
