// Stand-in for the Unity engine (UnityEngine): vectors, colours, textures, renderers, an orthographic
// camera looking along +z, ray casts against flat colliders facing the camera, and audio. Nothing
// is drawn or heard: the start prints what would be.
using System;
using System.Linq;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		/// <summary>
		/// Exact equality per channel here, where Unity's Color == also accepts colours that differ
		/// by only a tiny amount.
		/// </summary>
		public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }
		public override bool Equals(object o) { return o is Color c && this == c; }
		public override int GetHashCode() { return (r, g, b, a).GetHashCode(); }
	}

	public static class Mathf
	{
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator LayerMask(int mask) { return new LayerMask { value = mask }; }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
	}

	public enum TextureFormat { RGBA32 }

	public enum TextureWrapMode { Clamp }

	public class Texture : Object
	{
		public int width, height;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
		/// <summary>
		/// Does nothing here, where Unity uploads the set pixels to the graphics card.
		/// </summary>
		public void Apply(bool updateMipmaps) { }
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	public class Renderer : Component
	{
		public string sortingLayerName;
		public int sortingOrder;
		public Material material;
	}

	/// <summary>Orthographic, looking along +z: one screen pixel a world unit, the screen centred on
	/// the camera.</summary>
	public class Camera : Component
	{
		public static Camera main {
			// Takes the first camera among active objects, without the MainCamera tag check of
			// Unity's Camera.main.
			get { return Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return position - transform.position; }
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(transform.position + new Vector3(position.x, position.y, 0), new Vector3(0, 0, 1)); }
	}

	/// <summary>A flat rectangle at the object's position, facing z, as wide and high as its scale.</summary>
	public class Collider : Component
	{
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Vector3 centre = transform.position, size = transform.lossyScale;
			float t = ray.direction.z == 0 ? -1 : (centre.z - ray.origin.z) / ray.direction.z;
			Vector3 point = ray.origin + ray.direction * t;
			if (t < 0 || t > maxDistance || Math.Abs(point.x - centre.x) > size.x / 2 || Math.Abs(point.y - centre.y) > size.y / 2)
				return false;
			hitInfo.point = point;
			hitInfo.distance = t;
			return true;
		}
	}

	public static class Physics
	{
		/// <summary>The nearest hit among the colliders of active objects on the mask's layers.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit { distance = float.MaxValue };
			foreach (GameObject o in Engine.Objects.Where(o => o.activeInHierarchy && (layerMask & (1 << o.layer)) != 0)) {
				foreach (Collider c in o.GetComponents<Collider>()) {
					if (c.Raycast(ray, out RaycastHit hit, maxDistance) && hit.distance < hitInfo.distance)
						hitInfo = hit;
				}
			}
			return hitInfo.distance != float.MaxValue;
		}
	}

	public class AudioClip : Object { }

	public class AudioSource : Component
	{
		public void PlayOneShot(AudioClip clip) { Debug.Log("AudioSource plays " + clip.name); }
	}
}
