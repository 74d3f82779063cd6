using System.Collections;
using UnityEngine;

public class StartgameScript : MonoBehaviour
{
	public GameObject objRoot;

	/// <summary>
	/// Shown before every challenge round; the clock starts when the countdown ends.
	/// </summary>
	void OnEnable ()
	{
		StartCoroutine (Countdown ());
	}

	IEnumerator Countdown ()
	{
		yield return new WaitForSeconds (2);
		objRoot.GetComponent<ControllerScript> ().Resume ();
		gameObject.SetActive (false);
	}
}
