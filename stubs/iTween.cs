// Stand-in for the iTween plug-in (no registry serves it): MoveTo sets the target's position once
// the time is over and then sends oncomplete to oncompletetarget. No easing is drawn; a target
// destroyed first takes its tween with it.
using System;
using System.Collections;

public class iTween : UnityEngine.MonoBehaviour
{
	public enum EaseType
	{
		easeOutBack,
		easeOutCubic
	}

	UnityEngine.Vector3 target;
	double end;
	UnityEngine.GameObject completeTarget;
	string complete;

	public static Hashtable Hash (params object[] args)
	{
		var hash = new Hashtable ();
		for (int i = 0; i + 1 < args.Length; i += 2)
			hash [args [i]] = args [i + 1];
		return hash;
	}

	public static void MoveTo (UnityEngine.GameObject target, Hashtable args)
	{
		var tween = target.AddComponent<iTween> ();
		tween.target = (UnityEngine.Vector3)args ["position"];
		tween.end = UnityEngine.Engine.time + Convert.ToDouble (args ["time"]);
		tween.completeTarget = args ["oncompletetarget"] as UnityEngine.GameObject ?? target;
		tween.complete = args ["oncomplete"] as string;
	}

	public static void MoveTo (UnityEngine.GameObject target, UnityEngine.Vector3 position, float time)
	{
		MoveTo (target, Hash ("position", position, "time", time));
	}

	void Update ()
	{
		if (UnityEngine.Engine.time < end - 1e-4)
			return;
		transform.position = target;
		Destroy (this);
		enabled = false;
		if (complete != null)
			completeTarget.SendMessage (complete);
	}
}
