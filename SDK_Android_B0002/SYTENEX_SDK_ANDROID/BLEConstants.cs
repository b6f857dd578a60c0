/*
 * Shared constants and static state for the Android BLE bridge: the SDK version, UI label strings,
 * the Java handles that BLEController.initializeBT fills in and EEGController reads, and the
 * save-folder path.
 */
using UnityEngine;

namespace SYTENEX_SDK_ANDROID
{
    internal static class BLEConstants
    {
        public const string SDK_LIBRARY_VERSION = "B0002";
        public const int BLUETOOTH_STRING_TRIM = 16;// Used to trim the unique 16-byte BT ID from Hardware

        //UI Constants Below 
        public const string searching = "Searching ...";
        public const string next = "Next";
        public const string verifying = "Verifying Connection";
        public const string deviceOff = "Device_Off";
        public const string deviceOn = "Device_On";
        public static AndroidJavaClass unityActivityClass;
        public static AndroidJavaClass pluginClass;

        /// <summary>
        /// Stays null until BLEController.initializeBT gets the plugin instance, and
        /// EEGController.initializeEEG does nothing while it is null.
        /// </summary>
        public static AndroidJavaObject blePlugin = null;
        public static AndroidJavaObject blePluginContext = null;
        public static AndroidJavaObject activityObj = null;

        private static string PATH = Application.persistentDataPath + "/SaveFile/";
        //System constants
        public static string getPATH()
        {
            return PATH;
        }
    }
}
