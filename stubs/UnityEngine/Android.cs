// Stand-in for the Unity engine: the Android Java bridge. There is no Java machine here, so every
// call logs that and returns the default value.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		readonly string className;

		public AndroidJavaClass(string className) { this.className = className; }

		public T GetStatic<T>(string fieldName)
		{
			Debug.Log("AndroidJavaClass " + className + ".GetStatic(" + fieldName + "): no Java machine, default returned");
			return default(T);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaClass " + className + ".CallStatic(" + methodName + "): no Java machine, default returned");
			return default(T);
		}
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			Debug.Log("AndroidJNI.AttachCurrentThread: no Java machine");
			return 0;
		}
	}
}
