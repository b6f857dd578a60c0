/*
 * Exercises the B0002 build of the Android SDK, brought in under its own extern alias so its
 * controllers are told apart from the same namespace used without an alias, against a plugin fed
 * by the readings given to Recording. B0002Receiver takes the place of the caller's object named
 * B0002: each message the plugin sends it is logged as method:payload and handed to the matching
 * SDK controller, so a test can wait on the log. BLEController and EEGController are singletons
 * shared by every test, so initialization runs once through a static field, and each test's Start
 * resets connection, receiving, scanning and the log before checking anything.
 */
extern alias B0002;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using B0002::SYTENEX_SDK_ANDROID;
using UnityEngine;
using Xunit;

// What the library's caller does: the game object that the plugin's messages reach hands them to the SDK.
public class B0002Receiver : MonoBehaviour
{
	/// <summary>
	/// Entries read method:payload, as in "bluetoothSwitchStatus:on", which Initialize collects.
	/// </summary>
	public readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
	static BLEController ble => BLEController.getInstance();
	static EEGController eeg => EEGController.getInstance();
	void Log(string method, string message) => log.Enqueue(method + ":" + message);

	public void bluetoothSwitchStatus(string s) { Log("bluetoothSwitchStatus", s); ble.bluetoothSwitchStatus(s); }
	public void updateDeviceList(string s) { Log("updateDeviceList", s); ble.updateDeviceList(s); }
	/// <summary>
	/// The payload is logged but not passed on, since the SDK call takes no argument.
	/// </summary>
	public void sendCommandOnceConnected(string s) { Log("sendCommandOnceConnected", s); ble.sendCommandOnceConnected(); }
	public void setBluetoothDeviceNotConnectStatus(string s) { Log("setBluetoothDeviceNotConnectStatus", s); ble.setBluetoothDeviceNotConnectStatus(s); }
	public void batteryLevelUpdate(string s) { Log("batteryLevelUpdate", s); ble.batteryLevelUpdate(s); }
	public void handleConnectedDevice(string s) { Log("handleConnectedDevice", s); ble.handleConnectedDevice(s); }
	public void deviceRecordListDisplay(string s) { Log("deviceRecordListDisplay", s); ble.deviceRecordListDisplay(s); }
	/// <summary>
	/// Logged only, not forwarded, so the MCU id can be seen only in this log, which the
	/// bluetooth-off test waits on.
	/// </summary>
	public void grabSenzeBandMCUID(string s) => Log("grabSenzeBandMCUID", s);
	public void EEG_GetAccXYZ(string s) { Log("EEG_GetAccXYZ", s); eeg.EEG_GetAccXYZ(s); }
	public void EEG_GetMentalStateData(string s) { Log("EEG_GetMentalStateData", s); eeg.EEG_GetMentalStateData(s); }
	public void EEG_GetConnectionStatus(string s) { Log("EEG_GetConnectionStatus", s); eeg.EEG_GetConnectionStatus(s); }
	public void EEG_GetChannelStatus(string s) { Log("EEG_GetChannelStatus", s); eeg.EEG_GetChannelStatus(s); }
}

// The Android SDK B0002 on its plugin stand-in.
public class AndroidB0002Tests : EngineTest
{
	const string Other = "AA:BB:CC:00:00:02";
	static readonly BLEController ble = BLEController.getInstance();
	static readonly EEGController eeg = EEGController.getInstance();
	/// <summary>
	/// A static initializer, so the SDK is initialized once for the class however many tests run,
	/// and every test checks the same result.
	/// </summary>
	static readonly string[] initialized = Initialize();
	readonly ConcurrentQueue<string> statuses = new ConcurrentQueue<string>();
	B0002Receiver receiver;

	static string[] Initialize()
	{
		Recording("");
		B0002Receiver r = Add<B0002Receiver>("B0002");
		// Both initializeBT overloads are called so the first test can check that together they
		// produce one bluetooth check, not two.
		ble.initializeBT("B0002", error => { });
		ble.initializeBT("B0002");
		eeg.initializeEEG("B0002");
		Until(() => r.log.Count > 0);
		// The current bluetooth status is appended so one array holds both the messages and the
		// state, e.g. "bluetoothSwitchStatus:on" then "Device_On".
		return r.log.Append(ble.getBTStatus()).ToArray();
	}

	// A recording, no headband connected, and all of the plugin's earlier work done.
	void Start(string readings, string streaming = Address, string devices = "device " + Band + " " + Address + " " + MCU)
	{
		// Drops the previous test's objects, its receiver among them, before this test's recording
		// and receiver are set up.
		Player.Clear();
		Recording(readings, streaming, devices);
		receiver = Add<B0002Receiver>("B0002");
		ble.unsetBluetoothDevice();
		eeg.EEG_StopReceiving();
		// Scanning is switched back on and clearList asks for a new list; the updateDeviceList
		// message shows the plugin has caught up with every earlier command, and clearing the log
		// then leaves only this test's messages.
		ble.startStopScanning("true");
		ble.clearList();
		Assert.True(Until(() => receiver.log.Any(m => m.StartsWith("updateDeviceList:"))));
		receiver.log.Clear();
		// Registered after the reset, so statuses holds only the connection changes this test
		// causes.
		ble.addBTDeviceConnectionDelegate(statuses.Enqueue);
	}

	void Connect()
	{
		ble.setBluetoothConnection(Address);
		// setBluetoothConnection returns before the plugin answers, so the Connected state is
		// waited for.
		Assert.True(Until(() => ble.getBTConnectionStatus() == "Connected"));
	}

	[Fact]
	public void InitializeBTChecksBluetoothOnceForBothOverloads()
	{
		Assert.Equal(new[] { "bluetoothSwitchStatus:on", "Device_On" }, initialized);
		Assert.Equal("B0002.1.0", ble.getSDKVersion());
	}

	[Fact]
	public void DeviceListKeepsOnlySelnevikHeadbandsOrSaysNull()
	{
		Start("", Address, "device " + Band + " " + Address + " " + MCU + "\ndevice Polar-H10 " + Other + " X");
		// Only the headband passes the filter, as "name|address"; when no headband is left the
		// list is the single entry "NULL".
		Assert.Equal(new[] { Band + "|" + Address }, DeviceList(ready => ble.getDeviceList(l => ready(l))));
		Start("", Address, "device Polar-H10 " + Other + " X");
		Assert.Equal(new[] { "NULL" }, DeviceList(ready => ble.getDeviceList(l => ready(l))));
		DeviceListAskedAgainAnswersEachCaller(ready => ble.getDeviceList(l => ready(l)));
	}

	[Fact]
	public void ConnectionGoesConnectingThenConnectedAndEndsOnUnsetDisconnectOrUnpair()
	{
		Start("");
		Connect();
		Assert.Equal(new[] { "Connecting", "Connected" }, statuses.ToArray());
		Assert.Equal(Address, ble.getCurrentConnectedDevice());
		// Connecting again to the address already connected adds no status, so statuses stays at
		// two entries.
		ble.setBluetoothConnection(Address);
		Assert.Equal(2, statuses.Count);

		ble.unsetBluetoothDevice();
		Assert.Equal("Not Connected", ble.getBTConnectionStatus());
		Connect();
		ble.disconnectBTDevice();
		Assert.Equal("", ble.getCurrentConnectedDevice());
		Connect();
		ble.unpairOneDevice(Band);
		// Unpairing is reported by a deviceRecordListDisplay message with an empty payload; once
		// it has come, no device is current.
		Assert.True(Until(() => receiver.log.Contains("deviceRecordListDisplay:")));
		Assert.Equal("", ble.getCurrentConnectedDevice());

		// With Other as the recording's streaming address, connecting to Address cannot succeed:
		// the status reads Connecting at once and later falls back to Not Connected.
		Recording("", Other);
		ble.setBluetoothConnection(Address);
		Assert.Equal("Connecting", ble.getBTConnectionStatus());
		Assert.True(Until(() => ble.getBTConnectionStatus() == "Not Connected"));
	}

	[Fact]
	public void ScanningAndEEGFollowTheirCommands()
	{
		Start(string.Concat(Enumerable.Repeat("acc 0.1 0.9 0.2\nmental 0.4 0.7\n", 100)));
		// With scanning off, clearList yields no updateDeviceList payload starting with S within
		// 50 ms and one frame, while forceScan still brings one.
		ble.startStopScanning("false");
		ble.clearList();
		Thread.Sleep(50);
		Player.RunFrames(1);
		Assert.DoesNotContain(receiver.log, m => m.StartsWith("updateDeviceList:S"));
		ble.forceScan();
		Assert.True(Until(() => receiver.log.Any(m => m.StartsWith("updateDeviceList:S"))));

		float relaxation = -1;
		eeg.assignRelaxationDelegate(v => relaxation = v);
		eeg.EEG_StartReceiving();
		Connect();
		// 0.4 is the relaxation value of every mental line in the recording.
		Assert.True(Until(() => relaxation == 0.4f));
		// After sendCommand("false"), 20 ms and a frame let messages already under way arrive; the
		// log count must then hold over another 50 ms and frame, and it grows again once
		// sendCommand("true") resumes them.
		ble.sendCommand("false");
		Thread.Sleep(20);
		Player.RunFrames(1);
		int count = receiver.log.Count;
		Thread.Sleep(50);
		Player.RunFrames(1);
		Assert.Equal(count, receiver.log.Count);
		ble.sendCommand("true");
		Assert.True(Until(() => receiver.log.Count > count));
	}

	[Fact]
	public void BluetoothOffDropsTheConnectionAndBatteryAndMCUIDArrive()
	{
		// The recording reports battery 77 and then switches bluetooth off, which must end the
		// connection and clear the current device.
		Start("battery 77\nbluetooth off");
		Connect();
		ble.grabMCUID();
		Assert.True(Until(() => receiver.log.Contains("grabSenzeBandMCUID:" + MCU)));
		Assert.True(Until(() => ble.getBTStatus() == "Device_Off"));
		Assert.Equal("77", ble.getBatteryStatus());
		Assert.Equal("Not Connected", ble.getBTConnectionStatus());
		Assert.Equal("", ble.getCurrentConnectedDevice());
		// Switches bluetooth back on, since the shared controllers carry this state into the next
		// test.
		ble.bluetoothSwitchStatus("on");
	}

	[Fact]
	public void MentalStatesPassOnlyWhileReceivingAndWhileTheAccelerometerIsUp()
	{
		float relaxation = -1, attention = -1;
		float[] acc = null; bool? contact = null; bool[] channels = null;
		eeg.assignRelaxationDelegate(v => relaxation = v);
		eeg.assignAttentionDelegate(v => attention = v);
		eeg.assignACCDelegate(v => acc = v.ToArray());
		eeg.assignGoodConnectionCheckDelegate(v => contact = v);
		eeg.assignChannelStatusDelegate(v => channels = v.ToArray());

		eeg.EEG_GetAccXYZ("<0.1>0.9>0.2>");
		Assert.Equal(new[] { 0.1f, 0.9f, 0.2f }, acc);
		eeg.EEG_StopReceiving();
		// Mental states are dropped while receiving is stopped, so relaxation keeps its -1.
		eeg.EEG_GetMentalStateData("<0.5>1.5>");
		Assert.Equal(-1f, relaxation);
		eeg.EEG_StartReceiving();
		eeg.EEG_GetMentalStateData("<0.5>1.5>");
		// Attention 1.5 arrives as 1, so the values are capped at 1.
		Assert.Equal((0.5f, 1f), (relaxation, attention));
		// Each character of "1011" gives one channel, 1 meaning true.
		eeg.EEG_GetChannelStatus("1011");
		Assert.Equal(new[] { true, false, true, true }, channels);
		// The same payloads must parse where the current culture writes decimals with a comma.
		CommaDecimals(() =>
		{
			eeg.EEG_GetAccXYZ("<0.1>0.8>0.2>");
			eeg.EEG_GetMentalStateData("<0.25>0.75>");
		});
		Assert.Equal(new[] { 0.1f, 0.8f, 0.2f }, acc);
		Assert.Equal((0.25f, 0.75f), (relaxation, attention));

		// After an accelerometer reading of 0, -1, 0, mental states come through as 0 and every
		// channel as false.
		eeg.EEG_GetAccXYZ("<0>-1>0>");
		eeg.EEG_GetMentalStateData("<0.5>0.6>");
		Assert.Equal((0f, 0f), (relaxation, attention));
		eeg.EEG_GetChannelStatus("1111");
		Assert.All(channels, Assert.False);
		eeg.EEG_GetConnectionStatus("true");
		Assert.True(contact);
		eeg.EEG_GetConnectionStatus("false");
		Assert.False(contact);
	}
}
