/*
 * Runs the B0001 iOS SDK's BLEController and EEGController singletons against a plugin that
 * replays the file written by Recording. Initialize runs once, from the first test's constructor,
 * and keeps its log snapshot in initialized. Each test then calls Start to put every plugin
 * callback again, drop any connection, switch to its own recording and wait for a fresh device
 * list. Connect connects to Address and waits for "Connected". The singletons and the log are
 * static, so state carries from test to test, and any test that changes Bluetooth must set it
 * back.
 */
extern alias IOS_B0001;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using IOS_B0001::NORVETO;
using Xunit;

// The iOS SDK B0001 on the iOS plugin stand-in.
public class IOSB0001Tests : EngineTest
{
	/// <summary>
	/// A second address, used both as a device that is not a Band headband and as a streaming
	/// address that Address does not match.
	/// </summary>
	const string Other = "AA:BB:CC:00:00:02";
	static readonly BLEController ble = BLEController.getInstance();
	static readonly EEGController eeg = EEGController.getInstance();
	/// <summary>
	/// Static because callbacks put during Initialize keep writing to it in later tests.
	/// </summary>
	static readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
	static string[] initialized;
	readonly ConcurrentQueue<string> statuses = new ConcurrentQueue<string>();

	// Not in the type's initializer: the plugin's thread calls back into this type meanwhile.
	public IOSB0001Tests() { initialized = initialized ?? Initialize(); }

	static string[] Initialize()
	{
		Recording("");
		ble.putCompletedBTInit(s => log.Enqueue("init:" + s));
		ble.putBluetoothSwitchStatus(s => { log.Enqueue("bluetooth:" + s); ble.bluetoothSwitchStatus(s); });
		// Initializes twice, with and without an error callback. The expected snapshot holds a
		// single "init:done", so the second call must not report completion again before the
		// snapshot is taken.
		ble.initializeBT("iOS", error => { });
		ble.initializeBT("iOS");
		Until(() => log.Contains("init:done"));
		// The log is not cleared here, so the snapshot is taken from the same queue that Start
		// clears later.
		return log.Append(ble.getBTStatus()).ToArray();
	}

	// A recording, the plugin's callbacks put, no headband connected, and all of the plugin's earlier work done.
	void Start(string readings, string streaming = Address, string devices = "device " + Band + " " + Address + " " + MCU)
	{
		ble.putUpdateDeviceList(s => { log.Enqueue("list:" + s); ble.updateDeviceList(s); });
		ble.putSetBluetoothDevice(ble.handleConnectedDevice);
		ble.putUnsetBluetoothDevice(s => log.Enqueue("unset:" + s));
		ble.putSetBluetoothDeviceConnectStatus(s => log.Enqueue("connected:" + s));
		ble.putSetBluetoothDeviceNotConnectStatus(ble.setBluetoothDeviceNotConnectStatus);
		ble.putSendCommandOnceConnected(s => ble.sendCommandOnceConnected());
		ble.putDeviceRecordListDisplay(ble.deviceRecordListDisplay);
		ble.putbatteryLevelUpdate(ble.batteryLevelUpdate);
		ble.putEEG_grabSenzeBandMCUID(s => log.Enqueue("mcuid:" + s));
		eeg.putEEG_GetMentalStateData(eeg.EEG_GetMentalStateData);
		eeg.putEEG_GetAccXYZ(eeg.EEG_GetAccXYZ);
		eeg.putEEG_GetConnectionStatus(eeg.EEG_GetConnectionStatus);
		eeg.putEEG_GetChannelStatus(eeg.EEG_GetChannelStatus);
		eeg.putEEG_ChangeColorCode(eeg.EEG_ChangeColorCode);
		GC.Collect();
		GC.WaitForPendingFinalizers();
		// The recording is swapped before disconnectBTDevice because, while scanning is on, a
		// disconnect is followed by a "list:" callback. ResetScanScansForHalfASecond shows this.
		// The list waited for below therefore comes from this test's devices.
		ble.unsetBluetoothDevice();
		ble.startStopScanning("true");
		Recording(readings, streaming, devices);
		ble.disconnectBTDevice();
		Assert.True(Until(() => log.Any(m => m.StartsWith("list:"))));
		// Clears the reset's messages so that each test sees only what its own actions cause.
		log.Clear();
		// Added after the reset, so the reset's own status changes never enter statuses.
		ble.addBTDeviceConnectionDelegate(statuses.Enqueue);
	}

	void Connect()
	{
		ble.setBluetoothConnection(Address);
		Assert.True(Until(() => ble.getBTConnectionStatus() == "Connected"));
	}

	[Fact]
	public void InitializeReportsBluetoothOnThenCompletionOnce()
	{
		// Bluetooth reports "on" before initialization completes, and getBTStatus then gives
		// "Device_On".
		Assert.Equal(new[] { "bluetooth:on", "init:done", "Device_On" }, initialized);
		Assert.Equal("B0001.IOS version is 1.0", ble.getSDKVersion());
	}

	[Fact]
	public void DeviceListKeepsOnlySelnevikHeadbandsOrSaysNull()
	{
		Start("", Address, "device " + Band + " " + Address + " " + MCU + "\ndevice Polar-H10 " + Other + " X");
		// Entries read "name|address", and only the Band device is kept. With no match, the list
		// is the single string "NULL".
		Assert.Equal(new[] { Band + "|" + Address }, DeviceList(ready => ble.getDeviceList(l => ready(l))));
		Start("", Address, "device Polar-H10 " + Other + " X");
		Assert.Equal(new[] { "NULL" }, DeviceList(ready => ble.getDeviceList(l => ready(l))));
		DeviceListAskedAgainAnswersEachCaller(ready => ble.getDeviceList(l => ready(l)));
	}

	[Fact]
	public void DeviceListAnswersTheHeadbandsAgainAfterResetScan()
	{
		Start("");
		string[] band = { Band + "|" + Address };
		Assert.Equal(band, DeviceList(ready => ble.getDeviceList(l => ready(l))));
		ble.resetScan();
		Assert.Equal(band, DeviceList(ready => ble.getDeviceList(l => ready(l))));
	}

	[Fact]
	public void ResetScanScansForHalfASecond()
	{
		Start("");
		// With scanning stopped, resetScan opens a scan window. A list arrives inside it, but none
		// arrives 700 ms later, once the half second has passed.
		ble.startStopScanning("false");
		ble.resetScan();
		Recording("", Address, "device " + Band + " " + Other + " X");
		ble.disconnectBTDevice();
		Assert.True(Until(() => log.Any(m => m.StartsWith("list:"))));
		Thread.Sleep(700);
		log.Clear();
		Recording("");
		ble.disconnectBTDevice();
		Thread.Sleep(50);
		Assert.Empty(log);
	}

	[Fact]
	public void ConnectionReportsDeviceStatusAndMCUIDAndEndsOnUnsetOrUnpair()
	{
		Start("");
		Connect();
		// One status only: this SDK reports no "Connecting" step.
		Assert.Equal(new[] { "Connected" }, statuses.ToArray());
		Assert.Equal(Address, ble.getCurrentConnectedDevice());
		Assert.True(Until(() => log.Contains("mcuid:" + MCU)));
		Assert.Contains("connected:" + Address, log);
		// Connecting again to the device already connected adds no second status.
		ble.setBluetoothConnection(Address);
		Assert.Single(statuses);

		ble.unsetBluetoothDevice();
		// Unsetting clears the status at once, while the "unset:" callback comes later from the
		// plugin.
		Assert.Equal("Not Connected", ble.getBTConnectionStatus());
		Assert.True(Until(() => log.Contains("unset:" + Address)));
		Connect();
		// Unpairs by device name, not by address.
		ble.unpairOneDevice(Band);
		Assert.True(Until(() => ble.getCurrentConnectedDevice() == ""));

		// The recording now streams Other, so a connection to Address ends in "Not Connected".
		Recording("", Other);
		ble.setBluetoothConnection(Address);
		Assert.True(Until(() => ble.getBTConnectionStatus() == "Not Connected"));
	}

	[Fact]
	public void BluetoothOffDropsTheConnectionAndBatteryArrives()
	{
		Start("battery 77\nbluetooth off");
		Connect();
		Assert.True(Until(() => ble.getBTStatus() == "Device_Off"));
		Assert.Equal("77", ble.getBatteryStatus());
		Assert.Equal("Not Connected", ble.getBTConnectionStatus());
		Assert.Equal("", ble.getCurrentConnectedDevice());
		// Switches Bluetooth back on because the controller is shared with later tests.
		ble.bluetoothSwitchStatus("on");
	}

	[Fact]
	public void ParsersReadTheDocumentedAccelerationFormatWhereDecimalsHaveACommaToo()
	{
		// The -1 values mark that no mental state has arrived yet.
		float[] acc = null; float relaxation = -1, attention = -1;
		eeg.assignACCDelegate(v => acc = v.ToArray());
		eeg.assignRelaxationDelegate(v => relaxation = v);
		eeg.assignAttentionDelegate(v => attention = v);
		// Mental states are delivered only after EEG_StartReceiving.
		eeg.EEG_StartReceiving();
		CommaDecimals(() =>
		{
			// Parses the "x>y>z<" and "<relaxation>attention>" formats with a dot under de-DE.
			// Example: -500.030000 becomes -500.03f.
			eeg.EEG_GetAccXYZ("-500.030000>615.000000>0.000000<");
			eeg.EEG_GetMentalStateData("<0.5>0.25>");
		});
		Assert.Equal(new[] { -500.03f, 615f, 0f }, acc);
		Assert.Equal((0.5f, 0.25f), (relaxation, attention));
	}

	[Fact]
	public void EachPutRegistrationDeliversItsReadingAndMentalStatesWaitForEEGStart()
	{
		// Sixty mental lines at 5 ms each give about 300 ms of readings. The acc, channel and
		// contact readings arrive with EEG stopped, and mental states do not.
		Start("acc 0.1 0.9 0.2\nchannels 1 0 1 1\ncontact true\n" + string.Concat(Enumerable.Repeat("mental 0.3 0.6 0.1\n", 60)));
		ConcurrentQueue<float> relaxation = new ConcurrentQueue<float>(), attention = new ConcurrentQueue<float>();
		float[] acc = null; bool[] channels = null; bool? contact = null;
		eeg.assignRelaxationDelegate(relaxation.Enqueue);
		eeg.assignAttentionDelegate(attention.Enqueue);
		eeg.assignACCDelegate(v => acc = v.ToArray());
		eeg.assignChannelStatusDelegate(v => channels = v.ToArray());
		eeg.assignGoodConnectionCheckDelegate(v => contact = v);
		eeg.EEG_StopReceiving();
		Connect();
		Assert.True(Until(() => contact != null));
		Assert.Equal(new[] { 0.1f, 0.9f, 0.2f }, acc);
		Assert.Equal(new[] { true, false, true, true }, channels);
		Assert.True(contact);
		Thread.Sleep(30);
		Assert.Empty(relaxation);

		eeg.EEG_StartReceiving();
		Assert.True(Until(() => relaxation.Count >= 4));
		// Of "0.3 0.6 0.1", only the first two values reach the delegates.
		Assert.All(relaxation, v => Assert.Equal(0.3f, v));
		Assert.All(attention, v => Assert.Equal(0.6f, v));
		// sendCommand("false") stops mental states. After 20 ms to settle, the count must not grow
		// over 50 ms, in which about ten readings would otherwise come.
		ble.sendCommand("false");
		Thread.Sleep(20);
		int count = relaxation.Count;
		Thread.Sleep(50);
		Assert.Equal(count, relaxation.Count);
	}
}
