// Stand-in for the Unity engine: objects, scene, components, transforms, meshes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int next_id;
		int id = ++next_id;
		internal bool destroyed;
		string object_name = "";
		public virtual string name { get => object_name; set => object_name = value; }
		public int GetInstanceID() => id;
		static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static implicit operator bool(Object o) => !Dead(o);
		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o == null ? Dead(this) : ReferenceEquals(this, o);
		public override int GetHashCode() => id;

		public static Object Instantiate(Object original) {
			if (original is GameObject g) return Clone(g, g.name + "(Clone)");
			if (original is Component c) return Clone(c.gameObject, c.gameObject.name + "(Clone)").components[c.gameObject.components.IndexOf(c)];
			Object o = (Object)original.MemberwiseClone();
			o.id = ++next_id;
			return o;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			Object o = Instantiate(original);
			Transform t = o is GameObject g ? g.transform : ((Component)o).transform;
			t.rotation = rotation;
			t.position = position;
			return o;
		}
		static GameObject Clone(GameObject src, string name) {
			GameObject g = new GameObject(name);
			g.active = src.active;
			Transform st = src.transform, t = g.transform;
			t.pos = st.pos; t.rot = st.rot; t.localScale = st.localScale;
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType());
				for (Type ty = c.GetType(); ty != typeof(Component); ty = ty.BaseType)
					foreach (FieldInfo f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(n, f.GetValue(c));
				n.gameObject = g;
				g.components.Add(n);
			}
			foreach (Transform child in st.children) Clone(child.gameObject, child.name).transform.parent = t;
			return g;
		}
		/// <summary>
		/// Destroying a Transform is silently ignored here, while Unity logs an error; this stub
		/// also calls no destroy callbacks on scripts.
		/// </summary>
		public static void DestroyImmediate(Object o) {
			if (Dead(o)) return;
			if (o is Transform) return;
			o.destroyed = true;
			if (o is GameObject g) {
				GameObject.scene.Remove(g);
				g.transform.parent = null;
				foreach (Transform child in g.transform.children.ToArray()) DestroyImmediate(child.gameObject);
				foreach (Component c in g.components) c.destroyed = true;
			}
			else if (o is Component c) c.gameObject?.components.Remove(c);
		}
		public static T[] FindObjectsOfType<T>() where T : Object {
			var list = new List<T>();
			foreach (GameObject g in GameObject.scene) {
				if (!g.activeInHierarchy) continue;
				if (g is T gt) list.Add(gt);
				foreach (Component c in g.components) if (c is T ct) list.Add(ct);
			}
			return list.ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject?.transform;
		public override string name { get => gameObject?.name; set => gameObject.name = value; }
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component {}

	public class MonoBehaviour : Behaviour {}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		public Transform transform { get; }
		public GameObject(string name) {
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			scene.Add(this);
		}
		/// <summary>
		/// Only an exact name is matched here; Unity's GameObject.Find also accepts a
		/// slash-separated path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name) => scene.Find(g => g.name == name && g.activeInHierarchy);
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			return c;
		}
		public Component GetComponent(Type type) => components.Find(c => type.IsInstanceOfType(c));
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var list = new List<T>();
			if (includeInactive || activeInHierarchy) Collect(this, list, includeInactive);
			return list.ToArray();
		}
		static void Collect<T>(GameObject g, List<T> list, bool includeInactive) {
			if (!includeInactive && !g.active) return;
			foreach (Component c in g.components) if (c is T t) list.Add(t);
			foreach (Transform child in g.transform.children) Collect(child.gameObject, list, includeInactive);
		}
	}

	public class Transform : Component
	{
		internal Vector3 pos;
		internal Quaternion rot = Quaternion.identity;
		internal readonly List<Transform> children = new List<Transform>();
		Transform parent_transform;
		public Vector3 localScale = Vector3.one;
		public Vector3 position {
			get => pos;
			set { Vector3 d = value - pos; pos = value; foreach (Transform c in children) c.position += d; }
		}
		/// <summary>
		/// The rotation can only be set in this stub; Unity's Transform.rotation can also be read.
		/// </summary>
		public Quaternion rotation {
			set {
				Quaternion d = value * Quaternion.Inverse(rot);
				rot = value;
				foreach (Transform c in children) { c.position = pos + d * (c.pos - pos); c.rotation = d * c.rot; }
			}
		}
		public Vector3 eulerAngles => rot.eulerAngles;
		public Vector3 lossyScale {
			get { Vector3 s = localScale; for (Transform p = parent_transform; p != null; p = p.parent_transform) s = new Vector3(s.x * p.localScale.x, s.y * p.localScale.y, s.z * p.localScale.z); return s; }
		}
		public Transform parent {
			get => parent_transform;
			set {
				parent_transform?.children.Remove(this);
				parent_transform = value;
				value?.children.Add(this);
			}
		}
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Vector3 TransformPoint(Vector3 p) {
			Vector3 s = lossyScale;
			return pos + rot * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public int[] triangles = new int[0];
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Material : Object {}

	public class Renderer : Component
	{
		public Material sharedMaterial;
	}

	public static class Resources
	{
		/// <summary>
		/// This stub does nothing, whereas Unity frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) {}
	}
}
