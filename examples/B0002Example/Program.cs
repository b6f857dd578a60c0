// Plays the caller of the Android SDK B0002: its receiving game object, then Bluetooth, a scan, the found list,
// a connect to each listed headband in turn until one connects, the version and MCU id, and EEG while the headband
// recording lasts; it prints what the SDK hands back.
// Usage: dotnet run --project examples/B0002Example -- <headband recording>
using System;
using System.Linq;
using System.Threading;
using SYTENEX_SDK_ANDROID;
using UnityEngine;

// The caller's game object that the plugin's messages reach: it hands each to the SDK method of the same name.
public class Receiver : MonoBehaviour
{
	static BLEController ble => BLEController.getInstance();
	static EEGController eeg => EEGController.getInstance();
	/// <summary>
	/// Each method name must match the message name the plugin sends, since SendMessage finds the
	/// receiver by name; the string argument stays even where it is unused.
	/// </summary>
	public void bluetoothSwitchStatus(string s) => ble.bluetoothSwitchStatus(s);
	public void updateDeviceList(string s) => ble.updateDeviceList(s);
	public void sendCommandOnceConnected(string s) => ble.sendCommandOnceConnected();
	public void setBluetoothDeviceNotConnectStatus(string s) => ble.setBluetoothDeviceNotConnectStatus(s);
	public void batteryLevelUpdate(string s) { ble.batteryLevelUpdate(s); Console.WriteLine("battery: " + ble.getBatteryStatus()); }
	public void handleConnectedDevice(string s) => ble.handleConnectedDevice(s);
	public void deviceRecordListDisplay(string s) => ble.deviceRecordListDisplay(s);
	public void grabSenzeBandMCUID(string s) => Console.WriteLine("MCU id: " + s);
	public void EEG_GetAccXYZ(string s) => eeg.EEG_GetAccXYZ(s);
	public void EEG_GetMentalStateData(string s) => eeg.EEG_GetMentalStateData(s);
	public void EEG_GetConnectionStatus(string s) => eeg.EEG_GetConnectionStatus(s);
	public void EEG_GetChannelStatus(string s) => eeg.EEG_GetChannelStatus(s);
}

static class Program
{
	// Runs frames (60 a second) until the condition holds or the time is up.
	static bool Until(Func<bool> done, int ms)
	{
		// Frames must run while waiting, because the plugin's messages reach Receiver only at a
		// frame. For example, 2000 ms gives 120 frames with a 16 ms sleep each, so the wait is
		// about 1.9 s plus the frames' own work.
		for (int frame = 0; frame < ms * 60 / 1000 && !done(); frame++) { Player.RunFrames(1); Thread.Sleep(1000 / 60); }
		return done();
	}

	static int Main(string[] args)
	{
		if (args.Length < 1) { Console.WriteLine("usage: B0002Example <headband recording>"); return 2; }
		// The plugin reads HEADBAND_RECORDING itself, and the full path keeps the name valid
		// whatever the current directory is later.
		Environment.SetEnvironmentVariable("HEADBAND_RECORDING", System.IO.Path.GetFullPath(args[0]));
		Headband.HeadbandRecording recording = Headband.HeadbandRecording.Read(args[0]);
		BLEController ble = BLEController.getInstance();
		EEGController eeg = EEGController.getInstance();
		string status = null;
		float relaxation = 0;
		ble.addBTDeviceConnectionDelegate(s => Console.WriteLine("status: " + (status = s)));
		eeg.assignRelaxationDelegate(v => relaxation = v);
		eeg.assignAttentionDelegate(v => Console.WriteLine("relaxation " + relaxation + "  attention " + v));
		eeg.assignACCDelegate(v => Console.WriteLine("accelerometer: " + string.Join(" ", v)));
		eeg.assignChannelStatusDelegate(v => Console.WriteLine("channels: " + string.Join(" ", v.Select(c => c ? 1 : 0))));
		eeg.assignGoodConnectionCheckDelegate(v => Console.WriteLine("contact: " + v));

		// The receiving object must exist under the name given to initializeBT and initializeEEG
		// before they run, or the plugin's first messages find no receiver.
		new GameObject("B0002").AddComponent<Receiver>();
		ble.initializeBT("B0002");
		eeg.initializeEEG("B0002");
		ble.startStopScanning("true");
		string[] list = null;
		ble.getDeviceList(l => list = l);
		Until(() => list != null, 2000);
		Console.WriteLine("Bluetooth: " + ble.getBTStatus());
		Console.WriteLine("found: " + string.Join(", ", list));
		// Entries are "name|address". "NULL" entries are skipped, and only the part after the last
		// '|' is passed on.
		foreach (string device in list.Where(d => d != "NULL"))
		{
			Console.WriteLine("connect " + device);
			status = null;
			ble.setBluetoothConnection(device.Split('|').Last());
			// status is cleared first so that an earlier attempt's answer cannot end this wait.
			// Only "Connected" stops the loop.
			if (Until(() => status == "Connected" || status == "Not Connected", 2000) && status == "Connected") break;
		}
		if (status != "Connected") return 1;
		Console.WriteLine("SDK version: " + ble.getSDKVersion());
		ble.grabMCUID();
		eeg.EEG_StartReceiving();
		// Frames run for the whole recording. For example, 50 readings at 100 ms give 5000 + 500 =
		// 5500 ms, which is 330 frames.
		Until(() => false, recording.readings.Count * recording.every + 500);
		Console.WriteLine("disconnect");
		ble.unsetBluetoothDevice();
		return 0;
	}
}
