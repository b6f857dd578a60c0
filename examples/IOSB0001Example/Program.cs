// Plays the caller of the iOS SDK B0001: it hands the plugin its callbacks, then starts Bluetooth, scans, lists
// the headbands found, connects to each in turn until one connects, and receives EEG while the headband recording
// lasts; it prints what the SDK hands back (B0001 hands the MCU id over when a headband connects).
// Usage: dotnet run --project examples/IOSB0001Example -- <headband recording>
using System;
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
		// At 2000 ms this is at most 200 checks, plus one more after the time is up.
		for (int waited = 0; waited < ms && !done(); waited += 10) Thread.Sleep(10);
		return done();
	}

	static int Main(string[] args)
	{
		if (args.Length < 1) { Console.WriteLine("usage: IOSB0001Example <headband recording>"); return 2; }
		// setenv is used, not Environment.SetEnvironmentVariable, because on Unix .NET keeps its
		// own copy of the environment, and native code does not see that copy.
		setenv("HEADBAND_RECORDING", System.IO.Path.GetFullPath(args[0]), 1);
		Headband.HeadbandRecording recording = Headband.HeadbandRecording.Read(args[0]);
		BLEController ble = BLEController.getInstance();
		EEGController eeg = EEGController.getInstance();
		string status = null;
		float relaxation = 0;
		// Every callback is handed over before initializeBT, so no answer from the plugin arrives
		// without a handler.
		ble.putCompletedBTInit(s => Console.WriteLine("Bluetooth initialized: " + s));
		ble.putBluetoothSwitchStatus(ble.bluetoothSwitchStatus);
		ble.putUpdateDeviceList(ble.updateDeviceList);
		ble.putSetBluetoothDevice(ble.handleConnectedDevice);
		ble.putSetBluetoothDeviceNotConnectStatus(ble.setBluetoothDeviceNotConnectStatus);
		ble.putSendCommandOnceConnected(s => ble.sendCommandOnceConnected());
		ble.putbatteryLevelUpdate(s => { ble.batteryLevelUpdate(s); Console.WriteLine("battery: " + ble.getBatteryStatus()); });
		ble.putEEG_grabSenzeBandMCUID(s => Console.WriteLine("MCU id: " + s));
		eeg.putEEG_GetMentalStateData(eeg.EEG_GetMentalStateData);
		eeg.putEEG_GetAccXYZ(eeg.EEG_GetAccXYZ);
		eeg.putEEG_GetConnectionStatus(eeg.EEG_GetConnectionStatus);
		eeg.putEEG_GetChannelStatus(eeg.EEG_GetChannelStatus);
		ble.addBTDeviceConnectionDelegate(s => Console.WriteLine("status: " + (status = s)));
		eeg.assignRelaxationDelegate(v => relaxation = v);
		eeg.assignAttentionDelegate(v => Console.WriteLine("relaxation " + relaxation + "  attention " + v));
		eeg.assignACCDelegate(v => Console.WriteLine("accelerometer: " + string.Join(" ", v)));
		eeg.assignChannelStatusDelegate(v => Console.WriteLine("channels: " + string.Join(" ", v.Select(c => c ? 1 : 0))));
		eeg.assignGoodConnectionCheckDelegate(v => Console.WriteLine("contact: " + v));

		ble.initializeBT("iOS");
		// This goes on after 1 s whatever the status is, and the status is printed either way.
		Until(() => ble.getBTStatus() == "Device_On", 1000);
		Console.WriteLine("Bluetooth: " + ble.getBTStatus());
		ble.startStopScanning("true");
		string[] list = null;
		ble.getDeviceList(l => list = l);
		Until(() => list != null, 2000);
		Console.WriteLine("found: " + string.Join(", ", list));
		foreach (string device in list.Where(d => d != "NULL"))
		{
			Console.WriteLine("connect " + device);
			status = null;
			ble.setBluetoothConnection(device.Split('|').Last());
			// Any answer ends the wait. Only "Connected" stops trying further headbands.
			if (Until(() => status != null, 2000) && status == "Connected") break;
		}
		if (status != "Connected") return 1;
		Console.WriteLine("SDK version: " + ble.getSDKVersion());
		eeg.EEG_StartReceiving();
		// No frames need to run here. For example, 30 readings at 100 ms sleep 3500 ms.
		Thread.Sleep(recording.readings.Count * recording.every + 500);
		Console.WriteLine("disconnect");
		// status is cleared so that the wait ends only on the disconnect's own report, or after 1
		// s at most.
		status = null;
		ble.disconnectBTDevice();
		Until(() => status != null, 1000);
		return 0;
	}
}
