// Stands in for the engine's Camera (perspective projection only) and Screen.
namespace UnityEngine
{
	public static class Screen
	{
		static int w = 1280, h = 720;
		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; }
		internal static void Reset() { w = 1280; h = 720; }
	}

	// Screen points have their origin bottom-left, in pixels; their z is the depth along the camera's forward.
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;

		public float pixelWidth { get { return Screen.width; } }
		public float pixelHeight { get { return Screen.height; } }
		public float aspect { get { return pixelWidth / pixelHeight; } }

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType(typeof(Camera)))
					if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		float HalfTan() { return (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		// Camera-space point at depth 1 that shows at the screen point.
		Vector3 ViewDir(Vector3 p)
		{
			float t = HalfTan();
			return new Vector3((p.x / pixelWidth * 2f - 1f) * t * aspect, (p.y / pixelHeight * 2f - 1f) * t, 1f);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 d = transform.rotation * ViewDir(position);
			return new Ray(transform.position + d * nearClipPlane, d);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return transform.position + transform.rotation * (ViewDir(position) * position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = HalfTan();
			float nx = p.x / (p.z * t * aspect), ny = p.y / (p.z * t);
			return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, p.z);
		}
	}
}
