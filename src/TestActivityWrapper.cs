/*
 * On start, calls a static Java method through Unity's Android bridge and logs the string it
 * returns between separator lines at error level. The current activity is fetched and disposed but
 * never passed to that call.
 */
using UnityEngine;

public class TestActivityWrapper : MonoBehaviour {

	// Use this for initialization
	public void Start () {
		// A thread must be attached to the Java VM before it makes JNI calls.
		AndroidJNI.AttachCurrentThread();
		PrintJavaMsg();
	}

    public void PrintJavaMsg()
    {
        Debug.LogError("Let's call Drzwa..");
        string javaMsg = "To jeszcze nie z java";
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		using( jc ) {
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		using (  jo  ) {
            AndroidJavaClass javaObj = new AndroidJavaClass("pl.brasavo.racer.TestActivity");
            Debug.LogError("****************");
            javaMsg = javaObj.CallStatic<string>("getJavaMsg");
            javaObj.Dispose();
            Debug.LogError("****************");
		}
		}
        Debug.LogError("=============================");
        Debug.LogError(javaMsg);
        Debug.LogError("=============================");
    }
}
