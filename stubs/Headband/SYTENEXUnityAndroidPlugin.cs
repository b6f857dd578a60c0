// Stand-in for the headband's Android plugin for SDK B0003 (Java class com.selnevik.SYTENEXUnityAndroidPlugin.MainActivity),
// a device's driver, fed by the headband recording (see HeadbandRecording.cs). It answers through the proxies that
// bluetoothInitialization was handed and, by UnitySendMessage, to the game object it was given, in the formats that
// the SDK's parsers read ("<tag>" then the values, space separated).
using System;
using System.Globalization;
using System.Linq;
using Headband;
using UnityEngine;
using com.unity3d.player;

namespace com.selnevik.SYTENEXUnityAndroidPlugin
{
	public class MainActivity : AndroidHeadbandPlugin
	{
		// What the EEG callbacks that take a Java object get: an object with a "data" array.
		public class Data
		{
			public object data;
			public Data(object data) { this.data = data; }
		}

		static MainActivity plugin;
		object context;
		string gameObject;
		AndroidJavaProxy functions, scan, connection, eeg;

		public static MainActivity instance() => plugin ?? (plugin = new MainActivity());

		public static string getPluginVersion() => "1.0";

		public void setContext(object context) { this.context = context; }

		public void setGameObject(string gameObjectName) { gameObject = gameObjectName; }

		public void bluetoothInitialization(AndroidJavaProxy functionsCallBack, AndroidJavaProxy scanCallBack, AndroidJavaProxy connectionCallBack, AndroidJavaProxy eegCallBack)
		{
			functions = functionsCallBack; scan = scanCallBack; connection = connectionCallBack; eeg = eegCallBack;
			Post(() =>
			{
				Load();
				if (recording == null) { Call(functions, "errorLog", "no headband recording (HEADBAND_RECORDING)"); return; }
				Message("bluetoothSwitchStatus", "on");
				Call(functions, "initializedFinished");
			});
		}

		public void startStopScanning(bool start) => Post(() =>
		{
			if (start && !bluetooth) Call(scan, "errorLog", "Bluetooth is off");
			Scan(start);
		});

		public void clearBLEDeviceList() => Post(ClearFound);

		public void connectBT(string address) => Post(() => Connect(address));

		public void disconnectBT(string address) => Post(Disconnect);

		public string grabMCUID(string address) => MCUID(address);

		public void startStopEEG(bool start) => Post(() => StartStop(start));

		static void Call(AndroidJavaProxy proxy, string method, params object[] args) => proxy.Invoke(method, args);

		void Message(string method, string message) => UnityPlayer.UnitySendMessage(gameObject, method, message);

		protected override void Found(string[] device)
		{
			Call(scan, "deviceFoundCB", HeadbandRecording.Found(device));
			Message("oneDeviceFound", "<device>" + HeadbandRecording.Found(device));
		}

		protected override void Connected(string address) => Call(connection, "connectionSucceed", address);

		protected override void Failed(string address)
		{
			Call(connection, "connectionFail", address, "no headband answers at " + address);
			Call(connection, "errorLog", "cannot connect to " + address);
		}

		protected override void Disconnected(string address) => Call(connection, "connectionBroken", address);

		protected override void Broken(string address) => Call(connection, "connectionBroken", address);

		protected override void Send(string kind, string[] v)
		{
			float[] f = v.Select(x => float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : 0f).ToArray();
			string values = string.Join(" ", v);
			switch (kind)
			{
				case "mental":
					Call(eeg, "EEG_GetRelaxation", f[0]);
					Call(eeg, "EEG_GetAttention", f[1]);
					Call(eeg, "EEG_GetMentalWorkload", f[2]);
					Message("EEG_GetMentalStateData", "<mental>" + values);
					break;
				case "acc":
					Call(eeg, "EEG_GetAccXYZ", AndroidJavaObject.Wrap(new Data(f)));
					Message("EEG_GetAccXYZ", "<acc>" + values);
					break;
				case "channels":
					Call(eeg, "EEG_ChannelStatus", AndroidJavaObject.Wrap(new Data(v.Select(x => x != "0").ToArray())));
					Message("EEG_GetChannelStatus", "<channels>" + values);
					break;
				case "contact":
					Call(eeg, "EEG_GetConnectionStatus", v[0] == "true");
					Message("EEG_GetGoodConnectionCheck", v[0]);
					break;
				case "battery":
					Call(eeg, "EEG_GetBattery", v[0]);
					Message("EEG_GetBatteryLevelUpdate", "<battery>" + v[0]);
					break;
				case "bluetooth":
					Call(functions, "bluetoothStatusCallBack", v[0] == "on");
					Message("bluetoothSwitchStatus", v[0]);
					break;
			}
		}
	}
}
