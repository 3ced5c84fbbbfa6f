// Stand-in for the Unity engine: built-in components (sound, animation, camera, 2-D physics,
// drawing), yield instructions and attributes. Nothing plays or draws: each keeps what the game
// set, so that a run can read it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop, mute;
		public float volume = 1f, pitch = 1f;
		/// <summary>Stand-in record: the names of the clips played, in order.</summary>
		[NonSerialized] public List<string> played = new List<string>();

		public void Play() { played.Add(clip.name); }
		public void Stop() { }
		public void PlayOneShot(AudioClip c) { played.Add(c.name); }
		public void PlayOneShot(AudioClip c, float volumeScale) { played.Add(c.name); }
	}

	public struct AnimatorStateInfo
	{
		public int nameHash;
		public float normalizedTime;
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;
		/// <summary>Stand-in record: the triggers set, in order.</summary>
		[NonSerialized] public List<string> triggers = new List<string>();
		[NonSerialized] List<(string trigger, float seconds, Action call)> events = new List<(string, float, Action)>();
		int stateHash;
		float stateTime;

		/// <summary>Stand-in only: an animation event, called a set time after the trigger is set,
		/// as a clip's event would be.</summary>
		public void AddEvent(string trigger, float seconds, Action call) { events.Add((trigger, seconds, call)); }

		public void SetTrigger(string name)
		{
			triggers.Add(name);
			foreach (var e in events.Where(e => e.trigger == name)) {
				Loop.AddTimer(null, e.seconds, () => { if (gameObject.activeInHierarchy) e.call(); });
			}
		}

		public void ResetTrigger(string name) { triggers.Remove(name); }
		/// <summary>
		/// Hashes with string.GetHashCode, unlike Unity, whose state hashes come from
		/// Animator.StringToHash, so the two values do not match.
		/// </summary>
		public void Play(string name) { stateHash = name.GetHashCode(); stateTime = 0; }
		public void Play(int hash, int layer, float normalizedTime) { stateHash = hash; stateTime = normalizedTime; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { nameHash = stateHash, normalizedTime = stateTime }; }
		/// <summary>
		/// Does nothing in this stub, unlike Unity, where it advances the animator by deltaTime.
		/// </summary>
		public void Update(float deltaTime) { }
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		public static Camera main {
			get {
				return Loop.SceneObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
					.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
			}
		}

		float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z);
		}
	}

	public class Collider2D : Behaviour { }

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
	}

	public static class Physics2D
	{
		/// <summary>With a zero direction: the collider of an active object whose box holds the point.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			// The direction is never used, and boxes ignore rotation and collider offset, unlike
			// Unity, which casts along the direction; the first matching object in scene order is
			// returned.
			foreach (GameObject g in Loop.SceneObjects().Where(g => g.activeInHierarchy).ToList()) {
				var box = g.GetComponent<BoxCollider2D>();
				if (box == null || !box.enabled) continue;
				Vector3 c = g.transform.position, s = g.transform.lossyScale;
				if (Math.Abs(origin.x - c.x) <= box.size.x * Math.Abs(s.x) / 2 && Math.Abs(origin.y - c.y) <= box.size.y * Math.Abs(s.y) / 2) {
					return new RaycastHit2D { collider = box };
				}
			}
			return new RaycastHit2D();
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public bool SetPass(int pass) { return true; }
	}

	public static class GL
	{
		public const int LINES = 1;
		public const int QUADS = 7;
		/// <summary>Stand-in record: the vertices drawn in the last frame.</summary>
		public static readonly List<Vector3> drawn = new List<Vector3>();
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void TexCoord2(float x, float y) { }
		public static void Vertex3(float x, float y, float z) { drawn.Add(new Vector3(x, y, z)); }
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForEndOfFrame { }

	public class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class HeaderAttribute : PropertyAttribute
	{
		public HeaderAttribute(string header) { }
	}

	public class TooltipAttribute : PropertyAttribute
	{
		public TooltipAttribute(string tooltip) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public readonly Type[] types;
		public RequireComponent(Type type) { types = new[] { type }; }
	}
}
