/*
 * Wraps the native Bluetooth plugin in a lazily created singleton that tracks the adapter power
 * state, the connection status and the connected device address. Calls from the app go straight to
 * the extern functions in BLEConstants. Native events come back by two routes. The put* methods
 * register static trampolines that forward to app handlers kept in BLEConstants. Public methods
 * such as doneConnection, oneDeviceFound and bluetoothSwitchStatus take the native strings and
 * update state. Each change to the connection status after construction goes through
 * updateBTConnectionStatus, which notifies the handler set by addBTDeviceConnectionDelegate. A
 * local text file maps device ids to MCUID values.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System;
using AOT;
using NORVETO;
namespace NORVETO {
	public class BLEController : ScriptableObject {
		public delegate void MyBLECallBack();
		public delegate void MyBLEBoolCallBack(bool boolIn);
		public delegate void MyBLEListCallBack(string[] deviceList);
		public delegate void MyBLEStringCallBack (string stringIn);
		
		/// <summary>
		/// String values reported to the connection-status handler and returned by
		/// getBTConnectionStatus.
		/// </summary>
		public struct BLEConstantsExternal {
			public const string connected="Connected";
			public const string notConnected="Not Connected";
			public const string connecting="Connecting";
		}
		
	
		private static BLEController instance ;
		/// <summary>
		/// Empty means no device. connectBT only starts a connection while this is empty,
		/// doneConnection fills it and disconnectBT clears it.
		/// </summary>
		string currentConnectedDevice=string.Empty;
		string btConnectionStatus=BLEConstantsExternal.notConnected;
		string btStatus=BLEConstants.deviceOff;
		

		
		MyBLEStringCallBack btConnectionStatusCallBack;
		MyBLEStringCallBack scanCallBack;

		MyBLEStringCallBack errorLogCallBack;

		/// <summary>
		/// One-shot timer that stops the short scan started by resetScan.
		/// </summary>
		System.Threading.Timer scanResetTimer;

		// Set up callback delegates
		static BLEConstants.MyBLEStringCallBack OnCallBackOfSetDeviceList;
		/// <summary>
		/// Static so the delegate objects handed to native code stay referenced and are built only
		/// once, however often the put* methods run.
		/// </summary>
		static BLEConstants.MyBLEStringCallBack OnCallBackOfBTDoneInitialized;
		static BLEConstants.MyBLEStringCallBack OnCallBackOfBluetoothSwitchStatus;
		static BLEConstants.MyBLEStringCallBack OnCallBackOfSetDeviceConnectStatus;
		static BLEConstants.MyBLEStringCallBack OnCallBackOfSetDeviceNotConnectStatus;
		
		//Flags
		bool alreadyInitialized=false;
		
		

		public BLEController()
		{
		}
		
		/// <summary>
		/// Creates the instance with ScriptableObject.CreateInstance on the first call and returns
		/// that same object afterwards.
		/// </summary>
		public static BLEController getInstance()
		{
			if (instance == null) {
				instance =  ScriptableObject.CreateInstance<BLEController>();
			}
			return instance;
		}

		/// <summary>
		/// Calls the native Initialized only on the first call; later calls return at once. Neither
		/// parameter is used here.
		/// </summary>
		public void initializeBT(string gameObjectName,string developerCode=null)
		{
			if(alreadyInitialized==true)
			{
				return;
			}
			alreadyInitialized=true;

			BLEConstants.Initialized();
		}



		public string getBTStatus()
		{
			return btStatus;
		}

		public string getBTConnectionStatus()
		{
			return btConnectionStatus;
		}

		public void assignScanCallBack(MyBLEStringCallBack scanCallBackIn)
		{
			scanCallBack=scanCallBackIn;
		}

		
		public void assignErrorLogCallBack(MyBLEStringCallBack errorLogCallBackIn)
		{
			errorLogCallBack=errorLogCallBackIn;
		}


		void EEG_ReturnInUIThread(bool returnInUIThreadIn)
		{
		}
		
		void EEG_ReturnRawDataInUIThread(bool returnRawDataInUIThreadIn)
		{
		}
		
		
		public string getSDKVersion()
		{
			// Prepends a fixed label to the version string returned by the native library.
			return "B0003.IOS version is " + BLEConstants.getVersion();
		}
		
		/// <summary>
		/// Stores the app handler in BLEConstants.btInitDoneDelegate, then registers the static
		/// callBLE_BTDoneInit with the native side. Calling it again replaces the handler that
		/// later native calls reach while reusing the registered delegate. The other put* methods
		/// below follow the same pattern.
		/// </summary>
		public void putCompletedBTInit(MyBLEStringCallBack unityBTDelegate)
		{
			// Store the delegate
			BLEConstants.btInitDoneDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate.Invoke);
			
			// Make the callback to the native code
			
			if(OnCallBackOfBTDoneInitialized == null)
 				OnCallBackOfBTDoneInitialized = new BLEConstants.MyBLEStringCallBack(callBLE_BTDoneInit);
			BLEConstants.BLE_completedBTInit(OnCallBackOfBTDoneInitialized);
		}
		
		public void putBLE_SetDeviceList(MyBLEStringCallBack unityBTDelegate)
		{
			// Store the delegate
			BLEConstants.setDeviceListDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate.Invoke);
			
			// Make the callback to the native code
			if(OnCallBackOfSetDeviceList == null)
 				OnCallBackOfSetDeviceList = new BLEConstants.MyBLEStringCallBack(callBLE_SetDeviceList);
			BLEConstants.BLE_SetDeviceList(OnCallBackOfSetDeviceList);
		}

		public void putBLE_BluetoothSwitchStatus(MyBLEStringCallBack unityBTDelegate)
		{
			// Store the delegate
			BLEConstants.bluetoothSwitchStatusDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate.Invoke);
			
			// Make the callback to the native code
			if(OnCallBackOfBluetoothSwitchStatus == null)
 				OnCallBackOfBluetoothSwitchStatus = new BLEConstants.MyBLEStringCallBack(callBLE_BluetoothSwitchStatus);
			BLEConstants.BLE_bluetoothSwitchStatus(OnCallBackOfBluetoothSwitchStatus);
		}

		public void putBLE_SetDeviceConnectStatus(MyBLEStringCallBack unityBTDelegate)
		{
			// Store the delegate
			BLEConstants.setDeviceConnectStatusDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate.Invoke);
			
			// Make the callback to the native code
			if(OnCallBackOfSetDeviceConnectStatus == null)
 				OnCallBackOfSetDeviceConnectStatus = new BLEConstants.MyBLEStringCallBack(callBLE_SetDeviceConnectStatus);
			BLEConstants.BLE_SetDeviceConnectStatus(OnCallBackOfSetDeviceConnectStatus);
		}
		
		public void putBLE_SetDeviceNotConnectStatus(MyBLEStringCallBack unityBTDelegate)
		{
			// Store the delegate
			BLEConstants.setDeviceNotConnectStatusDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate.Invoke);
			
			// Make the callback to the native code
			if(OnCallBackOfSetDeviceNotConnectStatus == null)
 				OnCallBackOfSetDeviceNotConnectStatus = new BLEConstants.MyBLEStringCallBack(callBLE_SetDeviceNotConnectStatus);
			BLEConstants.BLE_SetDeviceNotConnectStatus(OnCallBackOfSetDeviceNotConnectStatus);
		}




		/// <summary>
		/// Ignored while a device is recorded as connected. The status becomes Connecting at once
		/// and becomes Connected only when doneConnection runs.
		/// </summary>
		public void connectBT(string bluetoothIDToConnect)
		{
			if(currentConnectedDevice == "") {
				
				BLEConstants.ConnectDevice(bluetoothIDToConnect, 0);
				
				updateBTConnectionStatus(BLEConstantsExternal.connecting);
			}
		}
		
		public string doneConnection(string tmpData)
		{
			// Keeps the text after the first '>'. For "<conn>AA:BB", IndexOf gives 5, so the
			// substring starts at 6 with length 11-5-1=5, giving "AA:BB". With no '>', IndexOf is
			// -1 and the whole string is kept.
			tmpData = tmpData.Substring(tmpData.IndexOf(">")+1, tmpData.Length-tmpData.IndexOf(">")-1);
			
			Debug.Log ("doneConnection = " + tmpData);
			currentConnectedDevice = tmpData;

			updateBTConnectionStatus(BLEConstantsExternal.connected);
			
			return tmpData;
		}





		// -------------------------------
		[MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
		static void callBLE_BTDoneInit(string name)
		{
			// Native code can only call static methods marked MonoPInvokeCallback, so this
			// trampoline forwards to the handler stored by putCompletedBTInit; the four below do
			// the same for their own events.
			BLEConstants.btInitDoneDelegate(name);
		}		
		// -------------------------------
		// -------------------------------
		[MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
		static void callBLE_BluetoothSwitchStatus(string name)
		{
			BLEConstants.bluetoothSwitchStatusDelegate(name);
		}		
		// -------------------------------
		// -------------------------------
		[MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
		static void callBLE_SetDeviceList(string name)
		{
			BLEConstants.setDeviceListDelegate(name);
		}		
		// -------------------------------
		// -------------------------------
		[MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
		static void callBLE_SetDeviceConnectStatus(string name)
		{
			BLEConstants.setDeviceConnectStatusDelegate(name);
		}
		// -------------------------------
		// -------------------------------
		[MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
		static void callBLE_SetDeviceNotConnectStatus(string name)
		{
			BLEConstants.setDeviceNotConnectStatusDelegate(name);
		}		
		// -------------------------------



		public void disconnectBT(string address)
		{
			BLEConstants.DisconnectDevice(address, 0);
			// The recorded device is cleared without waiting for any reply from the native side,
			// so connectBT is allowed again immediately.
			currentConnectedDevice=string.Empty;
			
			updateBTConnectionStatus(BLEConstantsExternal.notConnected);
		}

		public void startStopScanning(string status)
		{
			// Only the exact string "true" starts scanning; any other value, null included, stops
			// it.
			if(status=="true")
				BLEConstants.StartScanDevice();
			else
				BLEConstants.StopScanDevice();
		}

		public void clearList()
		{
			BLEConstants.ClearDeviceList();
		}



		
		public void oneDeviceFound(string list)
		{
			// Same '>' stripping as doneConnection; the stripped entry goes to the scan handler
			// and is dropped when none is set.
			string device_ln = list.Substring(list.IndexOf(">")+1, list.Length-list.IndexOf(">")-1);
			if(scanCallBack!=null)
			{
				scanCallBack(device_ln);
				
			}
		}
		
		

		public string getCurrentConnectedDevice()
		{
			return currentConnectedDevice;
		}
		

		public void bluetoothSwitchStatus(string stat)
		{
			// Only "on" counts as powered. Any other value sets the power state off and also
			// reports Not Connected.
			if(stat=="on")
			{
				btStatus=BLEConstants.deviceOn;
			}
			else
			{
				btStatus=BLEConstants.deviceOff;
				updateBTConnectionStatus(BLEConstantsExternal.notConnected);
			}
		}
		
		public void addBTDeviceConnectionDelegate(MyBLEStringCallBack callBack)
		{
			btConnectionStatusCallBack=callBack;
		}

		



		



		public string grabMCUID(string address)
		{
			Debug.Log ("grabMCUIDUNITY"+address);
			
			// Synchronous call into the native library; the result is returned as the native side
			// gives it.
			return(BLEConstants.getMCUID(address));
		}

		public void resetScan()
		{
			Debug.Log("Reset scan is called");

			// --------------- Turn on scan, and turn it off after 0.5 sec
			BLEConstants.StartScanDevice();
			// Disposing the previous timer before making a new one means repeated calls hold only
			// one timer.
			if(scanResetTimer!=null) scanResetTimer.Dispose();
			// Due time 500 ms and period -1 (Timeout.Infinite), so it fires once; the callback
			// runs on a thread pool thread, not Unity's main thread.
			scanResetTimer=new System.Threading.Timer(resetScanOff, null, 500,-1); // Don't set repeat (-1)
			// ---------------
		}
		private void resetScanOff(System.Object state)
		{
			Debug.Log("Reset scan off is called");

			BLEConstants.StopScanDevice();
			// The timer disposes itself from inside its own callback once scanning is stopped.
			scanResetTimer.Dispose();
		}
		
		void updateBTConnectionStatus(String status)
		{
			btConnectionStatus=status;
			
			// The status is stored even when no handler is set; the log line only appears when one
			// is.
			if(btConnectionStatusCallBack!=null)
			{
				btConnectionStatusCallBack(status);
				Debug.Log("ONE DEVICE FOUND UPDATE BT CONNECTION STATUS"+status);
			}
		}

		void readBlueToothLocalFile(ref  Dictionary<string,string> UUIDMACIn)
		{
			// Opening in append mode and closing at once creates the file when it is absent
			// without changing its contents, so the reader below can open it.
			StreamWriter file0 = new StreamWriter(BLEConstants.getPATH()+"BlueToothConnection.txt",true);
			file0.Close();
			StreamReader bluetoothConnectionFileCheck = new StreamReader(BLEConstants.getPATH()+"BlueToothConnection.txt");
			
			while(true)
			{
				string ln=bluetoothConnectionFileCheck.ReadLine();
				if(ln==null)
					break;
				// Each line is split at its first comma: "ABC,12,3" gives key "ABC" and value
				// "12,3". Lines with no comma are skipped, and when a key repeats, the first line
				// wins.
				int tmpPos=ln.IndexOf(',');
				if(tmpPos==-1)
				{
					
					continue;
				}
				
				if(UUIDMACIn.ContainsKey(ln.Substring(0,tmpPos))==false)
					UUIDMACIn.Add(ln.Substring(0,tmpPos),ln.Substring(tmpPos+1,ln.Length-(tmpPos+1)));
				
			}
			bluetoothConnectionFileCheck.Close();
		}
		
		bool writeUUID(string uniqueIDMAC,string MCUID, ref Dictionary<string,string> MCUids)
		{
			// Returns false without writing when the id is already in the dictionary. The
			// dictionary is the only duplicate check, so it needs to hold the file's contents, as
			// readBlueToothLocalFile loads them.
			if(MCUids.ContainsKey(uniqueIDMAC)==true)
			{
				return false;
			}
			// Appends the id,MCUID pair to the file readBlueToothLocalFile parses, and the MCUID
			// alone to a second file.
			StreamWriter file = new StreamWriter(BLEConstants.getPATH()+"BlueToothConnection.txt",true);
			file.WriteLine(uniqueIDMAC+","+MCUID);
			MCUids.Add(uniqueIDMAC,MCUID);
			
			file.Close();
			
			StreamWriter file2 = new StreamWriter(BLEConstants.getPATH()+"BlueToothConnectionMCUID.txt",true);
			file2.WriteLine(MCUID);
			file2.Close();
			return true;
		}
		
		string loadSVMText(string fileName)
		{		
			// Loads a TextAsset by its path relative to a Resources folder.
			var txtfile = (TextAsset)Resources.Load(fileName, typeof(TextAsset));
			
			
			return txtfile.text;
		}
	}
}
