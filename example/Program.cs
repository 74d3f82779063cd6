// The console host: builds the scene, reads one command a line and prints the screen after each.
using System;
using UnityEngine;

var scene = new Scene ();
Console.WriteLine (scene.Screen ());
string line;
while ((line = Console.ReadLine ()) != null && line.Trim () != "quit") {
	if (line.Trim ().Length > 0)
		Console.WriteLine (scene.Run (line));
}
PlayerPrefs.Save ();
