// Stand-in of the Unity engine (UnityEngine): Camera with orthographic projection math (perspective
// is not modelled) and a Render that only clears the target; RectTransformUtility.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public partial class Camera : Behaviour
    {
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] Color m_BackgroundColor = new Color(49 / 255f, 77 / 255f, 121 / 255f, 0f);
        [SerializeField] RenderTexture m_TargetTexture;
        float? aspectValue;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main => Engine.AllComponents(false).OfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        // The target texture's size, else the screen's.
        public int pixelWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        public int pixelHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
        public float aspect
        {
            get => aspectValue ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight);
            set => aspectValue = value;
        }

        // Viewport (0..1 across the view, z = distance along the camera's forward) <-> world.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = orthographicSize;
            return new Vector3(local.x / (2f * h * aspect) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = orthographicSize;
            var local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        // From the near plane along the camera's forward.
        public Ray ScreenPointToRay(Vector3 position)
        {
            var p = ScreenToViewportPoint(position);
            p.z = nearClipPlane;
            return new Ray(ViewportToWorldPoint(p), transform.forward);
        }

        // No rasteriser: the target is cleared to the background colour and nothing is drawn.
        public void Render()
        {
            if (m_TargetTexture != null && (m_ClearFlags == CameraClearFlags.SolidColor || m_ClearFlags == CameraClearFlags.Skybox))
                m_TargetTexture.Fill(m_BackgroundColor);
        }
    }

    public static class RectTransformUtility
    {
        // The screen point on the rect's plane (seen through cam, or straight on for a null camera) in the rect's local space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            var normal = rect.rotation * Vector3.back;
            float along = Vector3.Dot(normal, ray.direction);
            if (Mathf.Approximately(along, 0f)) return false;
            float t = Vector3.Dot(normal, rect.position - ray.origin) / along;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(t));
            return true;
        }
    }
}
