// Stand-in for UnityEngine's rendering types (Camera, Texture, RenderTexture, Sprite, Renderer,
// MeshRenderer, SpriteRenderer, LineRenderer, MaterialPropertyBlock, Mesh, ParticleSystem, Animator,
// Gizmos) — plain: nothing is drawn; values are kept, renderer bounds come from the transform, Gizmos
// lines go to the log, and an Animator trigger runs what the host gave for it. Written from the
// game's callers.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>A ray from the camera's position through the pixel (perspective, vertical fieldOfView).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);
            float x = (2f * pos.x / pixelWidth - 1f) * tan * aspect;
            float y = (2f * pos.y / pixelHeight - 1f) * tan;
            Transform t = transform;
            return new Ray(t.position, t.right * x + t.up * y + t.forward);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum RenderTextureFormat { ARGB32 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() { return true; }
        public void Release() { }
    }

    /// <summary>A blank sprite with a name.</summary>
    public class Sprite : Object
    {
        Sprite() { }
        /// <summary>For the host: a blank sprite.</summary>
        public static Sprite StandInCreate(string name) => new Sprite { name = name };
    }

    /// <summary>Named float values for a renderer's shader.</summary>
    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            floats.Clear();
            if (other != null) foreach (var kv in other.floats) floats[kv.Key] = kv.Value;
        }
    }

    public class Renderer : Component
    {
        MaterialPropertyBlock block;

        /// <summary>World box of a unit cube at the transform, scaled by lossyScale and turned by its rotation.</summary>
        public virtual Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 s = t.lossyScale * 0.5f, r = t.right * s.x, u = t.up * s.y, f = t.forward * s.z;
                var extents = new Vector3(Math.Abs(r.x) + Math.Abs(u.x) + Math.Abs(f.x),
                    Math.Abs(r.y) + Math.Abs(u.y) + Math.Abs(f.y), Math.Abs(r.z) + Math.Abs(u.z) + Math.Abs(f.z));
                return new Bounds(t.position, extents * 2f);
            }
        }

        /// <summary>Keeps a copy of the block's values (null clears them).</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }

        /// <summary>Fills dest with the values last set on this renderer.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        public bool useWorldSpace = true;
        public float startWidth = 1f;
        public float endWidth = 1f;

        public int positionCount
        {
            set => Array.Resize(ref points, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds"); return; }
            points[index] = position;
        }

        public Vector3 GetPosition(int index) => index >= 0 && index < points.Length ? points[index] : Vector3.zero;

        /// <summary>The box around the line's points (in world space).</summary>
        public override Bounds bounds
        {
            get
            {
                if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 World(Vector3 p) => useWorldSpace ? p : transform.TransformPoint(p);
                var b = new Bounds(World(points[0]), Vector3.zero);
                foreach (Vector3 p in points) b.Encapsulate(World(p));
                return b;
            }
        }
    }

    /// <summary>Vertices, triangles and bounds (recalculated when vertices are set).</summary>
    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];

        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set { verts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }

        public int[] triangles
        {
            get => (int[])tris.Clone();
            set => tris = value != null ? (int[])value.Clone() : new int[0];
        }

        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }
    }

    /// <summary>Playing or not; no particles.</summary>
    public class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying => playing;

        public void Play(bool withChildren = true) { foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = true; }
        public void Stop(bool withChildren = true) { foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = false; }
        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    /// <summary>SetTrigger runs the action the host gave for that trigger (StandInOnTrigger), if any.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, Action> actions = new Dictionary<string, Action>();

        /// <summary>For the host: what plays when the trigger is set (e.g. the lid opening).</summary>
        public void StandInOnTrigger(string trigger, Action action) => actions[trigger] = action;

        public void SetTrigger(string name)
        {
            if (isActiveAndEnabled && actions.TryGetValue(name, out Action action)) action?.Invoke();
        }
    }

    /// <summary>Each shape drawn is written to the log.</summary>
    public static class Gizmos
    {
        static Gizmos() { StandIn.Resetting += () => color = Color.white; }

        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) => StandIn.WriteLog($"[Gizmos] line {from} -> {to} {color}");

        public static void DrawWireSphere(Vector3 center, float radius)
            => StandIn.WriteLog($"[Gizmos] wire sphere {center} radius {radius.ToString("F2", CultureInfo.InvariantCulture)} {color}");
    }
}
