using UnityEngine;
using UnityEngine.UI;

public class BoxScript : MonoBehaviour
{
	private ControllerScript controlScript;

	// Use this for initialization
	void Start ()
	{
		// Assumes the box sits two levels below the object holding ControllerScript; a different
		// hierarchy leaves this null.
		controlScript = this.transform.parent.parent.GetComponent<ControllerScript> ();
	}
	
	void OnMouseDown ()
	{
		if (!ControllerScript.isPause && !ControllerScript.isCalculate && !ControllerScript.isTutorials) {
			StartCoroutine (controlScript.BoxClick (this.name.Replace ("Box", string.Empty)));
		}

		// A tutorial tap is left to this block alone, so BoxClick starts once even when neither
		// flag above blocks it.
		if (ControllerScript.isTutorials == true) {
			ControllerScript.isTutorials = false;
			StartCoroutine (controlScript.BoxClick (this.name.Replace ("Box", string.Empty)));
			StartCoroutine (controlScript.ActiveAnimation2Tutorials ());

		}
	}
}
