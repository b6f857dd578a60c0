/*
 * Declares the native iOS entry points for Bluetooth scanning, connecting and status reporting,
 * the string delegate types those entry points take, and a set of shared string constants.
 * BLEController calls the extern functions directly. For each kind of native event, it also stores
 * the app's handler in one of the static delegate fields at the bottom, so that its static
 * trampolines can forward the event. The save path is built once from Unity's persistent data
 * path.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using NORVETO;

namespace NORVETO {
	internal static class BLEConstants {
		/// <summary>
		/// Signature for every native-to-managed callback declared here; the native side passes a
		/// single string.
		/// </summary>
		public delegate void MyBLEStringCallBack (string stringIn);
		public delegate void MyBLEListConnectionFinishedCallBack(string address,int index);

		//declare BLE 	
		public  const string SDK_LIBRARY_VERSION="B0003";
		
		public const int BLUETOOTH_STRING_TRIM=16;
		public const string searching="Searching ...";
		public const string next="Next";
		public const string verifying="Verifying Connection";

		/// <summary>
		/// Values BLEController holds as the adapter power state, chosen from the string the native
		/// side reports.
		/// </summary>
		public const string deviceOff="Device_Off";
		public const string deviceOn="Device_On";


		// Declare Unity BLE native plugin methods.
		#pragma warning disable 162
		
		[DllImport ("__Internal")]
		public static extern void Initialized();
		
		[DllImport ("__Internal")]
		public static extern void ConnectDevice(string address, int type);
		
		[DllImport ("__Internal")]
		public static extern void DisconnectDevice(string address, int type);
		
		[DllImport ("__Internal")]
		public static extern void ClearDeviceList();
		
		[DllImport ("__Internal")]
		public static extern void StartScanDevice();
		
		[DllImport ("__Internal")]
		public static extern void StopScanDevice();
		
		[DllImport ("__Internal")]
		public static extern void BLE_completedBTInit(MyBLEStringCallBack callback);
		
		[DllImport ("__Internal")]
		public static extern void BLE_SetDeviceList(MyBLEStringCallBack callback);
		
		[DllImport ("__Internal")]
		public static extern void BLE_bluetoothSwitchStatus(MyBLEStringCallBack callback);
		
		[DllImport ("__Internal")]
		public static extern void BLE_SetDeviceConnectStatus(MyBLEStringCallBack callback);
		
		[DllImport ("__Internal")]
		public static extern void BLE_SetDeviceNotConnectStatus(MyBLEStringCallBack callback);
		
		[DllImport ("__Internal")]
		public static extern string getVersion();
		
		[DllImport ("__Internal")]
		public static extern string getMCUID(string deviceAddress);
		

		public static string getPATH()
		{
			return PATH;
		}
		/// <summary>
		/// Evaluated once when the class is first used; it ends with a slash so file names can be
		/// appended directly.
		/// </summary>
		private static string PATH = Application.persistentDataPath + "/SaveFile/";

		#pragma warning restore 162

		// Declare delegates for callbacks from the iOS side
		public  static BLEConstants.MyBLEStringCallBack btInitDoneDelegate;
		/// <summary>
		/// Each is set by the matching put* method of BLEController and read by its static
		/// callbacks, so that put* call has to come before the native side raises the event.
		/// </summary>
		public  static BLEConstants.MyBLEStringCallBack bluetoothSwitchStatusDelegate;
		public  static BLEConstants.MyBLEStringCallBack setDeviceListDelegate;
		public  static BLEConstants.MyBLEStringCallBack setDeviceConnectStatusDelegate;
		public  static BLEConstants.MyBLEStringCallBack setDeviceNotConnectStatusDelegate;
	
	}
}
