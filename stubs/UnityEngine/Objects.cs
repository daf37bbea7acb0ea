// Stand-in for the Unity engine (UnityEngine): objects, components and the transform tree, with only
// the members that the project calls. Every object's transform is a RectTransform, and positions
// and scales are world values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		public static void Destroy(Object obj) { Destroy(obj, 0); }

		/// <summary>
		/// Casts to GameObject, so a component passed here throws, where Unity removes only that
		/// component.
		/// </summary>
		public static void Destroy(Object obj, float t) { Engine.Destroy((GameObject)obj, t == 0 ? float.NegativeInfinity : Time.time + t); }

		/// <summary>
		/// Does nothing here. Unity keeps the object alive through scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static Object Instantiate(Object original) { return Engine.Copy((GameObject)original, null); }
	}

	public class GameObject : Object
	{
		internal bool active = true, inScene, destroyed;
		internal readonly List<Component> components = new List<Component>();
		public int layer;

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			this.inScene = inScene;
			AddComponent<RectTransform>();
			if (inScene)
				Engine.objects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			active = value;
			Engine.Wake(this);
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			Engine.Wake(this);
			return component;
		}
	}

	public class Component : Object
	{
		internal bool awoken, started;
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class MonoBehaviour : Component
	{
		public void StartCoroutine(IEnumerator routine) { Engine.StartCoroutine(this, routine); }
	}

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 position;
		public Vector3 localScale = new Vector3(1, 1, 1);

		/// <summary>
		/// Ignores the parents' scales, unlike Unity, which multiplies them in.
		/// </summary>
		public Vector3 lossyScale { get { return localScale; } }
		public Transform parent { get { return parentTransform; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public Transform Find(string n) { return children.FirstOrDefault(child => child.name == n); }
		public int GetSiblingIndex() { return parent == null ? 0 : parent.children.IndexOf(this); }

		/// <summary>
		/// worldPositionStays is ignored here, unlike Unity, where it decides whether the world or
		/// the local position is kept.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = p;
			if (p != null)
				p.children.Add(this);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
	}

	public class WaitForEndOfFrame { }

	public class WaitForSecondsRealtime
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }
}
