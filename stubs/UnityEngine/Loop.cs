// Stand-in only (no such class in Unity): the frame loop that the start and the tests drive in
// place of the Unity player. It keeps the scene, sends the messages, runs coroutines, Invoke,
// tweens and rendering callbacks, delivers touches and keys, and loads scenes by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Loop
	{
		internal class Timer { public MonoBehaviour owner; public string method; public double at; public Action call; }

		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Timer> timers = new List<Timer>();
		internal static int frameCount;
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly List<(Object obj, double at)> pendingDestroys = new List<(Object, double)>();
		static string pendingScene;
		static bool inFrame;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested;
		/// <summary>Exceptions thrown by the game's messages and coroutines; each is also printed.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		/// <summary>Ends the current scene's objects, then builds the named one; inside a frame, at its end.</summary>
		public static void LoadScene(string name)
		{
			if (inFrame) { pendingScene = name; return; }
			foreach (GameObject go in roots.ToList()) MarkDestroyed(go);
			roots.Clear();
			coroutines.Clear();
			timers.Clear();
			pendingDestroys.Clear();
			DG.Tweening.DOTween.Clear();
			Soomla.Store.SoomlaStore.Reset();
			scenes[name]();
		}

		/// <summary>Takes a built object out of the scene, as a prefab asset that gets no messages.</summary>
		public static GameObject Asset(GameObject go)
		{
			roots.Remove(go);
			go.isAsset = true;
			return go;
		}

		public static void Frame()
		{
			inFrame = true;
			frameCount++;
			Time.deltaTime = 1f / 60f;
			Time.time += 1.0 / 60.0;
			for (bool again = true; again;) {
				again = false;
				foreach (MonoBehaviour b in Behaviours().Where(b => !b.started).ToList()) {
					if (b.started || !b.enabled || !b.gameObject.activeInHierarchy) continue;
					b.started = again = true;
					if (Send(b, "Start") is System.Collections.IEnumerator routine) b.StartCoroutine(routine);
				}
			}
			foreach (MonoBehaviour b in Behaviours().ToList()) {
				if (b.started && b.enabled && b.gameObject.activeInHierarchy) Send(b, "Update");
			}
			foreach (Coroutine c in coroutines.ToList()) {
				if (!c.done && coroutines.Contains(c) && c.Ready) c.Step();
			}
			foreach (Timer t in timers.Where(t => Time.time + 1e-6 >= t.at).ToList()) {
				if (!timers.Remove(t)) continue;
				if (t.owner == null && !ReferenceEquals(t.owner, null)) continue;
				try { t.call(); } catch (Exception e) { Report(e); }
			}
			DG.Tweening.DOTween.Step(Time.deltaTime);
			GL.drawn.Clear();
			foreach (Camera cam in SceneObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).Where(c => c != null).ToList()) {
				foreach (string message in new[] { "OnPreRender", "OnPostRender" }) {
					foreach (MonoBehaviour b in cam.gameObject.components.OfType<MonoBehaviour>().ToList()) {
						if (b.enabled) Send(b, message);
					}
				}
			}
			foreach (Coroutine c in coroutines.Where(c => c.atEndOfFrame).ToList()) {
				if (coroutines.Contains(c)) c.Step();
			}
			foreach (var d in pendingDestroys.Where(d => Time.time + 1e-6 >= d.at).ToList()) {
				pendingDestroys.Remove(d);
				DestroyNow(d.obj);
			}
			Input.mouseDown = false;
			Input.keyDown = null;
			inFrame = false;
			if (pendingScene != null) {
				string name = pendingScene;
				pendingScene = null;
				LoadScene(name);
			}
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds * 60f);
			for (int i = 0; i < frames && !QuitRequested; i++) Frame();
		}

		/// <summary>A touch at a screen point: Input.GetMouseButtonDown(0) is true for one frame.</summary>
		public static void Tap(Vector2 screenPoint)
		{
			Input.mousePosition = screenPoint;
			Input.mouseDown = true;
			Frame();
		}

		public static void Key(KeyCode key)
		{
			Input.keyDown = key;
			Frame();
		}

		/// <summary>The application is paused or resumed by the system.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in Behaviours().ToList()) Send(b, "OnApplicationPause", paused);
		}

		/// <summary>The scene's root objects.</summary>
		public static GameObject[] Roots() { return roots.ToArray(); }

		internal static IEnumerable<GameObject> SceneObjects()
		{
			var stack = new Stack<Transform>(roots.ToList().Select(r => r.transform).Reverse());
			while (stack.Count > 0) {
				Transform t = stack.Pop();
				yield return t.gameObject;
				for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
			}
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToList());
		}

		internal static object Send(MonoBehaviour b, string message, params object[] args)
		{
			var key = (b.GetType(), message);
			if (!methods.TryGetValue(key, out MethodInfo m)) {
				for (Type t = b.GetType(); m == null && t != null; t = t.BaseType) {
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
				}
				methods[key] = m;
			}
			if (m == null) return null;
			try {
				return m.Invoke(b, args);
			} catch (TargetInvocationException e) {
				Report(e.InnerException);
				return null;
			}
		}

		internal static void Call(MonoBehaviour b, string method)
		{
			if (Send(b, method) == null && methods[(b.GetType(), method)] == null) {
				Debug.LogWarning("Trying to Invoke method: " + b.GetType().Name + "." + method + " couldn't be called.");
			}
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Console.WriteLine("Exception: " + e);
		}

		internal static void AddTimer(MonoBehaviour owner, float seconds, Action call, string method = null)
		{
			timers.Add(new Timer { owner = owner, method = method, at = Time.time + seconds, call = call });
		}

		internal static void Wake(MonoBehaviour b)
		{
			if (!b.awoken) {
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.enabled && !b.onEnabled && b.gameObject.activeInHierarchy) {
				b.onEnabled = true;
				Send(b, "OnEnable");
			}
		}

		internal static void Disable(MonoBehaviour b)
		{
			if (!b.onEnabled) return;
			b.onEnabled = false;
			Send(b, "OnDisable");
		}

		static List<GameObject> Subtree(GameObject go)
		{
			var list = new List<GameObject> { go };
			for (int i = 0; i < list.Count; i++) list.AddRange(list[i].transform.children.Select(c => c.gameObject));
			return list;
		}

		internal static void HierarchyChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (!wasActive && now) Activated(go);
			else if (wasActive && !now) {
				foreach (GameObject g in Subtree(go)) {
					foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList()) {
						Disable(b);
						coroutines.RemoveAll(c => c.owner == b);
					}
				}
			}
		}

		internal static void Activated(GameObject go)
		{
			var stack = new Stack<GameObject>();
			stack.Push(go);
			while (stack.Count > 0) {
				GameObject g = stack.Pop();
				if (!g.activeInHierarchy) continue;
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList()) {
					if (g.activeInHierarchy && b.gameObject == g) Wake(b);
				}
				for (int i = g.transform.children.Count - 1; i >= 0; i--) stack.Push(g.transform.children[i].gameObject);
			}
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			pendingDestroys.Add((obj, Time.time + t));
		}

		static void DestroyNow(Object obj)
		{
			if (!(obj is GameObject go) || !go) return;
			go.SetActive(false);
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			roots.Remove(go);
			MarkDestroyed(go);
		}

		static void MarkDestroyed(GameObject go)
		{
			foreach (GameObject g in Subtree(go)) {
				g.destroyed = true;
				foreach (Component c in g.components) {
					c.destroyed = true;
					coroutines.RemoveAll(x => ReferenceEquals(x.owner, c));
					timers.RemoveAll(x => ReferenceEquals(x.owner, c));
				}
			}
		}

		/// <summary>Instantiate: copies the hierarchy and its components' serialized fields, with
		/// references into the original pointing at their clones; the clone is a scene root.</summary>
		internal static GameObject Clone(GameObject original, bool activate = true)
		{
			var map = new Dictionary<Object, Object>();
			var pairs = new List<(Component from, Component to)>();
			GameObject clone = CloneTree(original, null, map, pairs);
			clone.name = original.name + "(Clone)";
			foreach (var p in pairs) Serializer.CopyFields(p.from, p.to, map);
			if (activate) Activated(clone);
			return clone;
		}

		static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			var types = original.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
			var go = new GameObject(original.name, types) { tag = original.tag };
			roots.Remove(go);
			if (!original.activeSelf) go.SetActive(false);
			Transform t = go.transform;
			t.localPosition = original.transform.localPosition;
			t.localScale = original.transform.localScale;
			if (t is RectTransform r && original.transform is RectTransform o) {
				r.anchorMin = o.anchorMin; r.anchorMax = o.anchorMax; r.pivot = o.pivot;
				r.anchoredPosition = o.anchoredPosition; r.sizeDelta = o.sizeDelta;
			}
			if (parent != null) {
				t.parentTransform = parent;
				parent.children.Add(t);
			} else {
				roots.Add(go);
			}
			map[original] = go;
			map[original.transform] = t;
			foreach (Component c in original.components.Skip(1)) {
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
				pairs.Add((c, copy));
				if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
			}
			foreach (Transform child in original.transform.children) CloneTree(child.gameObject, t, map, pairs);
			return go;
		}
	}

	public static class Time
	{
		/// <summary>
		/// An internal double field in this stub, so game code cannot read it; Unity offers
		/// Time.time as a public read-only float property.
		/// </summary>
		internal static double time;
		/// <summary>
		/// Always one sixtieth of a second in this stub, because every Loop.Frame sets it to that;
		/// in Unity it is the measured duration of the last frame.
		/// </summary>
		public static float deltaTime { get; internal set; } = 1f / 60f;
	}

	/// <summary>
	/// Holds only Escape in this stub, where Unity's KeyCode lists every key and mouse or joystick
	/// button.
	/// </summary>
	public enum KeyCode { Escape }

	public static class Input
	{
		internal static bool mouseDown;
		internal static KeyCode? keyDown;
		public static Vector3 mousePosition { get; internal set; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetKeyDown(KeyCode key) { return keyDown == key; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed values in this stub, a 720 by 1280 portrait screen at 320 dpi; Unity reports the
		/// real device's resolution and density.
		/// </summary>
		public static int width { get { return 720; } }
		public static int height { get { return 1280; } }
		public static float dpi { get { return 320f; } }
		/// <summary>
		/// Only stored in this stub and has no effect, where Unity applies the value to the
		/// device's screen dimming.
		/// </summary>
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public static class Application
	{
		/// <summary>
		/// Only stored in this stub; Loop.Frame advances one sixtieth of a second whatever value is
		/// set, where Unity paces its frames by this value.
		/// </summary>
		public static int targetFrameRate { get; set; }
		/// <summary>The device's language; this stand-in's device speaks English.</summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static void LoadLevel(string name) { Loop.LoadScene(name); }
		/// <summary>
		/// Only sets the flag that stops Loop.Run in this stub, and the current frame carries on.
		/// Unity closes the player and sends OnApplicationQuit first.
		/// </summary>
		public static void Quit() { Loop.QuitRequested = true; }
		/// <summary>
		/// Prints the address in this stub instead of opening it in a browser as Unity does.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
	}
}
