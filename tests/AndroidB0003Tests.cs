/*
 * Runs the app's scene against the B0003 build of the Android SDK and checks its headband buttons,
 * scanning, connection states, readings and the parsing of plugin messages. Start loads the app
 * once so it starts the SDK, ends any connection and receiving left by earlier tests, waits for a
 * scan answer to show the plugin has caught up, and then loads a fresh scene so each test begins
 * with its own buttons. Readings arrive both through delegates the tests assign and through
 * messages to scene objects, which only run frames deliver; to prove that something stops, tests
 * sleep and run a frame to drain work under way before counting.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using SYTENEX_SDK_ANDROID;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The app with the Android SDK B0003 on its plugin stand-in.
public class AndroidB0003Tests : EngineTest
{
	/// <summary>
	/// Singletons: every test instance gets the same controllers, with whatever state earlier tests
	/// left in them.
	/// </summary>
	readonly BLEController ble = BLEController.getInstance();
	readonly EEGController eeg = EEGController.getInstance();
	readonly ConcurrentQueue<string> statuses = new ConcurrentQueue<string>();
	/// <summary>
	/// The headband buttons of the fresh scene that Start loads.
	/// </summary>
	bluetoothButton[] bands;

	// The app started on a recording, with no headband connected and all of the plugin's earlier work done.
	void Start(string readings, string streaming = Address, string devices = "device " + Band + " " + Address + " " + MCU)
	{
		Recording(readings, streaming, devices);
		// A first scene and frame let the app start the SDK before leftovers of earlier tests are
		// ended.
		AppScene();
		Player.RunFrames(1);
		if (ble.getCurrentConnectedDevice() != "") ble.disconnectBT(ble.getCurrentConnectedDevice());
		eeg.EEG_StopReceiving();
		ble.startStopScanning("true");
		bool answered = false;
		// The flag is set by the scan answer to clearList, which shows the plugin has worked
		// through all earlier commands.
		ble.assignScanCallBack(found => answered = true);
		ble.clearList();
		Assert.True(Until(() => answered));
		// The scene is loaded again so this test starts from buttons that have seen none of the
		// reset above.
		Player.Clear();
		bands = AppScene();
		Player.RunFrames(1);
	}

	void Connect()
	{
		// Registered before connecting so statuses records Connecting as well as Connected.
		ble.addBTDeviceConnectionDelegate(statuses.Enqueue);
		ble.connectBT(Address);
		Assert.True(Until(() => ble.getBTConnectionStatus() == "Connected"));
	}

	[Fact]
	public void AppShowsEachHeadbandOnItsButtonConnectsTheTappedOneGraphsItsReadingsAndDisconnectsOnItsCross()
	{
		// A second device the recording lists but never streams from, so connecting to it fails.
		const string Silent = "AA:BB:CC:00:00:09";
		Start(string.Concat(Enumerable.Repeat("mental 0.25 0.75 0.1\n", 50)), Address,
			"device " + Band + " " + Address + " " + MCU + "\ndevice SILENT-T2 " + Silent + " X");
		ble.clearList();
		// The second button is filled in once the new scan has reached it.
		Assert.True(Until(() => bands[1].actualID == Silent));
		Assert.Equal((Band, Address, "SILENT-T2", "Not Connected"),
			(bands[0].deviceID.text, bands[0].actualID, bands[1].deviceID.text, bands[1].connectionStatus.text));

		// Tapping the silent device's button leaves it Not Connected; tapping the headband's
		// button connects it and shows its cross.
		bands[1].thisButton.onClick.Invoke();
		Assert.True(Until(() => bands[1].connectionStatus.text == "Not Connected"));
		bands[0].thisButton.onClick.Invoke();
		Assert.True(Until(() => bands[0].connectionStatus.text == "Connected"));
		Assert.True(bands[0].crossButton.activeSelf);
		// With a headband connected, tapping another button changes neither status and shows no
		// cross for it.
		bands[1].thisButton.onClick.Invoke();
		Assert.Equal(("Connected", "Not Connected"), (bands[0].connectionStatus.text, bands[1].connectionStatus.text));
		Assert.False(bands[1].crossButton.activeSelf);
		// The readings reach the app's shared mentalStateData: relaxation 0.25 at index 0,
		// attention 0.75 at index 1.
		Assert.True(Until(() => useEEG.mentalStateData[0] == 0.25f && useEEG.mentalStateData[1] == 0.75f));
		DrawEEGGraphEX_MentalState relaxation = Graph(0), attention = Graph(1);
		// FRAME_RATE frames give each graph one more sample, which puts its highest indicator at
		// value × 100: 0.25 gives 25 and 0.75 gives 75.
		Player.RunFrames(DrawEEGGraphEX_MentalState.FRAME_RATE);
		Assert.Equal(25f, relaxation.highestRange.anchoredPosition.y, 3);
		Assert.Equal(75f, attention.highestRange.anchoredPosition.y, 3);

		// The cross disconnects at once, with no frame run, and hides itself.
		bands[0].crossButton.GetComponent<Button>().onClick.Invoke();
		Assert.Equal("Not Connected", bands[0].connectionStatus.text);
		Assert.False(bands[0].crossButton.activeSelf);
	}

	[Fact]
	public void ScanReportsEachHeadbandByProxyAndMessageUntilStoppedAndCleared()
	{
		Start("");
		ConcurrentQueue<string> found = new ConcurrentQueue<string>();
		ble.assignScanCallBack(found.Enqueue);
		ble.clearList();
		// The one headband is reported twice, by proxy and by message, each time as
		// "name|address".
		Assert.True(Until(() => found.Count == 2));
		Assert.All(found, f => Assert.Equal(Band + "|" + Address, f));

		// With scanning stopped, clearList brings nothing within 50 ms and two frames; starting
		// again brings both reports once more, four in all.
		ble.startStopScanning("false");
		ble.clearList();
		Thread.Sleep(50);
		Player.RunFrames(2);
		Assert.Equal(2, found.Count);
		ble.startStopScanning("true");
		Assert.True(Until(() => found.Count == 4));
	}

	[Fact]
	public void ConnectionStatusFollowsConnectFailureBreakAndDisconnect()
	{
		// The "disconnect" reading breaks the connection once receiving starts, which must also
		// clear the current device.
		Start("disconnect");
		ConcurrentQueue<string> errors = new ConcurrentQueue<string>();
		ble.assignErrorLogCallBack(errors.Enqueue);
		Connect();
		Assert.Equal(new[] { "Connecting", "Connected" }, statuses.ToArray());
		Assert.Equal(Address, ble.getCurrentConnectedDevice());
		eeg.EEG_StartReceiving();
		Assert.True(Until(() => ble.getBTConnectionStatus() == "Not Connected"));
		Assert.Equal("", ble.getCurrentConnectedDevice());

		Connect();
		ble.disconnectBT(Address);
		Assert.Equal("Not Connected", ble.getBTConnectionStatus());
		Thread.Sleep(50);

		// An unknown streaming address makes the next connection fail: Connecting at once, Not
		// Connected later, and an error naming the address through the error-log callback.
		Recording("", "AA:BB:CC:00:00:99");
		ble.connectBT(Address);
		Assert.Equal("Connecting", ble.getBTConnectionStatus());
		Assert.True(Until(() => ble.getBTConnectionStatus() == "Not Connected"));
		Assert.True(Until(() => errors.Contains("Connection Error cannot connect to " + Address)));
	}

	[Fact]
	public void BluetoothSwitchingOffDropsTheConnection()
	{
		Start("bluetooth off");
		Connect();
		eeg.EEG_StartReceiving();
		Assert.True(Until(() => ble.getBTStatus() == "Device_Off"));
		Assert.Equal("Not Connected", ble.getBTConnectionStatus());
		// Switching on takes effect at once, with no frame, and leaves bluetooth on for later
		// tests.
		ble.bluetoothSwitchStatus("on");
		Assert.Equal("Device_On", ble.getBTStatus());
	}

	[Fact]
	public void VersionAndMCUIDComeFromThePlugin()
	{
		Start("");
		Assert.Equal("B0003.1.0", ble.getSDKVersion());
		// grabMCUID answers synchronously: the recording's MCU id for the known address and an
		// empty string for any other.
		Assert.Equal(MCU, ble.grabMCUID(Address));
		Assert.Equal("", ble.grabMCUID("AA:BB:CC:00:00:99"));
	}

	[Fact]
	public void ReadingsReachEachDelegateWhileReceivingOnly()
	{
		Start("acc 0.1 0.9 0.2\nchannels 1 0 1 1\ncontact true\nbattery 88\n" + string.Concat(Enumerable.Repeat("mental 0.3 0.6 0.1\n", 40)));
		ConcurrentQueue<float> relaxation = new ConcurrentQueue<float>(), attention = new ConcurrentQueue<float>();
		float[] acc = null; bool[] channels = null; bool? contact = null; string battery = null;
		eeg.assignRelaxationDelegate(relaxation.Enqueue);
		eeg.assignAttentionDelegate(attention.Enqueue);
		eeg.assignACCDelegate(v => acc = v.ToArray());
		eeg.assignChannelStatusDelegate(v => channels = v.ToArray());
		eeg.assignGoodConnectionCheckDelegate(v => contact = v);
		eeg.assignBatteryUpdateCallBack(v => battery = v);
		Connect();
		// Connected but not yet receiving: 50 ms pass with no relaxation value.
		Thread.Sleep(50);
		Assert.Empty(relaxation);

		eeg.EEG_StartReceiving();
		// Once receiving starts, the recording's other readings arrive too: acceleration,
		// channels, contact and battery 88.
		Assert.True(Until(() => relaxation.Count >= 4));
		Assert.Equal(new[] { 0.1f, 0.9f, 0.2f }, acc);
		// Only the first four channels are compared.
		Assert.Equal(new[] { true, false, true, true }, channels.Take(4));
		Assert.True(contact);
		Assert.Equal("88", battery);
		Assert.All(relaxation, v => Assert.Equal(0.3f, v));
		Assert.All(attention, v => Assert.Equal(0.6f, v));

		// 20 ms and a frame let readings under way arrive; the count must then hold over another
		// 50 ms and frame.
		eeg.EEG_StopReceiving();
		Thread.Sleep(20);
		Player.RunFrames(1);
		int count = relaxation.Count;
		Thread.Sleep(50);
		Player.RunFrames(1);
		Assert.Equal(count, relaxation.Count);
	}

	[Fact]
	public void ReadingsKeepComingWhileTheCallerCallsThePluginEveryFrame()
	{
		Start(string.Concat(Enumerable.Repeat("mental 0.3 0.6 0.1\n", 20)));
		int count = 0;
		// Counts every relaxation value, whichever way it arrives.
		eeg.assignRelaxationDelegate(v => Interlocked.Increment(ref count));
		Connect();
		eeg.EEG_StartReceiving();
		// a call every millisecond, more often than the recording's 5 ms between readings, until all 20 have come
		// (each by proxy and by message)
		Assert.True(Until(() =>
		{
			for (int i = 0; i < 3; i++) { ble.startStopScanning("true"); Thread.Sleep(1); }
			// 40 is the recording's 20 readings, each delivered twice.
			return count >= 40;
		}));
	}

	[Fact]
	public void StringHandlersParseThePluginsMessages()
	{
		float[] acc = null; bool[] channels = null; bool? contact = null; string battery = null;
		float relaxation = -1, attention = -1;
		eeg.assignACCDelegate(v => acc = v.ToArray());
		eeg.assignRelaxationDelegate(v => relaxation = v);
		eeg.assignAttentionDelegate(v => attention = v);
		eeg.assignChannelStatusDelegate(v => channels = v.ToArray());
		eeg.assignGoodConnectionCheckDelegate(v => contact = v);
		eeg.assignBatteryUpdateCallBack(v => battery = v);

		// Payloads are a "<tag>" followed by space-separated values; fewer than three acceleration
		// values leave the delegate uncalled.
		eeg.EEG_GetAccXYZ("<acc>1 2 3");
		Assert.Equal(new[] { 1f, 2f, 3f }, acc);
		acc = null;
		eeg.EEG_GetAccXYZ("<acc>1 2");
		Assert.Null(acc);

		// Attention 1.5 is capped at 1; with fewer than two values the delegate is not called.
		eeg.EEG_GetMentalStateData("<mental>0.5 1.5 0.1");
		Assert.Equal((0.5f, 1f), (relaxation, attention));
		relaxation = -1;
		eeg.EEG_GetMentalStateData("<mental>0.5");
		Assert.Equal(-1f, relaxation);

		eeg.EEG_GetBatteryLevelUpdate("<battery>77");
		Assert.Equal("77", battery);
		eeg.EEG_GetGoodConnectionCheck("true");
		Assert.True(contact);
		// "no" counts as false.
		eeg.EEG_GetGoodConnectionCheck("no");
		Assert.False(contact);
		eeg.EEG_GetChannelStatus("<channels>0 1 1 0");
		Assert.Equal(new[] { false, true, true, false }, channels);

		// extra values, doubled or trailing spaces, and a phone that writes decimals with a comma
		CommaDecimals(() =>
		{
			eeg.EEG_GetAccXYZ("<acc>0.5  0.25 1.5 ");
			Assert.Equal(new[] { 0.5f, 0.25f, 1.5f }, acc);
			eeg.EEG_GetMentalStateData("<mental>0.4 0.3 0.1 0.2");
			Assert.Equal((0.4f, 0.3f), (relaxation, attention));
		});
		// Of five channel values only four are kept, and a doubled space does not shift them.
		eeg.EEG_GetChannelStatus("<channels>1  0 1 1 0");
		Assert.Equal(new[] { true, false, true, true }, channels);
	}
}
