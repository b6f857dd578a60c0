// Stand-in for the headband's Android plugin for SDK B0002 (Java class com.selnevik.NSBplugin.MainActivity),
// a device's driver, fed by the headband recording (see HeadbandRecording.cs). It answers by UnitySendMessage:
// Bluetooth messages to the game object of setGameObject, EEG readings to that of setEEGGameObject, in the
// formats that SDK B0002's parsers read ("<x>y>z>"; channel status one digit a channel).
using System.Collections.Generic;
using System.Linq;
using Headband;
using com.unity3d.player;

namespace com.selnevik.NSBplugin
{
	public class MainActivity : AndroidHeadbandPlugin
	{
		static MainActivity plugin;
		readonly List<string[]> paired = new List<string[]>();
		object context;
		string gameObject, eegGameObject;

		public static MainActivity instance() => plugin ?? (plugin = new MainActivity());

		public static string getPluginVersion() => "1.0";

		public void setContext(object context) { this.context = context; }

		public void setGameObject(string gameObjectName) { gameObject = gameObjectName; }

		public void setEEGGameObject(string gameObjectName) { eegGameObject = gameObjectName; }

		public void pluginInit() { }

		public void loadSVMFiles() { }

		public void BluetoothCheck() => Post(() =>
		{
			Load();
			Message("bluetoothSwitchStatus", bluetooth ? "on" : "off");
		});

		public void BluetoothInitialization() { }

		public void btInitDone() { }

		public void scanLeDevice(bool start) => Post(() => Scan(start));

		public void clearBLEDeviceList() => Post(ClearFound);

		public void connectBt(string address) => Post(() => Connect(address));

		public void disconnectBt() => Post(Disconnect);

		public void sendEEGData() => Post(() => StartStop(true));

		public void stopEEGData() => Post(() => StartStop(false));

		// Forgets a paired headband (by name or address) and reports those that remain.
		public void deletePreferences(string deviceName) => Post(() =>
		{
			paired.RemoveAll(d => d[0] == deviceName || d[1] == deviceName);
			Message("deviceRecordListDisplay", string.Join(",", paired.Select(HeadbandRecording.Found)));
		});

		public void requestMCUID() => Post(() => Message("grabSenzeBandMCUID", connected == null ? string.Empty : MCUID(connected)));

		void Message(string method, string message) => UnityPlayer.UnitySendMessage(gameObject, method, message);

		protected override void Found(string[] device) => Message("updateDeviceList", string.Join(",", found.Select(HeadbandRecording.Found)));

		protected override void Connected(string address)
		{
			if (!paired.Exists(d => d[1] == address)) paired.Add(recording.Device(address));
			Message("handleConnectedDevice", address);
			Message("sendCommandOnceConnected", address);
		}

		protected override void Failed(string address) => Message("setBluetoothDeviceNotConnectStatus", address);

		protected override void Disconnected(string address) => Message("setBluetoothDeviceNotConnectStatus", address);

		protected override void Broken(string address) => Message("setBluetoothDeviceNotConnectStatus", address);

		protected override void Send(string kind, string[] v)
		{
			switch (kind)
			{
				case "mental": UnityPlayer.UnitySendMessage(eegGameObject, "EEG_GetMentalStateData", "<" + v[0] + ">" + v[1] + ">"); break;
				case "acc": UnityPlayer.UnitySendMessage(eegGameObject, "EEG_GetAccXYZ", "<" + string.Join(">", v) + ">"); break;
				case "channels": UnityPlayer.UnitySendMessage(eegGameObject, "EEG_GetChannelStatus", string.Concat(v)); break;
				case "contact": UnityPlayer.UnitySendMessage(eegGameObject, "EEG_GetConnectionStatus", v[0]); break;
				case "battery": Message("batteryLevelUpdate", v[0]); break;
				case "bluetooth": Message("bluetoothSwitchStatus", v[0]); break;
			}
		}
	}
}
