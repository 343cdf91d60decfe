/*
 * Connects the game to native iOS in-app purchase functions. Outgoing requests go through the
 * DllImport calls. The other public methods either log or pass events on with SendMessage to
 * components on the same GameObject, and no error occurs when nothing receives them. The single
 * instance is created lazily by attaching this component to the scene object named "InAppVC".
 */
using System.Runtime.InteropServices;

using UnityEngine;

namespace InAppPlugin.iOS {
	public class iOSInApp : MonoBehaviour {
		#region SINGLETON PATTERN
		static iOSInApp _instance;
		#endregion

        /// <summary>
        /// "__Internal" binds these to functions linked statically into the iOS player, so the
        /// calls resolve only in an iOS build.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void iOSInAppInit(int _paid_version);
        [DllImport("__Internal")]
        private static extern void iOSBuyItem(int product_idx);
        [DllImport("__Internal")]
        private static extern void iOSRestoreCompletedTransactions();

		public static iOSInApp GetInstance() {
			// While no instance exists, each call searches the scene again and returns null if
			// "InAppVC" is missing; once found, the new component is cached.
			if (_instance == null){
                GameObject obj = GameObject.Find("InAppVC");
                if (obj != null)
                {
                    _instance = obj.AddComponent<iOSInApp>();
                }
                else
                {
                    Debug.Log("obj null");
                }
			}
			return _instance;
		}

		public void InAppInit() {
            iOSInAppInit(0);
		}

        public void FailedInAppInit()
        {
            transform.SendMessage("localFailedInAppInit", SendMessageOptions.DontRequireReceiver);
        }

        public void BuyItem(int product_idx) {
            Debug.Log("IOS BUYITEM" + product_idx);
            iOSBuyItem(product_idx);
		}

        public void RestoreCompletedTransactions() {
            iOSRestoreCompletedTransactions();
        }

        public void ResultRestoreItem(string strRestoreItemId) {
            Debug.Log("ResultRestoreItem " + strRestoreItemId);
        }

        public void TimerFired() {
            transform.SendMessage("localTimerFired", SendMessageOptions.DontRequireReceiver);
        }

        public void ProductsRequest(string price) {
            transform.SendMessage("updatePrice", price, SendMessageOptions.DontRequireReceiver);
        }

        public void PurchasedTransaction(string jsonReceipt) {
            Debug.Log("PurchasedTransaction " + jsonReceipt);
            // The receipt string is forwarded unchanged as the only argument of saveTryToBuy.
            transform.SendMessage("saveTryToBuy", jsonReceipt, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// The error text is only received; the relayed message carries no argument.
        /// </summary>
        public void FailedTransaction(string error) {
            Debug.Log("FailedTransaction");
            transform.SendMessage("localFailedTransaction", SendMessageOptions.DontRequireReceiver);
        }
    }
}
