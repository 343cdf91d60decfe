/*
 * Forwards URL-opening requests to native functions declared with DllImport("__Internal"), which
 * binds them to code linked into the same iOS build rather than a separate library.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace iOS_API
{
	public class IOSAPIManager : MonoBehaviour
	{
		[DllImport ("__Internal")]
		private static extern void iOSOpenURL (string url);
		[DllImport ("__Internal")]
		private static extern void iOSOpenURLiTunes (string url, string url_ios7);

		public void openURL (string url)
		{
			iOSOpenURL (url);
		}

		public void openURLiTunes (string url, string url_ios7)
		{
			iOSOpenURLiTunes (url, url_ios7);
		}
	}
}
