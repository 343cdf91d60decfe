// Stand-in for the phone: the Android Java bridge (AndroidJavaClass/Object, the UnityPlayer activity and the Java
// methods the scripts call), the clipboard, local notifications and the in-app billing, which answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>
        /// Any method the activity does not handle only prints a line here. Unity's Call runs the
        /// Java method and throws when there is none.
        /// </summary>
        public virtual void Call(string method, params object[] args) => Console.WriteLine("[phone] no Java method " + method);
        /// <summary>
        /// Only currentActivity is answered; any other static field gives the type's default
        /// instead of the Java value.
        /// </summary>
        public T GetStatic<T>(string field) => field == "currentActivity" && typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new Phone.Activity() : default;
        public void Dispose() { }
    }
    /// <summary>
    /// The class name is ignored here, while Unity looks the Java class up and throws if it does
    /// not exist.
    /// </summary>
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) { } }
    public static class AndroidJNI { public static void AttachCurrentThread() { } }
    public static class AndroidJNIHelper { public static bool debug { get; set; } }

    public static class Phone
    {
        static readonly List<(string message, int seconds)> notes = new List<(string, int)>();
        static readonly List<string> urls = new List<string>();
        static readonly Queue<Action> toUnity = new Queue<Action>();
        static string armedReceipt;

        public static string Clipboard { get; private set; }
        public static IReadOnlyList<(string message, int seconds)> Notifications => notes;
        public static IReadOnlyList<string> URLs => urls;
        static readonly string[] prices = { "$0.99", "$4.99", "$9.99", "$19.99", "$49.99" };
        // the store's products, as its price query answers them (joined by ';'); none: the query fails (no store)
        public static IReadOnlyList<string> ProductPrices { get; set; } = prices;
        // for tests only: the next purchase is answered paid with this receipt
        public static void ArmPaidPurchase(string receipt) => armedReceipt = receipt;

        internal static void Reset() { Clipboard = null; notes.Clear(); urls.Clear(); toUnity.Clear(); armedReceipt = null; ProductPrices = prices; }
        internal static void Open(string url) { urls.Add(url); Console.WriteLine("[phone] open URL " + url); }
        internal static void Post(Action a) { lock (toUnity) toUnity.Enqueue(a); }
        internal static bool Busy { get { lock (toUnity) return toUnity.Count > 0; } }
        // Java's UnitySendMessage reaches the game on the next frame
        internal static void Deliver()
        {
            Action[] l; lock (toUnity) { l = toUnity.ToArray(); toUnity.Clear(); }
            foreach (var a in l) try { a(); } catch (Exception e) { Engine.Report(e); }
        }
        static void UnitySendMessage(string obj, string method, string arg) => Post(() =>
        {
            var g = GameObject.Find(obj);
            if (g == null) Debug.LogError("UnitySendMessage: object " + obj + " not found");
            else g.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
        });

        internal sealed class Activity : AndroidJavaObject
        {
            public override void Call(string method, params object[] a)
            {
                switch (method)
                {
                    case "javaOpenURL": Open((string)a[0]); break;
                    case "javaLinkPlayStore": urls.Add((string)a[0]); Console.WriteLine("[phone] open Play Store " + a[0]); break;
                    case "javaSetClipboard": Clipboard = (string)a[0]; break;
                    case "javaGetClipboard": UnitySendMessage("ClipboardManager", "unitySetClipboard", Clipboard ?? ""); break;
                    case "javaPostNotification":
                        notes.Add(((string)a[0], Convert.ToInt32(a[1])));
                        Console.WriteLine("[phone] notification in " + a[1] + " s: " + a[0]); break;
                    case "javaCancelNotification": notes.Clear(); break;
                    case "javaInAppInfo":
                        if (ProductPrices.Count > 0) UnitySendMessage("InAppVC", "unityInAppInfo", string.Join(";", ProductPrices));
                        else UnitySendMessage("InAppVC", "unityInAppInfoFail", ""); break;
                    case "javaInAppPurchase":
                        Console.WriteLine("[phone] purchase of product " + a[0] + (armedReceipt != null ? ": paid" : ": not paid"));
                        if (armedReceipt != null) UnitySendMessage("InAppVC", "unityInAppPurchase", armedReceipt);
                        else UnitySendMessage("InAppVC", "unityInAppPurchaseFail", "");
                        armedReceipt = null; break;
                    default: base.Call(method, a); break;
                }
            }
        }
    }
}
