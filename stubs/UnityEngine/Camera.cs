// Stand-in for Unity's Camera: it renders nothing, but its projection math is real.
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;
		public float near = 0.3f;
		public float far = 1000f;
		public float depth;
		public RenderTexture targetTexture;

		// the first enabled camera tagged "MainCamera"
		public static Camera main
		{
			get { return Engine.Objects().Select(go => go.camera).FirstOrDefault(c => c != null && c.enabled && c.tag == "MainCamera" && c.gameObject.activeInHierarchy); }
		}

		public static Camera mainCamera { get { return main; } }

		/// <summary>
		/// Does nothing here; in Unity, Render renders the camera once.
		/// </summary>
		public void Render()
		{
		}

		/// <summary>
		/// Always the screen size here; Unity uses the camera's pixel rect and target texture.
		/// </summary>
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		float aspect { get { return (float)pixelWidth / pixelHeight; } }

		// half the height of the view at distance z in front of the camera
		float HalfHeight(float z)
		{
			return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(local.z);
			return new Vector3((local.x / (h * aspect) + 1f) / 2f, (local.y / h + 1f) / 2f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
		}
	}
}
