/*
 * Connects Unity code to an iOS Bluetooth LE framework. BLEConstants binds the native entry
 * points, and the BLEController singleton keeps connection state, forwards commands and turns
 * native events into managed callbacks. Each put* method stores a caller's handler in a static
 * BLEConstants slot and registers a static relay, so the native code calls the relay and the relay
 * invokes the stored handler. The connected device, the raw device list, and the Bluetooth and
 * battery status live on the one instance and change through public methods such as
 * handleConnectedDevice and bluetoothSwitchStatus. Device lists are filtered to marked names and
 * delivered by a one-shot timer one second after the request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using System.IO;
using AOT;

namespace NORVETO
{
    /// <summary>
    /// This class handles sending commands for starting and stopping the stream of data.
    /// It also takes charge of getting completedBTInit to notify GUI about bluetooth initialization has been done.
    /// </summary>
    internal static class BLEConstants
    {
        public const string   SDK_LIBRARY_VERSION                  = "B0001";

        // Bluetooth constants.
        public const int      BLUETOOTH_STRING_TRIM                = 16;
        public const string   searching                            = "Searching ...";
        public const string   next                                 = "Next";
        public const string   verifying                            = "Verifying Connection";
        public const string   deviceOff                            = "Device_Off";
        public const string   deviceOn                             = "Device_On";

        // Delegates.
        public static MyBLEStringCallBack btInitDoneDelegate;
        public static MyBLEStringCallBack deviceRecordListDelegate;
        public static MyBLEStringCallBack setBluetoothDeviceDelegate;
        public static MyBLEStringCallBack updateDeviceListDelegate;
        public static MyBLEStringCallBack unsetBluetoothDeviceDelegate;
        public static MyBLEStringCallBack bluetoothSwitchStatusDelegate;
        public static MyBLEStringCallBack setBluetoothDeviceConnectStatusDelegate;
        public static MyBLEStringCallBack setBluetoothDeviceNotConnectStatusDelegate;
        public static MyBLEStringCallBack sendCommandOnceConnectedDelegate;
        public static MyBLEStringCallBack batteryLevelUpdateDelegate;
        public static MyBLEStringCallBack grabSenzeBandMCUIDDelegate;

        /// <summary>
        /// Has the same signature as BLEController.MyBLEStringCallBack. The put* methods wrap one
        /// in the other because distinct delegate types do not convert implicitly.
        /// </summary>
        public delegate void MyBLEStringCallBack(string stringIn);

        // BLE list
        [DllImport("__Internal", EntryPoint = "connectBLE")]
        public static extern void connectBLE(string message);

        // bluetooth initialize
        [DllImport("__Internal", EntryPoint = "_iOSBluetoothLEInitialize")]
        public static extern void _iOSBluetoothLEInitialize(bool asCentral, bool asPeripheral);

        [DllImport("__Internal", EntryPoint = "disconnectBLE")]
        public static extern void disconnectBLE();

        [DllImport("__Internal", EntryPoint = "unpairDevice")]
        public static extern void unpairDevice(string message);

        [DllImport("__Internal", EntryPoint = "scanOn")]
        public static extern void scanOn(bool msg);
        // END


        [DllImport("__Internal", EntryPoint = "nfl_EEGData")]
        public static extern void nfl_EEGData(string setting);

        [DllImport("__Internal", EntryPoint = "nfl_developerCode")]
        public static extern void nfl_developerCode(string developerCode);

        [DllImport("__Internal", EntryPoint = "nfl_Authenticate")]
        public static extern void nfl_Authenticate();

        [DllImport("__Internal", EntryPoint = "FCBC_deviceRecordListDisplay")]
        public static extern void FCBC_deviceRecordListDisplay(MyBLEStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FCBC_completedBTInit")]
        public static extern void FCBC_completedBTInit(MyBLEStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FCBC_SetBluetoothDevice")]
        public static extern void FCBC_SetBluetoothDevice(MyBLEStringCallBack callback);
        
        [DllImport("__Internal", EntryPoint = "FCBC_updateDeviceList")]
        public static extern void FCBC_updateDeviceList(MyBLEStringCallBack callback);
        
        [DllImport("__Internal", EntryPoint = "FCBC_UnsetBluetoothDevice")]
        public static extern void FCBC_UnsetBluetoothDevice(MyBLEStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FCBC_bluetoothSwitchStatus")]
        public static extern void FCBC_bluetoothSwitchStatus(MyBLEStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FCBC_SetBluetoothDeviceConnectStatus")]
        public static extern void FCBC_SetBluetoothDeviceConnectStatus(MyBLEStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FCBC_SetBluetoothDeviceNotConnectStatus")]
        public static extern void FCBC_SetBluetoothDeviceNotConnectStatus(MyBLEStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FCBC_sendCommandOnceConnected")]
        public static extern void FCBC_sendCommandOnceConnected(MyBLEStringCallBack callback);


        [DllImport("__Internal", EntryPoint = "FNFL_batteryLevelUpdate")]
        public static extern void FNFL_batteryLevelUpdate(MyBLEStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FNFL_EEG_grabSenzeBandMCUID")]
        public static extern void FNFL_EEG_grabSenzeBandMCUID(MyBLEStringCallBack callback);


        /// <summary>
        /// Supplies the native half of the text built by getSDKVersion.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "getVersion")]
        public static extern string getVersion();

        [DllImport("__Internal", EntryPoint = "_iOSBluetoothStopEEGDatarecording")]
        public static extern void _iOSBluetoothStopEEGDatarecording();

        [DllImport("__Internal", EntryPoint = "_iOSBluetoothResumeEEGDatarecording")]
        public static extern void _iOSBluetoothResumeEEGDatarecording();

        /// <summary>
        /// Same folder as the EEG constants; the device mapping files below are read and written
        /// here.
        /// </summary>
        private static string PATH = Application.persistentDataPath + "/SaveFile/";
        public static string getPATH()
        {
            return PATH;
        }
    }


    /// <summary>
    /// Obtained through getInstance. Connection state is held per instance, while the handler slots
    /// filled by the put* methods are static.
    /// </summary>
    public class BLEController : ScriptableObject
    {
        /// <summary>
        /// Set only by handleConnectedDevice, and compared in setBluetoothConnection to skip a
        /// reconnect. Every disconnect or switch-off path resets it to an empty string.
        /// </summary>
        string currentConnectedDevice;
        /// <summary>
        /// Raw comma-separated text from updateDeviceList. It is filtered only when read, then
        /// cleared by callGetDeviceListCB.
        /// </summary>
        string deviceList;
        /// <summary>
        /// Multicast: each getDeviceList call made before the timer fires adds to it, all of them
        /// receive the same list, and then it is reset to null.
        /// </summary>
        MyBLEListCallBack deviceListReady;

        string btConnectionStatus = BLEConstantsExternal.notConnected;
        string btStatus = BLEConstants.deviceOff;
        string battStatus;
        private static BLEController instance;

        private MyBLEStringCallBack btConnectionStatusCallBack;
        
        /// <summary>
        /// One-shot timer for getDeviceList; only the newest one delivers the list.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// One-shot timer that ends the short scan burst started by resetScan.
        /// </summary>
        private Timer scanResetTimer;
        
        /// <summary>
        /// Guards both initializeBT overloads, so native initialization runs at most once on this
        /// instance.
        /// </summary>
        bool alreadyInitialized = false;

        public BLEController()
        {

        }

        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance afterwards;
        /// ScriptableObject.CreateInstance is the Unity way to make this type.
        /// </summary>
        public static BLEController getInstance()
        {
            if (instance == null)
            {
                instance = ScriptableObject.CreateInstance<BLEController>();
            }
            return instance;
        }

        /// <summary>
        /// Just initializeBT with no log.
        /// </summary>
        /// <param name="gameObjectName"></param>
        public void initializeBT(string gameObjectName, string developerCode = null)
        {
            // A second call to either overload returns here without touching native code.
            if (alreadyInitialized) return;
            else alreadyInitialized = true;

            // Starts the native Bluetooth stack in both the central and the peripheral role.
            BLEConstants._iOSBluetoothLEInitialize(true, true);
        }

        /// <summary>
        /// Overload of initializeBT that also accepts an error log delegate.
        /// </summary>
        /// <param name="gameObjectName"></param>
        public void initializeBT(string gameObjectName, MyBLEStringCallBack errorLog, string developerCode = null)
        {
            if (alreadyInitialized) return;
            else alreadyInitialized = true;

            BLEConstants._iOSBluetoothLEInitialize(true, true);
        }

        #region Status updates from framework
        public string getBatteryStatus()
        {
            return battStatus;
        }

        /// <summary>
        /// Stores the latest battery text unchanged. getBatteryStatus returns null until the first
        /// update arrives.
        /// </summary>
        public void batteryLevelUpdate(string msg)
        {
            battStatus = msg;
        }

        /// <summary>
        /// Holds Device_On or Device_Off as set by bluetoothSwitchStatus, and starts as Device_Off.
        /// </summary>
        public string getBTStatus()
        {
            return btStatus;
        }

        public string getBTConnectionStatus()
        {
            return btConnectionStatus;
        }
        #endregion

        public void assignErrorLogDelegate(MyBLEStringCallBack unityBTDelegate)
        {
        }

        public string getSDKVersion()
        {
            // Joins the fixed SDK label with the version string reported by the native framework.
            return BLEConstants.SDK_LIBRARY_VERSION + ".IOS version is " + BLEConstants.getVersion();
        }

        public void putCompletedBTInit(MyBLEStringCallBack unityBTDelegate)
        {
            // The handler is stored before registration, so a callback that arrives at once
            // already finds it. A later call replaces the earlier handler.
            BLEConstants.btInitDoneDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            // Passes the static relay rather than the handler itself, because native-to-managed
            // calls under AOT need a static method marked MonoPInvokeCallback.
            BLEConstants.FCBC_completedBTInit(callBTDoneInit);
        }

        public void putDeviceRecordListDisplay(MyBLEStringCallBack unityBTDelegate)
        {
            BLEConstants.deviceRecordListDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            BLEConstants.FCBC_deviceRecordListDisplay(callDeviceRecordListDisplay);
        }

        public void putSetBluetoothDevice(MyBLEStringCallBack unityBTDelegate)
        {
            BLEConstants.setBluetoothDeviceDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            BLEConstants.FCBC_SetBluetoothDevice(callSetBluetoothDevice);
        }
        
        public void putUpdateDeviceList(MyBLEStringCallBack unityBTDelegate)
        {
            BLEConstants.updateDeviceListDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            BLEConstants.FCBC_updateDeviceList(callUpdateDeviceList);
        }


        public void putUnsetBluetoothDevice(MyBLEStringCallBack unityBTDelegate)
        {
            BLEConstants.unsetBluetoothDeviceDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            BLEConstants.FCBC_UnsetBluetoothDevice(callUnsetBluetoothDevice);
        }

        public void putBluetoothSwitchStatus(MyBLEStringCallBack unityBTDelegate)
        {
            BLEConstants.bluetoothSwitchStatusDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            BLEConstants.FCBC_bluetoothSwitchStatus(callBluetoothSwitchStatus);
        }

        public void putSetBluetoothDeviceConnectStatus(MyBLEStringCallBack unityBTDelegate)
        {
            BLEConstants.setBluetoothDeviceConnectStatusDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            BLEConstants.FCBC_SetBluetoothDeviceConnectStatus(callSetBluetoothDeviceConnectStatus);
        }

        public void putSetBluetoothDeviceNotConnectStatus(MyBLEStringCallBack unityBTDelegate)
        {
            BLEConstants.setBluetoothDeviceNotConnectStatusDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            BLEConstants.FCBC_SetBluetoothDeviceNotConnectStatus(callSetBluetoothDeviceNotConnectStatus);
        }

        public void putSendCommandOnceConnected(MyBLEStringCallBack unityBTDelegate)
        {
            BLEConstants.sendCommandOnceConnectedDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            BLEConstants.FCBC_sendCommandOnceConnected(callSendCommandOnceConnected);
        }


        public void putbatteryLevelUpdate(MyBLEStringCallBack unityBTDelegate)
        {
            BLEConstants.batteryLevelUpdateDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            BLEConstants.FNFL_batteryLevelUpdate(callbatteryLevelUpdate);
        }

        public void putEEG_grabSenzeBandMCUID(MyBLEStringCallBack unityBTDelegate)
        {
            BLEConstants.grabSenzeBandMCUIDDelegate = new BLEConstants.MyBLEStringCallBack(unityBTDelegate);
            BLEConstants.FNFL_EEG_grabSenzeBandMCUID(callEEG_grabSenzeBandMCUID);
        }

        /// <summary>
        /// Each relay forwards the native string unchanged to its slot. A slot is filled only by
        /// its matching put* method, which registers the relay right after filling it.
        /// </summary>
        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callBTDoneInit(string name)
        {
            BLEConstants.btInitDoneDelegate(name);
        }
        
               
        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callDeviceRecordListDisplay(string name)
        {
           BLEConstants.deviceRecordListDelegate(name);
        }
        

        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callSetBluetoothDevice(string name)
        {
            BLEConstants.setBluetoothDeviceDelegate(name);
        }

        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callUpdateDeviceList(string name)
        {
            BLEConstants.updateDeviceListDelegate(name);
        }
        
        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callUnsetBluetoothDevice(string name)
        {
            BLEConstants.unsetBluetoothDeviceDelegate(name);
        }

        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callBluetoothSwitchStatus(string name)
        {
            BLEConstants.bluetoothSwitchStatusDelegate(name);
        }

        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callSetBluetoothDeviceConnectStatus(string name)
        {
            BLEConstants.setBluetoothDeviceConnectStatusDelegate(name);
        }

        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callSetBluetoothDeviceNotConnectStatus(string name)
        {
            BLEConstants.setBluetoothDeviceNotConnectStatusDelegate(name);
        }

        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callSendCommandOnceConnected(string name)
        {
            BLEConstants.sendCommandOnceConnectedDelegate(name);
        }

        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callbatteryLevelUpdate(string name)
        {
            BLEConstants.batteryLevelUpdateDelegate(name);
        }

        [MonoPInvokeCallback(typeof(BLEConstants.MyBLEStringCallBack))]
        static void callEEG_grabSenzeBandMCUID(string name)
        {
            BLEConstants.grabSenzeBandMCUIDDelegate(name);
        }

        /// <summary>
        /// A request for the device already connected is ignored. Otherwise the current link is
        /// dropped with unsetToReconnect true, so listeners see no Not Connected status in between,
        /// and the new id goes to the native connect call. currentConnectedDevice stays empty until
        /// handleConnectedDevice runs.
        /// </summary>
        public void setBluetoothConnection(string bluetoothIDToConnect)
        {
            if (bluetoothIDToConnect == currentConnectedDevice) return;

            unsetBluetoothDevice(true);

            BLEConstants.connectBLE(bluetoothIDToConnect);
        }

        void setBluetoothDeviceConnectStatus()
        {
        }

        /// <summary>
        /// Status strings passed to the connection callback and returned by getBTConnectionStatus.
        /// </summary>
        public struct BLEConstantsExternal
        {
            public const string connected       = "Connected";
            public const string notConnected    = "Not Connected";
            public const string connecting      = "Connecting";
        }


        /// <summary>
        /// Callback shapes for Unity callers; the string one is wrapped into the BLEConstants type
        /// when stored.
        /// </summary>
        public delegate void MyBLEStringCallBack(string stringIn);
        public delegate void MyBLEBoolCallBack(bool boolIn);
        public delegate void MyBLECallBack();
        public delegate void MyBLEListCallBack(string[] deviceList);

        /// <summary>
        /// Clears the device, asks the native code to disconnect, and announces Not Connected
        /// unless the caller is about to reconnect.
        /// </summary>
        public void unsetBluetoothDevice(bool unsetToReconnect = false)
        {
            // Clear gui display.
            currentConnectedDevice = string.Empty;
            BLEConstants.disconnectBLE();

            if (!unsetToReconnect) updateBTConnectionStatus(BLEConstantsExternal.notConnected);
        }

        /// <summary>
        /// Handles the native not-connected event. Unlike unsetBluetoothDevice, it calls no native
        /// disconnect; it only resets state and notifies the listener.
        /// </summary>
        public void setBluetoothDeviceNotConnectStatus(string name)
        {
            currentConnectedDevice = string.Empty;
            updateBTConnectionStatus(BLEConstantsExternal.notConnected);
        }

        /// <summary>
        /// Marks the link as connected before sending "true", which turns both the EEG data setting
        /// and scanning on.
        /// </summary>
        public void sendCommandOnceConnected()
        {
            updateBTConnectionStatus(BLEConstantsExternal.connected);

            sendCommand("true");
        }

        /// <summary>
        /// nfl_EEGData receives the value unchanged. Only the exact string "true" turns scanning
        /// on; any other value, including "True" or null, turns it off.
        /// </summary>
        public void sendCommand(string status)
        {
            BLEConstants.nfl_EEGData(status);

            if (status == "true") BLEConstants.scanOn(true);
            else BLEConstants.scanOn(false);
        }

        /// <summary>
        /// Uses the same on/off rule as sendCommand but leaves the EEG data setting alone.
        /// </summary>
        public void startStopScanning(string status)
        {
            if (status == "true") BLEConstants.scanOn(true);
            else BLEConstants.scanOn(false);
        }
        
        public void deviceRecordListDisplay(string msg)
        {
            // If there is no device record, reset UI.
            string [] newList = msg.Split(',');
            // The record list counts as empty when splitting on commas yields a single entry
            // without the device marker in either casing. For example, "" or "none" clears the
            // device, while "a,b" has two entries and leaves it set even though neither is marked.
            if (newList.Length == 1 && !newList[0].Contains("Selnevik") && !newList[0].Contains("SELNEVIK"))
            {
                currentConnectedDevice = string.Empty;
            }
        }

        public void clearList()
        {
            updateDeviceList("");
        }

        public void updateDeviceList(string list)
        {
            deviceList = string.Copy(list);
        }

        /// <summary>
        /// Queues readyCB and restarts a one-second timer. Callbacks requested within that window
        /// are all answered together with the list collected by then.
        /// </summary>
        public void getDeviceList(MyBLEListCallBack readyCB)
        {
            deviceListReady += readyCB;
            // Captured on the caller's thread so that the timer, which fires on a thread-pool
            // thread, can post delivery back to that thread (Unity's main thread when called from
            // there). With no context, the callback runs directly on the pool thread.
            SynchronizationContext context = SynchronizationContext.Current;
            // Disposing the earlier timer postpones delivery. A tick it already queued is dropped
            // by the state check in callGetDeviceListCB.
            if (timer != null) timer.Dispose();
            // The single-argument Timer constructor passes the timer itself as state, which is how
            // callGetDeviceListCB recognises the newest timer.
            timer = new Timer(t => { if (context == null) callGetDeviceListCB(t); else context.Post(callGetDeviceListCB, t); });
            // Fires once after 1000 ms; Timeout.Infinite turns off repeating.
            timer.Change(1000,Timeout.Infinite);
        }

        public string getCurrentConnectedDevice()
        {
            return currentConnectedDevice;
        }

        public void forceScan()
        {
        }

        public void bluetoothSwitchStatus(string stat)
        {
            // Only the exact value "on" counts as on. Anything else, including null, switches to
            // off, clears the device and announces Not Connected.
            switch (stat)
            {
                case "on":
                    btStatus = BLEConstants.deviceOn;
                    break;
                default:
                {
                    btStatus = BLEConstants.deviceOff;

                    currentConnectedDevice = string.Empty;

                    updateBTConnectionStatus(BLEConstantsExternal.notConnected);
                }
                    break;
            }
        }

        /// <summary>
        /// Calls the native disconnect only. Local state and the listener stay as they are until
        /// the native not-connected event is handled.
        /// </summary>
        public void disconnectBTDevice()
        {
            BLEConstants.disconnectBLE();
        }

        /// <summary>
        /// Passes the name straight to native unpairing; no local state changes.
        /// </summary>
        public void unpairOneDevice(string deviceName)
        {
            BLEConstants.unpairDevice(deviceName);
        }

        public void addBTDeviceConnectionDelegate(MyBLEStringCallBack callBack)
        {
			// Replaces any earlier callback, so only one listener is kept.
			btConnectionStatusCallBack = callBack;
        }

        public void handleConnectedDevice(string device )
        {
            // The only place the connected device is set; setBluetoothConnection compares against
            // this value.
            currentConnectedDevice = device;
        }

        public void grabMCUID()
        {
        }

        /// <summary>
        /// At the start, the device sends a lot of noisy data, so the scan is reset after a short time.
        /// </summary>
        public void resetScan()
        {
            Debug.Log("Reset scan is called");
            // Scanning is turned on here and off again 500 ms later by resetScanOff. A new call
            // disposes the pending timer and restarts the 500 ms window.
            BLEConstants.scanOn(true);
            if (scanResetTimer != null) scanResetTimer.Dispose();
            scanResetTimer = new Timer(resetScanOff,null,500,Timeout.Infinite);
        }

        private void resetScanOff(object state)
        {
            // Runs on a thread-pool thread; it switches scanning off and then disposes its own
            // timer.
            Debug.Log("Reset scan off is called");
            BLEConstants.scanOn(false);
            scanResetTimer.Dispose();
        }

        void updateBTConnectionStatus(string status)
        {
            // The status is stored first, so getBTConnectionStatus already returns it while the
            // listener runs. With no listener, the notification is skipped.
            btConnectionStatus = status;

            // Can pass data to other objects by calling their methods accordingly.
            if (btConnectionStatusCallBack != null)
            {
                btConnectionStatusCallBack(status);
            }
        }

        #region BT device MCUID and UUID mapping function
        /// <summary>
        /// 将读取的TXT数据转到dictionary
        /// </summary>
        /// <param name="UUIDMACIn"></param>
        void readBlueToothLocalFile(ref Dictionary<string, string> UUIDMACIn)
        {
            // Opening in append mode and closing at once creates the file if it is absent, so the
            // reader below can open it. The SaveFile folder must already exist, because
            // StreamWriter does not create directories.
            StreamWriter sw = new StreamWriter(BLEConstants.getPATH() + "BlueToothConnection.txt", true);
            sw.Close();

            StreamReader readBlueToothFile = new StreamReader(BLEConstants.getPATH() + "BlueToothConnection.txt");
            string line;
            while ((line = readBlueToothFile.ReadLine()) != null)
            {
                // File reading section.
                int index = line.IndexOf(',');
                // Lines are split at the first comma, so "id,ab,c" maps id to "ab,c". Lines
                // without a comma are skipped, and the first line for a key wins over later
                // duplicates.
                if (index == -1) continue;

                if (UUIDMACIn.ContainsKey(line.Substring(0, index))) continue;
                UUIDMACIn.Add(line.Substring(0, index), line.Substring(index + 1, line.Length - (index + 1)));
            }
            readBlueToothFile.Close();
        }

        /// <summary>
        /// Appends a new id-to-MCUID pair to the mapping file and the dictionary, and the MCUID
        /// alone to a second file. Returns false and writes nothing when the id is already known.
        /// </summary>
        bool writeUUID(string uniqueIDMAC, string MCUID, ref Dictionary<string, string> MCUids)
        {
            // if key contains then we don't add.
            if (MCUids.ContainsKey(uniqueIDMAC)) return false;

            StreamWriter sw = new StreamWriter(BLEConstants.getPATH() + "BlueToothConnection.txt", true);
            sw.WriteLine(uniqueIDMAC + ',' + MCUID);
            MCUids.Add(uniqueIDMAC, MCUID);
            sw.Close();

            StreamWriter sw1 = new StreamWriter(BLEConstants.getPATH() + "BlueToothConnectionMCUID.txt", true);
            sw1.WriteLine(MCUID);
            sw1.Close();
            return true;
        }

        #endregion

        #region SVM text loading

        string loadSVMText(string fileName)
        {
            // The name is a path under a Resources folder, given without extension. The asset must
            // exist, since Resources.Load returns null otherwise.
            TextAsset mytxtdata = (TextAsset)Resources.Load(fileName, typeof(TextAsset)); //注意不能写fileName.txt
            return mytxtdata.text;
        }

        #endregion

        void callGetDeviceListCB(object state)
        {
            // Ticks from replaced timers are ignored. The pending callbacks are taken and reset
            // before they are invoked, so requests made during delivery start a new batch.
            // deviceList is cleared so the next request sees only newer updates.
            if (state != timer) return;
            MyBLEListCallBack deviceListReady = this.deviceListReady;
            this.deviceListReady = null;
            string [] list = GetDeviceList();
            clearList();

            // With no matching devices, listeners get a one-element array holding "NULL" instead
            // of null.
            if (list == null)
            {
                // Update display.
                list = new string[1];
                list[0] = "NULL";
                deviceListReady(list);
            }
            else
            {
                deviceListReady(list);
            }
            
            ((Timer)state).Dispose();
        }

        /// <summary>
        /// Uses deviceList to separate device name and uuid.
        /// swap objects if necessary.
        /// </summary>
        /// <returns></returns>
        string [] GetDeviceList()
        {
            // A null or empty raw list yields null.
            if (deviceList == null || deviceList.Length == 0)
            {
                return null;
            }
            string[] outList;
            string outString = string.Empty;

            // Keeps only entries that contain the device marker in either casing, in their
            // original order. For example, "DevA-marked,Phone,DevB-marked" becomes two entries.
            // When nothing matches, the method returns null.
            outList = deviceList.Split(',');
            int counter = 0;
            for (int i = 0; i < outList.Length; i++)
            {
                if (outList[i].Contains("Selnevik") || outList[i].Contains("SELNEVIK"))
                {
                    if (counter > 0) outString += ",";

                    outString += outList[i];
                    counter++;
                }
            }

            if (counter == 0) return null;

            // Splitting the rejoined string gives an array that holds only the kept entries.
            return outString.Split(',');
        }
        
    }
}
