/*
 * Wraps a native Android Bluetooth LE plugin behind a lazily created singleton. initializeBT must
 * run first: it gets the Unity activity and the plugin instance, hands the plugin the context and
 * a GameObject name, then registers four Java callback proxies on the UI thread. The proxies
 * forward plugin events through the static instance field into the delegates the caller assigned.
 * Connection events keep currentConnectedDevice and btConnectionStatus in step. Methods such as
 * startStopScanning, clearList and grabMCUID call straight into the plugin object stored in
 * BLEConstants, so they depend on initialization having set it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SYTENEX_SDK_ANDROID
{
    /// <summary>
    /// As a ScriptableObject it is made with CreateInstance, as getInstance does, rather than with
    /// new.
    /// </summary>
    public class BLEController : ScriptableObject
    {

        /// <summary>
        /// Single shared instance; the nested proxy classes read and write controller state only
        /// through this field, so it must exist before any plugin callback arrives.
        /// </summary>
        static BLEController instance;

        public delegate void MyBLECallBack();
        public delegate void MyBLEListCallBack(string[] deviceList);
        public delegate void MyBLEStringCallBack(string stringIn);
        public delegate void MyBLEBoolCallBack(bool boolIn);

        /// <summary>
        /// Empty means no device is recorded as connected; connectBT acts only while it is empty,
        /// and the connection callbacks set or clear it.
        /// </summary>
        private string currentConnectedDevice = string.Empty;
        private MyBLEStringCallBack btConnectionStatusCallBack = null;
        private MyBLEStringCallBack scanCallBack = null;
        private MyBLEStringCallBack errorLogCallBack = null;

        private string btConnectionStatus = BLEConstantsExternal.notConnected;
        private string btStatus = BLEConstants.deviceOff;

        /// <summary>
        /// Set before any plugin work, so a second initializeBT call returns at once whatever the
        /// first call did.
        /// </summary>
        bool alreadyInitialized = false;

        /// <summary>
        /// Status values stored in btConnectionStatus, passed to the connection-status callback and
        /// returned by getBTConnectionStatus.
        /// </summary>
        public struct BLEConstantsExternal
        {
            public const string connected = "Connected";
            public const string notConnected = "Not Connected";
            public const string connecting = "Connecting";
        }

        public static BLEController getInstance()
        {
            if (instance == null)
            {
                instance = CreateInstance<BLEController>();
            }

            return instance;
        }
        public void initializeBT(string gameObjectName, string developerCode = null)
        {
            if (alreadyInitialized) return;

            alreadyInitialized = true;

            // Plugin setup runs only while BLEConstants.blePlugin is unset, so the static handles
            // are filled once per process.
            if (BLEConstants.blePlugin == null)
            {
                BLEConstants.unityActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                BLEConstants.blePluginContext = BLEConstants.unityActivityClass.GetStatic<AndroidJavaObject>("currentActivity");

                BLEConstants.pluginClass = new AndroidJavaClass("com.selnevik.SYTENEXUnityAndroidPlugin.MainActivity");

                if (BLEConstants.pluginClass != null)
                {
                    BLEConstants.blePlugin = BLEConstants.pluginClass.CallStatic<AndroidJavaObject>("instance");

                    // setContext and setGameObject run synchronously here, before the queued
                    // bluetoothInitialization call.
                    BLEConstants.blePlugin.Call("setContext", BLEConstants.blePluginContext);
                    BLEConstants.blePlugin.Call("setGameObject", gameObjectName);

                    // bluetoothInitialization is posted to the activity's UI thread with four
                    // proxies: general functions, scan results, connection events, and EEG data
                    // handled by EEGController.
                    BLEConstants.blePluginContext.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        BLEConstants.blePlugin.Call("bluetoothInitialization", new SYTENEXFunctionsCallBackInterface(), new scanCallBackInterface(), new connectionCallBackInterface(), new EEGController.EEGDelegateInterface());
                    }));
                }
            }
        }

        public string getBTStatus()
        {
            return btStatus;
        }

        public string getBTConnectionStatus()
        {
            return btConnectionStatus;
        }

        #region scan delegates
        public void assignScanCallBack(MyBLEStringCallBack scanCallBackIn)
        {
            scanCallBack = scanCallBackIn;
        }
        #endregion

        #region error Log delegates
        public void assignErrorLogCallBack(MyBLEStringCallBack errorLogCallBackIn)
        {
            errorLogCallBack = errorLogCallBackIn;
        }
        #endregion

        #region returnInUIThread
        void EEG_ReturnInUIThread(bool returnInUIThreadIn)
        {
            BLEConstants.blePlugin.Call("EEG_ReturnInUIThread", returnInUIThreadIn);
        }

        void EEG_ReturnRawDataInUIThread(bool returnRawDataInUIThreadIn)
        {
            BLEConstants.blePlugin.Call("EEG_ReturnRawDataInUIThread", returnRawDataInUIThreadIn);

        }
        #endregion

        public string getSDKVersion()
        {
            // Joins the local library tag and the plugin's reported version with a dot, giving
            // "B0003." followed by the plugin string; pluginClass must already be set by
            // initializeBT.
            return BLEConstants.SDK_LIBRARY_VERSION + "." + BLEConstants.pluginClass.CallStatic<string>("getPluginVersion");

        }

        //connect by address
        public void connectBT(string bluetoothIDToConnect)
        {
            // A request is ignored while a device is recorded as connected. The status becomes
            // Connecting even when no plugin exists, and stays so until a connection callback
            // arrives.
            if (currentConnectedDevice == "")
            {

                if (BLEConstants.blePlugin != null)
                {
                    BLEConstants.blePlugin.Call("connectBT", bluetoothIDToConnect);
                }

                // connecting
                updateBTConnectionStatus(BLEConstantsExternal.connecting);
            }
        }

        public void disconnectBT(string address)
        {
            // Local state is cleared and Not Connected reported right away, without waiting for
            // the plugin's connectionBroken callback.
            if (BLEConstants.blePlugin != null)
                BLEConstants.blePlugin.Call("disconnectBT", address);

            currentConnectedDevice = string.Empty;
            updateBTConnectionStatus(BLEConstantsExternal.notConnected);
        }

        //start/stop scanning and refresh
        public void startStopScanning(string status)
        {
            // Only the exact string "true" starts scanning; any other value, including null, stops
            // it.
            if (status == "true")
                BLEConstants.blePlugin.Call("startStopScanning", true);
            else
                BLEConstants.blePlugin.Call("startStopScanning", false);

        }

        //clear out list, start fresh
        public void clearList()
        {
           
            BLEConstants.blePlugin.Call("clearBLEDeviceList");
        }

        //add one device found to the list
        public void oneDeviceFound(string list)
        {
 
			// Keeps the text after the first '>', e.g. "<dev>AA:BB" yields "AA:BB"; with no '>'
			// IndexOf gives -1 and the whole string is kept.
			string scanBLEResult = list.Substring(list.IndexOf (">") + 1, list.Length - list.IndexOf (">")-1);

            if (scanCallBack != null)
            {
                scanCallBack(scanBLEResult);
            }

        }

        //return the current connected device for the table
        public string getCurrentConnectedDevice()
        {
            return currentConnectedDevice;
        }

        //method to check if bluetooth is on
        public void bluetoothSwitchStatus(string stat)
        {
            // Any value other than "on" counts as off and also forces the connection status to Not
            // Connected, while currentConnectedDevice is left unchanged.
            if (stat == "on")
            {
                btStatus = BLEConstants.deviceOn;
            }
            else
            {
                btStatus = BLEConstants.deviceOff;
                updateBTConnectionStatus(BLEConstantsExternal.notConnected);
            }
        }

        #region btConnectionStatusDelegate
        public void addBTDeviceConnectionDelegate(MyBLEStringCallBack callBack)
        {
            btConnectionStatusCallBack = callBack;
        }

        /// <summary>
        /// Stores the status before notifying, so getBTConnectionStatus already returns the new
        /// value inside the callback; the log line is written only when a callback is assigned.
        /// </summary>
        private void updateBTConnectionStatus(string status)
        {
            btConnectionStatus = status;

            if (btConnectionStatusCallBack != null)
            {
                btConnectionStatusCallBack(status);
                Debug.Log("ONE DEVICE FOUND UPDATE BT CONNECTION STATUS" + status);
            }

        }

        public string grabMCUID(string address)
        {
            Debug.Log("grabMCUIDUNITY" + address);
            // Synchronous call into the plugin that returns its string for the given address.
            return BLEConstants.blePlugin.Call<string>("grabMCUID", address);
        }
        #endregion

        /// <summary>
        /// Fills the dictionary from BlueToothConnection.txt, splitting each line at its first
        /// comma into key and value; lines without a comma are skipped and a key already present
        /// keeps its earlier value.
        /// </summary>
        private void readBlueToothLocalFile(ref Dictionary<string, string> UUIDMACIn)
        {
            // Opening and closing an append-mode writer creates the file if it is absent, so the
            // reader below does not fail on first run.
            StreamWriter sw = new StreamWriter(BLEConstants.getPATH() + "BlueToothConnection.txt", true);
            sw.Close();
            StreamReader readBlueToothFile = new StreamReader(BLEConstants.getPATH() + "BlueToothConnection.txt");
            string line = "";
            while ((line = readBlueToothFile.ReadLine()) != null)
            {
                var index = line.IndexOf(',');
                if (index != -1)
                {
                    if (UUIDMACIn.ContainsKey(line.Substring(0, index)))
                        continue;
                    else
                        UUIDMACIn.Add(line.Substring(0, index), line.Substring(index + 1, line.Length - (index + 1)));
                }
            }
            readBlueToothFile.Close();
        }

        //writes the mcu uuid to local file
        private bool writeUUID(string uniqueIDMAC, string MCUID, ref Dictionary<string, string> MCUids)
        {
            //check to see if the device is already in there
            if (MCUids.ContainsKey(uniqueIDMAC)) return false;
            // Returns false without touching any file when the key is already known. Otherwise it
            // appends "key,value" to BlueToothConnection.txt in the format readBlueToothLocalFile
            // parses, adds the pair to the dictionary, and appends the value alone to
            // BlueToothConnectionMCUID.txt.
            StreamWriter sw = new StreamWriter(BLEConstants.getPATH() + "BlueToothConnection.txt", true);

            sw.WriteLine(uniqueIDMAC + ',' + MCUID);

            MCUids.Add(uniqueIDMAC, MCUID);
            sw.Close();

            StreamWriter sw1 = new StreamWriter(BLEConstants.getPATH() + "BlueToothConnectionMCUID.txt", true);
            sw1.WriteLine(MCUID);
            sw1.Close();
            return true;
        }

        private string loadSVMText(string fileName)
        {
            // Loads a TextAsset from a Resources folder by name; if none is found the cast yields
            // null and reading text throws.
            TextAsset asset = (TextAsset)Resources.Load(fileName, typeof(TextAsset));
            return asset.text;

        }


        //calls for various reasons when device is either found or when progress of connecting to the device
        //is in progress. Problem is when the device is found .. this doesn't happen you have to be in progress of 
        //connecting
        private class SYTENEXFunctionsCallBackInterface : AndroidJavaProxy
        {
            /// <summary>
            /// The base name binds this proxy to the plugin's nested Java interface; the plugin
            /// reaches the methods below by name, so the names must match that interface.
            /// </summary>
            public SYTENEXFunctionsCallBackInterface() : base("com.selnevik.SYTENEXUnityAndroidPlugin.MainActivity$SYTENEXFunctionsCallBackInterface")
            {
            }

            void initializedFinished()
            {
                Debug.Log("Initialized Finished");
                // Scanning starts automatically once the plugin reports that initialization is
                // done.
                instance.startStopScanning("true");
            }

            void bluetoothStatusCallBack(bool btStatus)
            {
                // Android has NOT sent the bluetooth status yet 
            }
            void errorLog(string error)
            {
                // Each proxy prefixes its errors ("SYTENEX Error ", "Scan Error ", "Connection
                // Error "), so one error callback can tell the three sources apart.
                if (instance.errorLogCallBack != null)
                {
                    instance.errorLogCallBack("SYTENEX Error " + error);
                }
            }
        }
        //this where we would get a callback when one device is found
        private class scanCallBackInterface : AndroidJavaProxy
        {
            public scanCallBackInterface() : base("com.selnevik.SYTENEXUnityAndroidPlugin.MainActivity$scanCallBackInterface")
            {
            }

             //this is where devices are found and returned to a string from android plugin through this command
            void deviceFoundCB(string result)
            {
                // The raw plugin result goes to the same scanCallBack as oneDeviceFound, but
                // without its '>' stripping.
                if (instance.scanCallBack != null)
                    instance.scanCallBack(result);

                Debug.Log("scanCallBackInterface" + result);
            }

            //not being utilized currently
            void scanReset()
            {
            }
            void errorLog(string error)
            {
                if (instance.errorLogCallBack != null)
                {
                    instance.errorLogCallBack("Scan Error " + error);
                }
            }
        }

        //this is for connection when the device is connected.
        private class connectionCallBackInterface : AndroidJavaProxy
        {
            public connectionCallBackInterface() : base("com.selnevik.SYTENEXUnityAndroidPlugin.MainActivity$connectionCallBackInterface")
            {
            }

            void connectionSucceed(string address)
            {
                // Records the address before notifying, so a status callback can already read it
                // through getCurrentConnectedDevice.
                instance.currentConnectedDevice = address;
                instance.updateBTConnectionStatus(BLEConstantsExternal.connected);
            }

            void connectionFail(string address, string errorLog)
            {
                //this is for the connection that failed.. but again only gives back
                //the device address if the device connection was in progress
                instance.currentConnectedDevice = string.Empty;
                // Clearing the device lets connectBT accept a new request after a failure.
                instance.updateBTConnectionStatus(BLEConstantsExternal.notConnected);
            }

            void connectionBroken(string address)
            {
                // Same reset as connectionFail: a dropped link clears the device and reports Not
                // Connected.
                instance.currentConnectedDevice = string.Empty;
                instance.updateBTConnectionStatus(BLEConstantsExternal.notConnected);


            }
            void errorLog(string error)
            {
                if (instance.errorLogCallBack != null)
                {
                    instance.errorLogCallBack("Connection Error " + error);
                }
            }

        }
    }
}
