/*
 * On wake-up, disables the compass, keeps the screen awake, creates the persistent
 * CurrentConfigHolder with a CurrentConfig if none exists, and saves the build type.
 */
using UnityEngine;

public class CurrentConfigScript : MonoBehaviour
{
	void Awake ()
	{
		Debug.Log ("DISABLING COMPASS");
		Input.compass.enabled = false;

		Debug.Log ("PREVENTING SLEEP");
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		if (!GameObject.Find ("CurrentConfigHolder")) {
			GameObject holder = new GameObject ("CurrentConfigHolder");
			holder.AddComponent ("CurrentConfig");
			DontDestroyOnLoad (holder); 
		}
		
		Debug.Log ("BuildType is " + CurrentConfig.BUILD_TYPE.ToString());
		PlayerPrefs.SetString("BuildType", CurrentConfig.BUILD_TYPE.ToString());

	}
}
