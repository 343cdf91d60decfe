/*
 * Caches the running Unity Android activity as a Java object so other scripts can call Java
 * methods on it. Awake fetches it eagerly, and the curActivity getter fetches it again only while
 * the cached value is null.
 */
using UnityEngine;

public class AndroidManager : MonoBehaviour
{
	static AndroidManager _instance = null;

	public static AndroidManager Instance
	{
		get
		{
			// Searches the scene only while no instance is cached, and returns null if none
			// exists.
			if (_instance == null)
				_instance = GameObject.FindObjectOfType(typeof(AndroidManager)) as AndroidManager;
			return _instance;
		}
	}

	static AndroidJavaObject _curActivity;

	public static AndroidJavaObject curActivity
	{
		get
		{
			if (_curActivity == null)
			{
				using (AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					_curActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
				}
			}
			return _curActivity;
		}
		set
		{
			_curActivity = value;
		}
	}

	void Awake()
	{
		AndroidJNI.AttachCurrentThread();
		AndroidJNIHelper.debug = true;
		AndroidJavaClass javaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		_curActivity = javaClass.GetStatic<AndroidJavaObject>("currentActivity");
		javaClass.Dispose();
	}
}
