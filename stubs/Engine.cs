// Stand-in for the Unity player loop (Unity is the host and is not rebuilt): a simulated clock that
// runs frames of 0.02 s and sends Start, Update, due Invokes, coroutines and delayed Destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float frame = 0.02f;
		const double epsilon = 1e-4;

		internal static double time;
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour> ();
		static readonly List<Coroutine> routines = new List<Coroutine> ();
		static readonly List<(MonoBehaviour owner, string method, double at)> invokes = new List<(MonoBehaviour, string, double)> ();
		static readonly List<(Object target, double at)> destroys = new List<(Object, double)> ();

		/// <summary>Runs as many frames as fit in the given time.</summary>
		public static void Advance (float seconds)
		{
			for (int n = (int)Math.Round (seconds / frame); n > 0; n--)
				Frame ();
		}

		/// <summary>Drops every object and timer.</summary>
		public static void Reset ()
		{
			time = 0;
			behaviours.Clear ();
			routines.Clear ();
			invokes.Clear ();
			destroys.Clear ();
		}

		static bool Due (double at) => time >= at - epsilon;

		static void Frame ()
		{
			time += frame;
			foreach (var b in behaviours.ToArray ()) {
				if (b.isActiveAndEnabled) {
					// Awake and OnEnable for a behaviour added to an active object arrive here at
					// the next frame, while Unity sends them during AddComponent or Instantiate.
					b.Enable ();
					if (!b.started) {
						b.started = true;
						b.Send ("Start");
					}
				}
			}
			foreach (var b in behaviours.ToArray ())
				if (b.isActiveAndEnabled)
					b.Send ("Update");
			foreach (var i in invokes.ToArray ()) {
				if (Due (i.at) && invokes.Remove (i))
					i.owner.Send (i.method);
			}
			foreach (var r in routines.ToArray ()) {
				if (!r.stopped && (r.www != null ? r.www.isDone : Due (r.resumeAt)))
					Step (r);
			}
			routines.RemoveAll (r => r.stopped);
			foreach (var d in destroys.ToArray ()) {
				if (Due (d.at) && destroys.Remove (d))
					DestroyNow (d.target);
			}
		}

		internal static Coroutine Start (MonoBehaviour owner, IEnumerator routine)
		{
			var r = new Coroutine { owner = owner, routine = routine };
			routines.Add (r);
			Step (r);
			return r;
		}

		static void Step (Coroutine r)
		{
			r.www = null;
			try {
				if (!r.routine.MoveNext ()) {
					r.stopped = true;
					return;
				}
			} catch (Exception e) {
				r.stopped = true;
				Console.Error.WriteLine (e);
				return;
			}
			switch (r.routine.Current) {
			case WaitForSeconds w:
				r.resumeAt = time + w.seconds;
				break;
			case WWW www:
				r.www = www;
				break;
			default:
				r.resumeAt = time + frame / 2;
				break;
			}
		}

		internal static void StopRoutines (MonoBehaviour owner)
		{
			foreach (var r in routines)
				if (r.owner == owner)
					r.stopped = true;
		}

		internal static void Invoke (MonoBehaviour owner, string method, float delay) => invokes.Add ((owner, method, time + delay));

		internal static void CancelInvoke (MonoBehaviour owner, string method) => invokes.RemoveAll (i => i.owner == owner && i.method == method);

		internal static void Destroy (Object target, float delay) => destroys.Add ((target, time + delay));

		static void DestroyNow (Object target)
		{
			// Destroying sends neither OnDisable nor OnDestroy here, unlike Unity, which calls
			// both.
			if (target is GameObject obj) {
				if (obj.destroyed)
					return;
				obj.transform.parent = null;
				obj.Destroyed ();
			} else if (target is Component c && c.gameObject.components.Remove (c) && c is MonoBehaviour b) {
				Forget (b);
			}
		}

		internal static void Forget (MonoBehaviour b)
		{
			behaviours.Remove (b);
			StopRoutines (b);
			invokes.RemoveAll (i => i.owner == b);
		}

		/// <summary>Calls a method by name, at any visibility, as Unity sends its messages.</summary>
		internal static void Send (this MonoBehaviour b, string method)
		{
			var m = b.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			try {
				m?.Invoke (b, null);
			} catch (TargetInvocationException e) {
				Console.Error.WriteLine (e.InnerException);
			}
		}
	}
}
