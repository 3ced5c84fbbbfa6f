// Stand-in for the Unity engine: UI components, UnityEvents and drag events. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Listeners added with AddListener are runtime ones, not serialized.</summary>
	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke() { foreach (UnityAction call in listeners.ToList()) call(); }
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		[NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToList()) call(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData { }

	public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }

	public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
		public Color color = Color.black;
	}

	public class Image : Behaviour
	{
		public Sprite sprite;
		public Color color = Color.white;
		public float fillAmount = 1f;
		[SerializeField] Material materialAsset;
		/// <summary>
		/// In Unity an Image with no material assigned returns the shared default material; this
		/// stub instead creates a new Material on first read and keeps it.
		/// </summary>
		public Material material { get { return materialAsset ?? (materialAsset = new Material()); } set { materialAsset = value; } }
	}

	public class Button : Behaviour
	{
		public Events.UnityEvent onClick = new Events.UnityEvent();
		public bool interactable = true;
	}

	public class Toggle : Behaviour
	{
		ToggleGroup m_Group;
		bool m_IsOn;
		/// <summary>
		/// Unity takes a toggle out of its previous group and registers it only once; this setter
		/// just appends it to the new group, so reassigning lists it again.
		/// </summary>
		public ToggleGroup group { get { return m_Group; } set { m_Group = value; value?.toggles.Add(this); } }
		// Turning one toggle of a group on turns the others off.
		public bool isOn {
			get { return m_IsOn; }
			set {
				m_IsOn = value;
				// This stub has no onValueChanged, so nothing fires when a toggle or its group
				// partners change; Unity invokes it.
				if (value && m_Group != null) foreach (Toggle other in m_Group.toggles) if (other != this) other.m_IsOn = false;
			}
		}
	}

	public class ToggleGroup : Behaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();
	}

	public class ScrollRect : Behaviour
	{
		/// <summary>
		/// A plain field here, so setting it moves no content, unlike Unity's property.
		/// </summary>
		public float horizontalNormalizedPosition;
		public Vector2 velocity;
	}
}
