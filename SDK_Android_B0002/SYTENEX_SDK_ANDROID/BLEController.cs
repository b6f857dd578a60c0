/*
 * Wraps a Java Bluetooth plugin behind a lazily created singleton, and caches device, battery,
 * switch and connection state as strings. initializeBT must run first: it creates the Java handles
 * in BLEConstants, gives the plugin a game object name, and queues the plugin's start-up calls on
 * the Android UI thread. Methods such as sendCommand, clearList and forceScan call blePlugin
 * without a null check, so they need that set-up to have worked. Every connection-status change
 * goes through updateBTConnectionStatus, which stores the value and then notifies the one
 * registered delegate. getDeviceList clears the list, waits one second on a timer, then hands the
 * caller the filtered entries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
namespace SYTENEX_SDK_ANDROID
{
    public class BLEController : ScriptableObject
    {
        //Delegates
        public delegate void MyBLECallBack();
        public delegate void MyBLEBoolCallBack(bool boolIn);
        public delegate void MyBLEListCallBack(string[] deviceList);
        public delegate void MyBLEStringCallBack(string stringIn);
        public struct BLEConstantsExternal
        {
            //BT Connection Status
            public const string connected = "Connected";
            public const string notConnected = "Not Connected";
            public const string connecting = "Connecting";
        }
        private string currentConnectedDevice;
        private string deviceList;
        private string battStatus;
        private string btConnectionStatus = BLEConstantsExternal.notConnected;
        private string btStatus = BLEConstants.deviceOff;

        //Singleton debug boolean to prevent bluetooth init multiple time problem
        private bool alreadyInitialized = false;

        /// <summary>
        /// Created on first use through CreateInstance, because a ScriptableObject must not be
        /// built with new.
        /// </summary>
        private static BLEController instance;

        private MyBLEListCallBack deviceListReady;
        private MyBLEStringCallBack btConnectionStatusCallBack;

        /// <summary>
        /// One-shot timer behind getDeviceList. Each call replaces it, and callGetDeviceListCB
        /// ignores ticks from any timer that is no longer current.
        /// </summary>
        private System.Threading.Timer timer;
        public BLEController()
        {
        }
        //Singleton
        public static BLEController getInstance()
        {
            if (instance == null)
            {
                instance = CreateInstance<BLEController>();
            }
            return instance;
        }
        /// <summary>
        /// The flag is set before any Java work. A set-up that fails partway is therefore never
        /// retried on this instance. The plugin is given its context and game object name before
        /// the queued start-up sequence runs. If blePlugin already exists, nothing is rebuilt.
        /// </summary>
        public void initializeBT(string gameObjectName, string developerCode = null)
        {
            if (alreadyInitialized == true)
                return;
            alreadyInitialized = true;
            if (BLEConstants.blePlugin == null)
            {
                BLEConstants.unityActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                BLEConstants.blePluginContext = BLEConstants.unityActivityClass.GetStatic<AndroidJavaObject>("currentActivity");
                BLEConstants.pluginClass = new AndroidJavaClass("com.selnevik.NSBplugin.MainActivity");
                if (BLEConstants.pluginClass != null)
                {
                    BLEConstants.blePlugin = BLEConstants.pluginClass.CallStatic<AndroidJavaObject>("instance");
                    BLEConstants.blePlugin.Call("setContext", BLEConstants.blePluginContext);
                    BLEConstants.blePlugin.Call("setGameObject", gameObjectName);
                    //All the below is messy, but it's to ensure this is 100% run on UI thread
                    BLEConstants.blePluginContext.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        BLEConstants.blePlugin.Call("pluginInit");
                        BLEConstants.blePlugin.Call("loadSVMFiles");
                        BLEConstants.blePlugin.Call("BluetoothCheck");
                        BLEConstants.blePlugin.Call("BluetoothInitialization");
                        BLEConstants.blePlugin.Call("btInitDone");
                    }));
                }
            }
        }

        /// <summary>
        /// Same set-up as the other overload. In addition, a non-null errorLog leads to a
        /// disconnectBt call once the plugin handle exists.
        /// </summary>
        public void initializeBT(string gameObjectName, MyBLEStringCallBack errorLog,
                                string developerCode = null)
        {
            if (alreadyInitialized == true)
                return;
            alreadyInitialized = true;
            if (BLEConstants.blePlugin == null)
            {
                BLEConstants.unityActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                BLEConstants.blePluginContext = BLEConstants.unityActivityClass.GetStatic<AndroidJavaObject>("currentActivity");
                BLEConstants.pluginClass = new AndroidJavaClass("com.selnevik.NSBplugin.MainActivity");
                if (BLEConstants.pluginClass != null)
                {
                    BLEConstants.blePlugin = BLEConstants.pluginClass.CallStatic<AndroidJavaObject>("instance");
                    BLEConstants.blePlugin.Call("setContext", BLEConstants.blePluginContext);
                    BLEConstants.blePlugin.Call("setGameObject", gameObjectName);
                    //All the below is messy, but it's to ensure this is 100% run on UI thread
                    BLEConstants.blePluginContext.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        BLEConstants.blePlugin.Call("pluginInit");
                        BLEConstants.blePlugin.Call("loadSVMFiles");
                        BLEConstants.blePlugin.Call("BluetoothCheck");
                        BLEConstants.blePlugin.Call("BluetoothInitialization");
                        BLEConstants.blePlugin.Call("btInitDone");
                    }));
                }
            }
            if (errorLog != null)
            {
                if (BLEConstants.blePlugin != null)
                {
                    BLEConstants.blePlugin.Call("disconnectBt");
                }
            }
        }

        //Android - Grab Battery Status
        public string getBatteryStatus()
        {
            return battStatus;
        }
        /// <summary>
        /// Stores the raw message as given. getBatteryStatus returns null until the first update
        /// arrives.
        /// </summary>
        public void batteryLevelUpdate(string msg)
        {
            battStatus = msg;
        }
        //Call this to retrieve the status of the device (Android BT On/Off, iOS BLE On/Off)
        public string getBTStatus()
        {
            return btStatus;
        }
        //Call this to retreive the status of the BT Connection (Connected, Not Connected)
        public string getBTConnectionStatus()
        {
            return btConnectionStatus;
        }
        //Call this to assign your custom BT functionality
        public void assignErrorLogDelegate(MyBLEStringCallBack unityBTDelegate)
        {
            if (unityBTDelegate == null)
                return;
        }
        public string getSDKVersion()
        {
            // Needs pluginClass from initializeBT. The result joins both parts with a dot, for
            // example "B0002." followed by the plugin's reported version.
            return BLEConstants.SDK_LIBRARY_VERSION + "." + BLEConstants.pluginClass.CallStatic<string>("getPluginVersion");
        }
        /// <summary>
        /// Asking for the device already held returns at once. After an unset the stored id is
        /// empty, so passing an empty string also returns. currentConnectedDevice is not set here;
        /// handleConnectedDevice sets it later.
        /// </summary>
        public void setBluetoothConnection(string bluetoothIDToConnect)
        {
            if (bluetoothIDToConnect == currentConnectedDevice)
            {
                return;
            }
            // Passing true disconnects without reporting Not Connected, so listeners see the
            // change go straight to Connecting.
            unsetBluetoothDevice(true);
            if (BLEConstants.blePlugin != null)
            {
                updateBTConnectionStatus(BLEConstantsExternal.connecting);
                BLEConstants.blePlugin.Call("connectBt", bluetoothIDToConnect);
            }
        }
        private void setBluetoothDeviceConnectStatus()
        {
        }
        /// <summary>
        /// Clears the stored device even when the plugin is missing. Only a plain unset, not one
        /// made for a reconnect, reports Not Connected.
        /// </summary>
        public void unsetBluetoothDevice(bool unsetToReconnect = false)
        {
            currentConnectedDevice = string.Empty;
            if (BLEConstants.blePlugin != null)
            {
                BLEConstants.blePlugin.Call("disconnectBt");
            }
            if (!unsetToReconnect)
            {
                updateBTConnectionStatus(BLEConstantsExternal.notConnected);
            }
        }
        /// <summary>
        /// Clears the device and reports Not Connected whatever name is passed.
        /// </summary>
        public void setBluetoothDeviceNotConnectStatus(string name)
        {
            currentConnectedDevice = string.Empty;
            updateBTConnectionStatus(BLEConstantsExternal.notConnected);
        }
        /// <summary>
        /// Reports Connected before anything else. It then starts the EEG stream and a BLE scan
        /// through sendCommand.
        /// </summary>
        public void sendCommandOnceConnected()
        {
            updateBTConnectionStatus(BLEConstantsExternal.connected);
            sendCommand("true");
        }
        /// <summary>
        /// Only the exact, case-sensitive text "true" starts things; "True", "1" or null stops
        /// them. The EEG stream and scanning always follow the same flag.
        /// </summary>
        public void sendCommand(string status)
        {
            if (status == "true")
            {
                BLEConstants.blePlugin.Call("sendEEGData");
            }
            else
            {
                BLEConstants.blePlugin.Call("stopEEGData");
            }

            if (status == "true")
            {
                BLEConstants.blePlugin.Call("scanLeDevice", true);
            }
            else
            {
                BLEConstants.blePlugin.Call("scanLeDevice", false);
            }
        }
        public void startStopScanning(string status)
        {
            if (status == "true")
            {
                BLEConstants.blePlugin.Call("scanLeDevice", true);
            }
            else
            {
                BLEConstants.blePlugin.Call("scanLeDevice", false);
            }
        }
        /// <summary>
        /// The message is split on commas. Only a single entry that lacks the marker text, for
        /// example an empty message giving [""], clears the current device. Two or more entries
        /// leave it unchanged.
        /// </summary>
        public void deviceRecordListDisplay(string msg)
        {
            string[] newList = msg.Split(new Char[] { ',' });
            if (newList.Length == 1 && !newList[0].Contains("Selnevik") && !newList[0].Contains("SELNEVIK"))
            {
                currentConnectedDevice = string.Empty;
            }
        }
        /// <summary>
        /// Empties both the plugin's list and the cached copy, so GetDeviceList returns null until
        /// new data arrives.
        /// </summary>
        public void clearList()
        {
            BLEConstants.blePlugin.Call("clearBLEDeviceList");
            updateDeviceList("");
        }
        /// <summary>
        /// string.Copy throws ArgumentNullException on a null list.
        /// </summary>
        public void updateDeviceList(string list)
        {
            deviceList = string.Copy(list);
        }
        /// <summary>
        /// Callbacks are added, not replaced, so all callers who register before the timer fires
        /// get the same result.
        /// </summary>
        public void getDeviceList(MyBLEListCallBack readyCB)
        {
            clearList();
            deviceListReady += readyCB;
            // Captured on the calling thread, so when a context exists the callback is posted back
            // to that thread rather than run on a thread-pool thread.
            SynchronizationContext context = SynchronizationContext.Current;
            // A callback already queued from the old timer is dropped later by the state check in
            // callGetDeviceListCB.
            if (timer != null) timer.Dispose();
            // With this constructor the state passed to the callback is the Timer itself, which
            // the staleness check depends on.
            timer = new System.Threading.Timer(t => { if (context == null) callGetDeviceListCB(t); else context.Post(callGetDeviceListCB, t); });
            // Fires once, after 1000 ms, with no repeat. Whatever updateDeviceList stores during
            // that second is what gets reported.
            timer.Change(1000, Timeout.Infinite);
        }
        public string getCurrentConnectedDevice()
        {
            return currentConnectedDevice;
        }
        public void forceScan()
        {
            BLEConstants.blePlugin.Call("scanLeDevice", true);
        }

        /// <summary>
        /// Only the exact text "on" counts as switched on. Any other value turns the state off,
        /// clears the device and reports Not Connected.
        /// </summary>
        public void bluetoothSwitchStatus(string stat)
        {
            if (stat == "on")
            {
                btStatus = BLEConstants.deviceOn;
            }
            else
            {
                btStatus = BLEConstants.deviceOff;
                currentConnectedDevice = string.Empty;
                updateBTConnectionStatus(BLEConstantsExternal.notConnected);
            }
        }
        /// <summary>
        /// Unlike unsetBluetoothDevice, this leaves btConnectionStatus and its delegate untouched.
        /// </summary>
        public void disconnectBTDevice()
        {
            if (BLEConstants.blePlugin != null)
            {
                BLEConstants.blePlugin.Call("disconnectBt");
            }
            currentConnectedDevice = string.Empty;

        }
        public void unpairOneDevice(string deviceName)
        {
            if (BLEConstants.blePlugin != null)
            {
                BLEConstants.blePlugin.Call("deletePreferences", deviceName);
            }
            currentConnectedDevice = string.Empty;

        }
        /// <summary>
        /// Replaces any earlier delegate, so only one listener is kept.
        /// </summary>
        public void addBTDeviceConnectionDelegate(MyBLEStringCallBack callBack)
        {
            btConnectionStatusCallBack = callBack;
        }

        public void handleConnectedDevice(string device)
        {
            currentConnectedDevice = device;
        }
        public void grabMCUID()
        {
            BLEConstants.blePlugin.Call("requestMCUID");
        }
        /// <summary>
        /// The value is stored before the callback runs, so a listener that calls
        /// getBTConnectionStatus sees the new status.
        /// </summary>
        private void updateBTConnectionStatus(string status)
        {
            btConnectionStatus = status;
            if (btConnectionStatusCallBack != null)
            {
                btConnectionStatusCallBack(status);
            }
        }

        /// <summary>
        /// Opening the file in append mode creates it if missing, so the reader that follows finds
        /// a file. Each line is split at its first comma, so "abc,12,3" gives the key "abc" and the
        /// value "12,3". Lines without a comma are skipped, and the first line for a key wins.
        /// </summary>
        private void readBlueToothLocalFile(ref Dictionary<string, string> UUIDMACIn)
        {
            StreamWriter sw = new StreamWriter(BLEConstants.getPATH() + "BlueToothConnection.txt", true);
            sw.Close();

            StreamReader readBlueToothFile = new StreamReader(BLEConstants.getPATH() + "BlueToothConnection.txt");
            string line;
            while ((line = readBlueToothFile.ReadLine()) != null)
            {
                int split = line.IndexOf(',');
                if (split == -1)
                {

                }
                else
                {
                    if (UUIDMACIn.ContainsKey(line.Substring(0, split)))
                    {
                        continue;
                    }
                    UUIDMACIn.Add(line.Substring(0, split), line.Substring(split + 1, line.Length - (split + 1)));
                }
            }
            readBlueToothFile.Close();
        }
        /// <summary>
        /// Returns false without writing when the key is already known. Otherwise it appends
        /// "key,value" to one file and the bare value to a second file, and records the pair in the
        /// dictionary.
        /// </summary>
        private bool writeUUID(string uniqueIDMAC, string MCUID, ref Dictionary<string, string> MCUids)
        {
            if (MCUids.ContainsKey(uniqueIDMAC))
            {
                return false;
            }
            StreamWriter sw = new StreamWriter(BLEConstants.getPATH() + "BlueToothConnection.txt", true);
            sw.WriteLine(uniqueIDMAC + ',' + MCUID);
            MCUids.Add(uniqueIDMAC, MCUID);
            sw.Close();

            StreamWriter sw1 = new StreamWriter(BLEConstants.getPATH() + "BlueToothConnectionMCUID.txt", true);
            sw1.WriteLine(MCUID);
            sw1.Close();
            return true;
        }
        /// <summary>
        /// Resources.Load returns null when no such TextAsset exists, and then reading .text
        /// throws.
        /// </summary>
        private String loadSVMText(String fileName)
        {
            TextAsset txtAsset = (TextAsset)Resources.Load(fileName, typeof(TextAsset));
            return txtAsset.text;
        }
        /// <summary>
        /// The delegate is taken and cleared before it is invoked, so callbacks registered during
        /// the call wait for the next round. A null list is passed on as the single entry "NULL".
        /// </summary>
        private void callGetDeviceListCB(object state)
        {
            if (state != timer) return;
            MyBLEListCallBack deviceListReady = this.deviceListReady;
            this.deviceListReady = null;
            string[] list = GetDeviceList();
            if (list == null)
            {
                list = new string[1];
                list[0] = "NULL";
                deviceListReady(list);
            }
            else
            {
                deviceListReady(list);
            }
            ((System.Threading.Timer)state).Dispose();
        }
        /// <summary>
        /// Keeps only entries containing either casing of the marker text, in their original order.
        /// For example, "DevA,Phone,DevB", where DevA and DevB carry the marker, becomes
        /// ["DevA","DevB"]. An empty list, or one with no match, gives null.
        /// </summary>
        private string[] GetDeviceList()
        {
            if (deviceList == null || deviceList.Length == 0)
            {
                return null;
            }

            string[] Neeurolist;
            string list = string.Empty;
            Neeurolist = deviceList.Split(new Char[] { ',' });
            int Count = 0;
            for (int i = 0; i < Neeurolist.Length; i++)
            {
                if (Neeurolist[i].Contains("Selnevik") || Neeurolist[i].Contains("SELNEVIK"))
                {
                    if (Count > 0)
                    {
                        list += ",";
                    }
                    list += Neeurolist[i];
                    Count++;
                }
            }
            if (Count == 0)
            {
                return null;
            }
            return list.Split(new char[] { ',' });

        }
    }
}
