/*
 * Runs the B0003 iOS SDK's shared controllers against the replaying plugin, set up in the same way
 * as the B0001 tests. Here devices come one at a time through oneDeviceFound as
 * "<device>name|address" strings. Connections use connectBT and disconnectBT with an address.
 * Every reading, acc included, waits for EEG_StartReceiving. Start waits for the Band to be found
 * again, not for a list, and every test after Start runs with EEG stopped until it starts it.
 */
extern alias IOS_B0003;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using IOS_B0003::NORVETO;
using Xunit;

// The iOS SDK B0003 on the iOS plugin stand-in.
public class IOSB0003Tests : EngineTest
{
	static readonly BLEController ble = BLEController.getInstance();
	static readonly EEGController eeg = EEGController.getInstance();
	static readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
	static string[] initialized;
	readonly ConcurrentQueue<string> statuses = new ConcurrentQueue<string>();

	// Not in the type's initializer: the plugin's thread calls back into this type meanwhile.
	public IOSB0003Tests() { initialized = initialized ?? Initialize(); }

	static string[] Initialize()
	{
		Recording("");
		ble.putCompletedBTInit(s => log.Enqueue("init:" + s));
		ble.putBLE_BluetoothSwitchStatus(s => { log.Enqueue("bluetooth:" + s); ble.bluetoothSwitchStatus(s); });
		ble.initializeBT("iOS");
		Until(() => log.Contains("init:done"));
		return log.Append(ble.getBTStatus()).ToArray();
	}

	// A recording, the plugin's callbacks put, no headband connected, and all of the plugin's earlier work done.
	void Start(string readings, string streaming = Address)
	{
		// The recording is written first here, so the find that clearList triggers below already
		// reads this test's devices.
		Recording(readings, streaming);
		ble.putBLE_SetDeviceList(s => { log.Enqueue("found:" + s); ble.oneDeviceFound(s); });
		ble.putBLE_SetDeviceConnectStatus(s => ble.doneConnection(s));
		ble.putBLE_SetDeviceNotConnectStatus(s => log.Enqueue("not connected:" + s));
		eeg.putEEG_GetMentalStateData(eeg.EEG_GetMentalStateData);
		eeg.putEEG_GetAccXYZ(eeg.EEG_GetAccXYZ);
		eeg.putEEG_GetGoodConnectionCheck(eeg.EEG_GetGoodConnectionCheck);
		eeg.putEEG_GetChannelStatus(eeg.EEG_GetChannelStatus);
		eeg.putEEG_batteryLevelUpdate(eeg.EEG_GetBatteryLevelUpdate);
		eeg.EEG_StopReceiving();
		ble.disconnectBT(Address);
		ble.startStopScanning("true");
		// Clearing the list with scanning on makes the plugin report the Band again. Start waits
		// for that exact string.
		ble.clearList();
		Assert.True(Until(() => log.Contains("found:<device>" + Band + "|" + Address)));
		log.Clear();
		ble.addBTDeviceConnectionDelegate(statuses.Enqueue);
	}

	void Connect()
	{
		ble.connectBT(Address);
		Assert.True(Until(() => ble.getBTConnectionStatus() == "Connected"));
	}

	[Fact]
	public void InitializeReportsBluetoothOnThenCompletion()
	{
		Assert.Equal(new[] { "bluetooth:on", "init:done", "Device_On" }, initialized);
		Assert.Equal("B0003.IOS version is 1.0", ble.getSDKVersion());
		// Gives the MCU from the recording's device line for that address.
		Assert.Equal(MCU, ble.grabMCUID(Address));
	}

	[Fact]
	public void ClearedHeadbandsAreFoundAgainWhileResetScanScansForHalfASecond()
	{
		Start("");
		ConcurrentQueue<string> found = new ConcurrentQueue<string>();
		ble.assignScanCallBack(found.Enqueue);
		// With scanning off, clearList and resetScan still yield finds during the half-second
		// window. The scan callback gets "name|address" without the "<device>" prefix. After 700
		// ms, a further clearList finds nothing.
		ble.startStopScanning("false");
		ble.clearList();
		ble.resetScan();
		Assert.True(Until(() => found.Count > 0));
		Assert.All(found, f => Assert.Equal(Band + "|" + Address, f));
		Thread.Sleep(700);
		int count = found.Count;
		ble.clearList();
		Thread.Sleep(50);
		Assert.Equal(count, found.Count);
	}

	[Fact]
	public void ConnectionGoesConnectingThenConnectedAndReportsDisconnectsAndFailures()
	{
		Start("disconnect");
		Connect();
		// Unlike B0001, the status passes through "Connecting" first.
		Assert.Equal(new[] { "Connecting", "Connected" }, statuses.ToArray());
		Assert.Equal(Address, ble.getCurrentConnectedDevice());
		ble.disconnectBT(Address);
		// disconnectBT sets the status at once, and the "not connected:" callback follows.
		Assert.Equal("Not Connected", ble.getBTConnectionStatus());
		Assert.True(Until(() => log.Contains("not connected:" + Address)));

		log.Clear();
		Connect();
		// On the second connection, the recording's "disconnect" line ends it with the same
		// callback.
		eeg.EEG_StartReceiving();
		Assert.True(Until(() => log.Contains("not connected:" + Address)));

		log.Clear();
		// Nothing streams from Address, so the connection fails: the callback fires, but the
		// status stays "Connecting".
		Recording("", "AA:BB:CC:00:00:99");
		ble.disconnectBT(Address);
		ble.connectBT(Address);
		Assert.True(Until(() => log.Contains("not connected:" + Address)));
		Assert.Equal("Connecting", ble.getBTConnectionStatus());
	}

	[Fact]
	public void BluetoothOffDropsTheConnection()
	{
		Start("bluetooth off");
		Connect();
		eeg.EEG_StartReceiving();
		Assert.True(Until(() => ble.getBTStatus() == "Device_Off"));
		Assert.Equal("Not Connected", ble.getBTConnectionStatus());
		// Restores Bluetooth for the tests that come after this one.
		ble.bluetoothSwitchStatus("on");
	}

	[Fact]
	public void EachPutRegistrationDeliversItsReadingThroughTheParserWhileEEGIsOn()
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
		// With EEG stopped, not even acc arrives.
		Thread.Sleep(50);
		Assert.Null(acc);

		eeg.EEG_StartReceiving();
		Assert.True(Until(() => relaxation.Count >= 4));
		Assert.Equal(new[] { 0.1f, 0.9f, 0.2f }, acc);
		Assert.Equal(new[] { true, false, true, true }, channels);
		Assert.True(contact);
		// Battery is passed on as the string from the recording.
		Assert.Equal("88", battery);
		Assert.All(relaxation, v => Assert.Equal(0.3f, v));
		Assert.All(attention, v => Assert.Equal(0.6f, v));

		eeg.EEG_StopReceiving();
		Thread.Sleep(20);
		int count = relaxation.Count;
		Thread.Sleep(50);
		Assert.Equal(count, relaxation.Count);
	}

	[Fact]
	public void ParsersTakeExtraValuesAndSpacesWhereDecimalsHaveACommaToo()
	{
		float[] acc = null; bool[] channels = null; float relaxation = -1, attention = -1;
		eeg.assignACCDelegate(v => acc = v.ToArray());
		eeg.assignChannelStatusDelegate(v => channels = v.ToArray());
		eeg.assignRelaxationDelegate(v => relaxation = v);
		eeg.assignAttentionDelegate(v => attention = v);
		CommaDecimals(() =>
		{
			// Runs of spaces and a trailing space are skipped, and mental states keep the first
			// two of four values.
			eeg.EEG_GetAccXYZ("<acc>0.5  0.25 1.5 ");
			eeg.EEG_GetMentalStateData("<mental>0.4 0.3 0.1 0.2");
		});
		Assert.Equal(new[] { 0.5f, 0.25f, 1.5f }, acc);
		Assert.Equal((0.4f, 0.3f), (relaxation, attention));
		// Of five channel values, only the first four are kept.
		eeg.EEG_GetChannelStatus("<channels>1  0 1 1 0");
		Assert.Equal(new[] { true, false, true, true }, channels);
	}
}
