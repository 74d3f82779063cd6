/*
 * Spawns a click on press when ButtonUIScript.sound is 0; releasing a pause button, outside
 * tutorial or pause, shows cvPause and calls ControllerScript.Pause on objRoot.
 */
using UnityEngine;

public class ButtonScript : MonoBehaviour
{
	public enum TypeOfButton{
		btnPause
	}

	public TypeOfButton typeBtn;

	public GameObject cvPause;
	public GameObject objRoot;

	public GameObject prefSoundButton;

	private void OnMouseDown(){
		if (ButtonUIScript.sound == 0) {
			Instantiate (prefSoundButton);
		}
	}


	private void OnMouseUp(){
		switch (typeBtn) {
		case TypeOfButton.btnPause:
			if (!ControllerScript.isTutorials && !ControllerScript.isPause) {
				cvPause.SetActive (true);
				objRoot.GetComponent<ControllerScript> ().Pause ();

			}
			break;
		}
	}
}
