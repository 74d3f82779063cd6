// Stand-in for the Unity components and helpers that the scripts use: Animator, AudioSource,
// SpriteRenderer, Sprite, BoxCollider2D, ParticleSystem, WaitForSeconds, Coroutine and
// HideInInspector. They keep the values the scripts set; the host reads them to draw the screen.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		/// <summary>The last trigger set while the object was active; cleared when it is enabled again.</summary>
		public string lastTrigger { get; internal set; }

		public void SetTrigger (string name)
		{
			if (gameObject.activeInHierarchy)
				lastTrigger = name;
		}
	}

	public class AudioSource : Behaviour
	{
		public float volume { get; set; } = 1;

		/// <summary>How many times the source has played; a disabled or inactive source does not play.</summary>
		public int plays { get; private set; }

		public void Play ()
		{
			if (isActiveAndEnabled)
				plays++;
		}
	}

	public class Sprite : Object
	{
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class BoxCollider2D : Behaviour
	{
	}

	public class ParticleSystem : Component
	{
		public Color startColor { get; set; }
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal double resumeAt;
		internal WWW www;
		internal bool stopped;
	}

	[AttributeUsage (AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}
}
