/*
 * Hands URLs to named Java methods on the activity held by AndroidManager.curActivity.
 */
using UnityEngine;

namespace Android_API
{
	public class AndroidAPIManager : MonoBehaviour
	{
		public void openURL (string url)
		{
			AndroidManager.curActivity.Call ("javaOpenURL", url);
		}

		public void linkPlayStore (string url)
		{
			AndroidManager.curActivity.Call ("javaLinkPlayStore", url);
		}
	}
}
