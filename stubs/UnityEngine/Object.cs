// Stand-in for the Unity engine: objects, game objects, components and the messages they get.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static T FindObjectOfType<T>() where T : Component
		{
			return Loop.SceneObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
		}

		/// <summary>
		/// Loop.DestroyNow removes only game objects. A component or asset passed in is dropped
		/// from the list when its time comes and stays alive, where Unity destroys a component too.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f) { Loop.ScheduleDestroy(obj, t); }

		/// <summary>
		/// The cast makes this accept only a GameObject in this stub, where Unity also clones a
		/// component along with its game object and returns the copied component.
		/// </summary>
		public static Object Instantiate(Object original) { return Loop.Clone((GameObject)original); }

		/// <summary>
		/// The rotation argument is ignored because this stub's transforms have no rotation. The
		/// clone is built inactive and only woken after it has been moved, so Awake and OnEnable
		/// already see the new position.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject clone = Loop.Clone((GameObject)original, false);
			clone.transform.position = position;
			Loop.Activated(clone);
			return clone;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		bool active = true;

		/// <summary>
		/// A plain field that takes any string in this stub, where Unity throws when a tag is not
		/// defined in its tag manager.
		/// </summary>
		public string tag = "Untagged";
		public Transform transform { get; internal set; }
		public GameObject gameObject { get { return this; } }

		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			transform.gameObject = this;
			components.Add(transform);
			Loop.roots.Add(this);
			foreach (Type t in types) {
				if (t != typeof(RectTransform)) AddComponent(t);
			}
		}

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy {
			get {
				if (!active || destroyed) return false;
				Transform p = transform.parent;
				return p == null ? !isAsset && Loop.roots.Contains(this) : p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (destroyed || active == value) return;
			bool was = activeInHierarchy;
			active = value;
			Loop.HierarchyChanged(this, was);
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components) {
				if (c is T t) return t;
			}
			return null;
		}

		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
		{
			var found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive) where T : class
		{
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(components.OfType<T>());
			foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach (Type need in r.types) {
					if (GetComponent(need) == null) AddComponent(need);
				}
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			Serializer.FillNulls(c);
			components.Add(c);
			if (c is MonoBehaviour mb && activeInHierarchy) Loop.Wake(mb);
			return c;
		}

		/// <summary>
		/// An unknown tag simply finds nothing in this stub and gives an empty array, where Unity
		/// throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Loop.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public Camera camera { get { return GetComponent<Camera>(); } }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled {
			get { return isEnabled; }
			set {
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour mb && gameObject.activeInHierarchy) {
					if (value) Loop.Wake(mb); else Loop.Disable(mb);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, onEnabled, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy) {
				Debug.LogWarning("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			Loop.coroutines.Add(co);
			co.Step();
			return co;
		}

		public void StopCoroutine(IEnumerator routine) { Loop.coroutines.RemoveAll(c => c.routine == routine); }
		public void StopCoroutine(Coroutine routine) { Loop.coroutines.Remove(routine); }
		public void Invoke(string methodName, float time) { Loop.AddTimer(this, time, () => Loop.Call(this, methodName), methodName); }
		public void CancelInvoke(string methodName) { Loop.timers.RemoveAll(t => t.owner == this && t.method == methodName); }
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		internal Transform parentTransform;

		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent { get { return parentTransform; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public Transform FindChild(string n) { return children.FirstOrDefault(c => c.name == n); }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		internal Vector3 lossyScale {
			get {
				Vector3 s = parentTransform == null ? new Vector3(1, 1, 1) : parentTransform.lossyScale;
				return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
			}
		}

		/// <summary>
		/// Built only from each parent's position and scale, because this stub's transforms have no
		/// rotation; Unity also applies every parent's rotation. For example, a parent at x 10 with
		/// scale 2 puts a local x of 3 at world x 16.
		/// </summary>
		public Vector3 position {
			get {
				if (parentTransform == null) return localPosition;
				Vector3 s = parentTransform.lossyScale, p = parentTransform.position;
				return new Vector3(p.x + s.x * localPosition.x, p.y + s.y * localPosition.y, p.z + s.z * localPosition.z);
			}
			set {
				if (parentTransform == null) { localPosition = value; return; }
				Vector3 s = parentTransform.lossyScale, p = parentTransform.position;
				localPosition = new Vector3(Div(value.x - p.x, s.x), Div(value.y - p.y, s.y), Div(value.z - p.z, s.z));
			}
		}

		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			GameObject go = gameObject;
			bool was = go.activeInHierarchy;
			Vector3 world = position;
			if (parentTransform != null) parentTransform.children.Remove(this);
			else Loop.roots.Remove(go);
			parentTransform = p;
			if (p != null) p.children.Add(this);
			else Loop.roots.Add(go);
			if (worldPositionStays) position = world;
			Loop.HierarchyChanged(go, was);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition, sizeDelta;

		public Vector2 offsetMin {
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, pivot); }
		}

		public Vector2 offsetMax {
			get { return anchoredPosition + Vector2.Scale(sizeDelta, new Vector2(1 - pivot.x, 1 - pivot.y)); }
			set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); }
		}

		/// <summary>
		/// Gives only the size in this stub, and x and y are always 0, where Unity places the
		/// rectangle relative to the pivot at minus pivot times size.
		/// </summary>
		public Rect rect {
			get {
				Vector2 size = parent is RectTransform p ? p.rect.size : Vector2.zero;
				return new Rect(0, 0, sizeDelta.x + (anchorMax.x - anchorMin.x) * size.x, sizeDelta.y + (anchorMax.y - anchorMin.y) * size.y);
			}
		}
	}

	public class Coroutine
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done, atEndOfFrame;
		internal int readyFrame;
		internal double resumeAt;
		internal WWW www;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

		internal bool Ready { get { return !atEndOfFrame && Loop.frameCount >= readyFrame && Time.time + 1e-6 >= resumeAt && (www == null || www.isDone); } }

		internal void Step()
		{
			atEndOfFrame = false;
			www = null;
			bool more;
			try {
				more = routine.MoveNext();
			} catch (Exception e) {
				Loop.Report(e);
				more = false;
			}
			if (!more) {
				done = true;
				Loop.coroutines.Remove(this);
				return;
			}
			readyFrame = Loop.frameCount + 1;
			resumeAt = 0;
			object current = routine.Current;
			// Any other yielded value, including another Coroutine, resumes on the next frame in
			// this stub, where Unity waits for a yielded coroutine to finish.
			if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
			else if (current is WaitForEndOfFrame) { atEndOfFrame = true; readyFrame = Loop.frameCount; }
			else if (current is WWW request) www = request;
		}
	}

	// Unity's serializer, as far as the scripts rely on it: what a component holds in its
	// serialized fields, filled where null and copied on Instantiate.
	static class Serializer
	{
		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) yield return f;
				}
			}
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string);
		}

		internal static void FillNulls(object target)
		{
			foreach (FieldInfo f in Fields(target.GetType())) {
				if (f.GetValue(target) != null) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(target, "");
				else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
				else if (IsSerializableClass(t) && t.GetConstructor(Type.EmptyTypes) != null) f.SetValue(target, Activator.CreateInstance(t));
			}
		}

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map));
		}

		static object Copy(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			Type t = v.GetType();
			if (v is Array a) {
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map), i);
				return copy;
			}
			if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var copy = (IList)Activator.CreateInstance(t);
				foreach (object item in list) copy.Add(Copy(item, map));
				return copy;
			}
			if (IsSerializableClass(t) && t.GetConstructor(Type.EmptyTypes) != null) {
				object copy = Activator.CreateInstance(t);
				CopyFields(v, copy, map);
				return copy;
			}
			return v;
		}
	}
}
