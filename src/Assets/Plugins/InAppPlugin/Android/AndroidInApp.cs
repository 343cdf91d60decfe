/*
 * Bridges the Android in-app billing activity and Unity. On start it passes the user ID to the
 * Java activity and starts a 40-second timeout. The activity's callbacks stop that timeout and
 * relay each result by SendMessage to other components on the same GameObject. Purchases go out
 * through BuyItem by product index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace InAppPlugin.Android {


	/// <summary>
	/// Android in app.
	/// </summary>
	public class AndroidInApp : MonoBehaviour {

		// Use this for initialization
		void Start()
		{		
            // 인앱 타임아웃
			StartCoroutine("RequestTimer");
            // 로드시 유저아이디 자바에 넘겨주기
            string userID = string.Empty;
            if (g.gl != null)
                userID = g.gl.UserID;
            AndroidManager.curActivity.Call("javaInAppInfo", userID);
		}

        public void BuyItem(int product_idx)
        {
            Debug.Log("ANDROID BUYITEM" + product_idx);
			AndroidManager.curActivity.Call("javaInAppPurchase", product_idx);
		}

        IEnumerator RequestTimer()
        {
            // 인앱 타임아웃
            yield return new WaitForSeconds(40f);
			// Runs only if neither init callback stopped the coroutine within 40 seconds;
			// DontRequireReceiver keeps it silent when no component handles the message.
			transform.SendMessage("localTimerFired",SendMessageOptions.DontRequireReceiver);
        }

        public void unityInAppInfo(string price)
        {
            // Stopping by name works because Start launched the coroutine with the same string.
            StopCoroutine("RequestTimer");
			transform.SendMessage("updatePrice",price,SendMessageOptions.DontRequireReceiver);
        }
        public void unityInAppInfoFail()
        {
            StopCoroutine("RequestTimer");
            transform.SendMessage("localFailedInAppInit", SendMessageOptions.DontRequireReceiver);
        }

		public void unityInAppPurchase(string data)
		{
			transform.SendMessage("saveTryToBuyAndroid",data,SendMessageOptions.DontRequireReceiver);
		}
        public void unityInAppPurchaseFail()
        {
			transform.SendMessage("localFailedTransaction",SendMessageOptions.DontRequireReceiver);
        }
	}
}
