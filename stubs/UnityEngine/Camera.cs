// Stand-in for Unity's Camera and Screen: projection math, per-frame visibility messages and OnPostRender; a render only clears.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0.02f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public float depth;
        public int cullingMask = -1;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture;
        float _aspect = -1f;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Runtime.sceneObjects)
                {
                    if (go.destroyed || go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    foreach (Component c in go.components)
                        if (c is Camera cam && !cam.destroyed && cam.enabled) return cam;
                }
                return null;
            }
        }

        float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        /// <summary>The viewport rect scaled to the screen (or the target texture).</summary>
        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth, h = TargetHeight;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
            set
            {
                float w = TargetWidth, h = TargetHeight;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        public float aspect
        {
            get
            {
                if (_aspect > 0f) return _aspect;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
        }

        // Half the width and height of the view at camera-space depth z.
        Vector2 HalfExtent(float z)
        {
            float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        Vector3 ToLocal(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector2 e = HalfExtent(v.z);
            var local = new Vector3((v.x * 2f - 1f) * e.x, (v.y * 2f - 1f) * e.y, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 local = ToLocal(world);
            Vector2 e = HalfExtent(local.z);
            return new Vector3(local.x / e.x * 0.5f + 0.5f, local.y / e.y * 0.5f + 0.5f, local.z);
        }

        /// <summary>The point at depth z in front of the camera through that screen pixel.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return ViewportToWorldPoint(new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z));
        }

        /// <summary>Screen pixel of a world point; z is its distance along the view direction.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Rect r = pixelRect;
            Vector3 v = WorldToViewportPoint(world);
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        /// <summary>Renders now: the target (targetTexture, else the screen) is cleared to the opaque background colour
        /// (Skybox too: there is no skybox), nothing else is drawn; OnPostRender is raised.</summary>
        public void Render()
        {
            if (clearFlags == CameraClearFlags.Skybox || clearFlags == CameraClearFlags.SolidColor)
            {
                Color c = backgroundColor;
                c.a = 1f;
                if (targetTexture != null) targetTexture.image = c;
                else Screen.image = c;
            }
            Runtime.Send(gameObject, "OnPostRender", new object[0], true);
        }

        // True when the renderer's bounds are not entirely outside one of the view frustum's planes.
        internal bool Sees(Renderer r)
        {
            if ((cullingMask & (1 << r.gameObject.layer)) == 0) return false;
            Bounds b = r.bounds;
            Vector3 min = b.min, max = b.max;
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = ToLocal(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), a = aspect;
            for (int plane = 0; plane < 6; plane++)
            {
                bool allOut = true;
                foreach (Vector3 c in corners)
                {
                    float ey = orthographic ? orthographicSize : c.z * t, ex = ey * a;
                    bool outside = plane == 0 ? c.z < nearClipPlane : plane == 1 ? c.z > farClipPlane
                        : plane == 2 ? c.x > ex : plane == 3 ? c.x < -ex : plane == 4 ? c.y > ey : c.y < -ey;
                    if (!outside) { allOut = false; break; }
                }
                if (allOut) return false;
            }
            return true;
        }

        // ---- the render step: visibility from the main camera, then OnPostRender ----
        static readonly HashSet<Renderer> visible = new HashSet<Renderer>();

        internal static bool IsVisible(Renderer r) { return visible.Contains(r); }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Runtime.RenderStep += RenderStep;
            Runtime.OnReset += () =>
            {
                visible.Clear();
                RenderTexture.active = null;
                Screen.Reset();
                QualitySettings.Reset();
            };
        }

        static void RenderStep()
        {
            Camera cam = main;
            var now = new HashSet<Renderer>();
            if (cam != null)
                foreach (Renderer r in Object.FindObjectsOfType(typeof(Renderer)))
                    if (r.enabled && cam.Sees(r)) now.Add(r);
            foreach (Renderer r in visible.Where(r => !now.Contains(r)).OrderBy(r => r.id).ToList())
            {
                visible.Remove(r);
                if (!r.destroyed) Runtime.Send(r.gameObject, "OnBecameInvisible", new object[0], false);
            }
            foreach (Renderer r in now.OrderBy(r => r.id))
                if (visible.Add(r)) Runtime.Send(r.gameObject, "OnBecameVisible", new object[0], false);
            foreach (Camera c in Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToList())
                if (!c.destroyed && c.enabled && c.gameObject.activeInHierarchy) c.Render();
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        static int _width = 1280, _height = 720;
        static readonly int[,] common = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };

        public static int width { get { return _width; } }
        public static int height { get { return _height; } }
        public static bool fullScreen;
        /// <summary>The colour the screen was last cleared to (black before any render).</summary>
        internal static Color image = Color.black;
        public static Resolution currentResolution
        {
            get { return new Resolution { width = _width, height = _height, refreshRate = 60 }; }
        }

        /// <summary>Common resolutions and the current one, smallest first.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                var list = new List<Resolution>();
                for (int i = 0; i < common.GetLength(0); i++)
                    list.Add(new Resolution { width = common[i, 0], height = common[i, 1], refreshRate = 60 });
                if (!list.Any(r => r.width == _width && r.height == _height)) list.Add(currentResolution);
                return list.OrderBy(r => r.width).ThenBy(r => r.height).ToArray();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            _width = width;
            _height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset() { SetResolution(1280, 720, false); image = Color.black; }
    }
}
