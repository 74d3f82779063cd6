// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform and RectTransform, with Instantiate, Destroy, SetActive and SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		public static T Instantiate<T> (T original) where T : Object
		{
			// Only a GameObject original works here, and casting a component original throws.
			// Unity instead clones the component's whole object and returns the matching
			// component.
			var source = (GameObject)(Object)original;
			return (T)(Object)source.Clone (source.transform.position);
		}

		public static T Instantiate<T> (T original, Transform parent) where T : Object
		{
			var clone = ((GameObject)(Object)original).Clone (Vector3.zero);
			clone.transform.parent = parent;
			clone.transform.localPosition = ((GameObject)(Object)original).transform.localPosition;
			return (T)(Object)clone;
		}

		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)(Object)((GameObject)(Object)original).Clone (position);
		}

		public static void Destroy (Object obj, float t = 0)
		{
			Engine.Destroy (obj, t);
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component> ();
		internal bool destroyed;

		public Transform transform { get; private set; }
		public GameObject gameObject => this;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject (string name, params Type[] components)
		{
			this.name = name;
			transform = components.Contains (typeof (RectTransform)) ? new RectTransform () : new Transform ();
			transform.gameObject = this;
			foreach (var type in components.Where (t => t != typeof (RectTransform)))
				AddComponent (type);
		}

		public Component AddComponent (Type type)
		{
			return Attach ((Component)Activator.CreateInstance (type));
		}

		public T AddComponent<T> () where T : Component
		{
			return (T)AddComponent (typeof (T));
		}

		Component Attach (Component c)
		{
			c.gameObject = this;
			components.Add (c);
			if (c is MonoBehaviour b)
				Engine.behaviours.Add (b);
			return c;
		}

		public T GetComponent<T> ()
		{
			if (transform is T t)
				return t;
			return components.OfType<T> ().FirstOrDefault ();
		}

		/// <summary>Calls the method on every behaviour of this object, at any visibility.</summary>
		public void SendMessage (string methodName)
		{
			foreach (var b in components.OfType<MonoBehaviour> ().ToArray ())
				b.Send (methodName);
		}

		public void SetActive (bool value)
		{
			if (activeSelf == value)
				return;
			activeSelf = value;
			foreach (var obj in Subtree ()) {
				foreach (var c in obj.components.ToArray ()) {
					if (!obj.activeInHierarchy) {
						// Deactivating sends no OnDisable here, unlike Unity, which calls it on
						// each behaviour that leaves the active hierarchy.
						if (c is MonoBehaviour b) {
							b.enableSent = false;
							Engine.StopRoutines (b);
						}
					} else if (c is Animator a) {
						a.lastTrigger = null;
					} else if (c is MonoBehaviour b && b.enabled) {
						b.Enable ();
					}
				}
			}
		}

		IEnumerable<GameObject> Subtree ()
		{
			yield return this;
			foreach (var child in transform.children.ToArray ())
				foreach (var obj in child.gameObject.Subtree ())
					yield return obj;
		}

		internal void Destroyed ()
		{
			foreach (var obj in Subtree ()) {
				obj.destroyed = true;
				foreach (var b in obj.components.OfType<MonoBehaviour> ())
					Engine.Forget (b);
			}
		}

		/// <summary>Copies this object, its components and children, as Instantiate does.</summary>
		internal GameObject Clone (Vector3 position)
		{
			var clone = Copy ();
			clone.name = name + "(Clone)";
			clone.transform.position = position;
			return clone;
		}

		GameObject Copy ()
		{
			var clone = transform is RectTransform ? new GameObject (name, typeof (RectTransform)) : new GameObject (name);
			clone.activeSelf = activeSelf;
			clone.transform.CopyFrom (transform);
			foreach (var c in components)
				clone.Attach (c.Copy ());
			foreach (var child in transform.children)
				child.gameObject.Copy ().transform.Attach (clone.transform);
			return clone;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T> ()
		{
			return gameObject.GetComponent<T> ();
		}

		internal virtual Component Copy ()
		{
			// A shallow copy: fields pointing into the original's hierarchy keep pointing at the
			// original, whereas Unity redirects such references to the matching clones.
			return (Component)MemberwiseClone ();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
		public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, enableSent, started;

		public Coroutine StartCoroutine (IEnumerator routine)
		{
			return Engine.Start (this, routine);
		}

		public void Invoke (string methodName, float time)
		{
			Engine.Invoke (this, methodName, time);
		}

		public void CancelInvoke (string methodName)
		{
			Engine.CancelInvoke (this, methodName);
		}

		/// <summary>Sends Awake the first time, then OnEnable once for each time the behaviour becomes active.</summary>
		internal void Enable ()
		{
			if (!awoken) {
				awoken = true;
				this.Send ("Awake");
			}
			if (!enableSent) {
				enableSent = true;
				this.Send ("OnEnable");
			}
		}

		internal override Component Copy ()
		{
			var copy = (MonoBehaviour)base.Copy ();
			copy.awoken = copy.enableSent = copy.started = false;
			return copy;
		}
	}

	public class Transform : Component
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform> ();

		public Vector3 localPosition { get; set; }
		public Vector3 localEulerAngles { get; set; }
		public Vector3 localScale { get; set; } = new Vector3 (1, 1, 1);

		/// <summary>
		/// Only positions add up here, whereas Unity also applies the parents' rotation and scale.
		/// </summary>
		public Vector3 position {
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}

		/// <summary>Setting the parent appends the child last and keeps its world position.</summary>
		public Transform parent {
			get => parentTransform;
			set {
				var world = position;
				parentTransform?.children.Remove (this);
				parentTransform = null;
				value?.children.Add (this);
				parentTransform = value;
				position = world;
			}
		}

		public int childCount => children.Count;

		public Transform GetChild (int index)
		{
			return children [index];
		}

		internal void Attach (Transform newParent)
		{
			newParent.children.Add (this);
			parentTransform = newParent;
		}

		internal virtual void CopyFrom (Transform source)
		{
			localPosition = source.localPosition;
			localEulerAngles = source.localEulerAngles;
			localScale = source.localScale;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }

		internal override void CopyFrom (Transform source)
		{
			base.CopyFrom (source);
			anchoredPosition = ((RectTransform)source).anchoredPosition;
		}
	}
}
