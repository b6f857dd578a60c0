/*
 * Shared static state for the Android BLE bridge: the SDK version tag, status strings, and the
 * Java class and object handles that BLEController.initializeBT fills in and later plugin calls
 * use.
 */
using UnityEngine;

namespace SYTENEX_SDK_ANDROID
{
    static class BLEConstants
    {
        public static string getPATH() { return PATH; }

        public const string SDK_LIBRARY_VERSION = "B0003";

        // TRIM for BLE devices
        public const int BLUETOOTH_STRING_TRIM = 16;

        // BLE Connection and scan check
        public const string searching = "Searching ...";
        public const string next = "Next";
        public const string verifying = "Verifying Connection";
        public const string deviceOff = "Device_Off";
        public const string deviceOn = "Device_On";

		public static AndroidJavaClass unityActivityClass;
        public static AndroidJavaClass pluginClass;
        /// <summary>
        /// Built once when the class is first used, so it ends in "/SaveFile/" and callers append a
        /// bare file name.
        /// </summary>
        static string PATH = Application.persistentDataPath + "/SaveFile/";
        public static AndroidJavaObject blePlugin = null;
        public static AndroidJavaObject blePluginContext = null;
        public static AndroidJavaObject activityObj = null;

        public delegate void MyBLEListConnectionFinishedCallBack(string address, int index);
    }
}
