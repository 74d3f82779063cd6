using UnityEngine;

public class BlockScript : MonoBehaviour
{
	private ControllerLevelScript controlScript;

	// Use this for initialization
	void Start ()
	{
		controlScript = this.transform.parent.GetComponent<ControllerLevelScript> ();
	}

	void OnMouseDown ()
	{
		// An emptied cell keeps its collider; Block1Click reads the block of the tapped cell.
		if (!ControllerLevelScript.isPause && !ControllerLevelScript.isWait && this.transform.childCount > 0) {
			StartCoroutine (controlScript.Block1Click (this.name));
		}
	}
}
