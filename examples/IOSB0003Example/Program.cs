// Plays the caller of the iOS SDK B0003: it hands the plugin its callbacks, then starts Bluetooth, scans, connects
// to each headband found in turn until one connects, asks the version and MCU id, and receives EEG while the headband
// recording lasts; it prints what the SDK hands back.
// Usage: dotnet run --project examples/IOSB0003Example -- <headband recording>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NORVETO;

static class Program
{
	// The plugin, in C, reads the recording's name from the process environment.
	[DllImport("libc")]
	static extern int setenv(string name, string value, int overwrite);

	// The plugin answers from its own thread: wait until the condition holds or the time is up.
	static bool Until(Func<bool> done, int ms)
	{
		for (int waited = 0; waited < ms && !done(); waited += 10) Thread.Sleep(10);
		return done();
	}

	static int Main(string[] args)
	{
		if (args.Length < 1) { Console.WriteLine("usage: IOSB0003Example <headband recording>"); return 2; }
		setenv("HEADBAND_RECORDING", System.IO.Path.GetFullPath(args[0]), 1);
		Headband.HeadbandRecording recording = Headband.HeadbandRecording.Read(args[0]);
		BLEController ble = BLEController.getInstance();
		EEGController eeg = EEGController.getInstance();
		// The scan callback fills this on the plugin's thread, and every access takes its lock.
		List<string> found = new List<string>();
		string status = null;
		float relaxation = 0;
		ble.putCompletedBTInit(s => Console.WriteLine("Bluetooth initialized: " + s));
		ble.putBLE_BluetoothSwitchStatus(ble.bluetoothSwitchStatus);
		ble.putBLE_SetDeviceList(ble.oneDeviceFound);
		ble.putBLE_SetDeviceConnectStatus(s => ble.doneConnection(s));
		// A not-connected report is handed to disconnectBT only while the SDK's status is not
		// already "Not Connected".
		ble.putBLE_SetDeviceNotConnectStatus(s => { if (ble.getBTConnectionStatus() != "Not Connected") ble.disconnectBT(s); });
		eeg.putEEG_GetMentalStateData(eeg.EEG_GetMentalStateData);
		eeg.putEEG_GetAccXYZ(eeg.EEG_GetAccXYZ);
		eeg.putEEG_GetGoodConnectionCheck(eeg.EEG_GetGoodConnectionCheck);
		eeg.putEEG_GetChannelStatus(eeg.EEG_GetChannelStatus);
		eeg.putEEG_batteryLevelUpdate(eeg.EEG_GetBatteryLevelUpdate);
		ble.assignScanCallBack(d => { lock (found) found.Add(d); });
		ble.addBTDeviceConnectionDelegate(s => Console.WriteLine("status: " + (status = s)));
		eeg.assignRelaxationDelegate(v => relaxation = v);
		eeg.assignAttentionDelegate(v => Console.WriteLine("relaxation " + relaxation + "  attention " + v));
		eeg.assignACCDelegate(v => Console.WriteLine("accelerometer: " + string.Join(" ", v)));
		eeg.assignChannelStatusDelegate(v => Console.WriteLine("channels: " + string.Join(" ", v.Select(c => c ? 1 : 0))));
		eeg.assignGoodConnectionCheckDelegate(v => Console.WriteLine("contact: " + v));
		eeg.assignBatteryUpdateCallBack(v => Console.WriteLine("battery: " + v));

		ble.initializeBT("iOS");
		Until(() => ble.getBTStatus() == "Device_On", 1000);
		Console.WriteLine("Bluetooth: " + ble.getBTStatus());
		ble.startStopScanning("true");
		// Scanning gets a fixed 1 s. Headbands reported after the snapshot below are not tried.
		Thread.Sleep(1000);
		string[] devices;
		lock (found) devices = found.ToArray();
		Console.WriteLine("found: " + string.Join(", ", devices));
		foreach (string device in devices)
		{
			Console.WriteLine("connect " + device);
			status = null;
			ble.connectBT(device.Split('|').Last());
			// status is cleared before each attempt. Only "Connected" stops the loop, and a
			// headband that gives neither answer within 2 s is passed over.
			if (Until(() => status == "Connected" || status == "Not Connected", 2000) && status == "Connected") break;
		}
		if (status != "Connected") return 1;
		Console.WriteLine("SDK version: " + ble.getSDKVersion());
		// The MCU id is asked of the SDK for the connected headband rather than delivered by a
		// callback.
		Console.WriteLine("MCU id: " + ble.grabMCUID(ble.getCurrentConnectedDevice()));
		eeg.EEG_StartReceiving();
		Thread.Sleep(recording.readings.Count * recording.every + 500);
		Console.WriteLine("disconnect");
		// Nothing waits for the disconnect's report before the process exits.
		ble.disconnectBT(ble.getCurrentConnectedDevice());
		return 0;
	}
}
