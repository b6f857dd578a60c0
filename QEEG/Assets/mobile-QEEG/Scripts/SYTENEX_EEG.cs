/*
 * Connects the headband SDK to the scene's buttons. Start registers scan, connection and EEG
 * callbacks with the BLE and EEG controllers, wires each button's tap and cross, and only then
 * initializes Bluetooth. The plugin's messages come back through the public methods at the end,
 * which pass them straight on to the controllers. Found headbands fill free buttons, and a
 * connected status starts EEG receiving. Relaxation and attention values end up in
 * useEEG.mentalStateData.
 */
using UnityEngine;
using UnityEngine.UI;
using SYTENEX_SDK_ANDROID;

public class SYTENEX_EEG : MonoBehaviour {

	public static SYTENEX_EEG instance;
	public bluetoothButton[] deviceButtons;	//Buttons showing the headbands found, one each
	private bluetoothButton tappedButton;		//Button of the headband tapped to connect
	private BLEController bleController;
	private EEGController eegController;

	void Awake () {
		instance = this;
		bleController = BLEController.getInstance ();
		eegController = EEGController.getInstance ();
	}

	void Start () {
		bleController.assignScanCallBack (deviceFound);
		bleController.addBTDeviceConnectionDelegate (connectionStatusChanged);
		eegController.assignRelaxationDelegate (relaxationChanged);
		eegController.assignAttentionDelegate (attentionChanged);
		foreach (bluetoothButton button in deviceButtons) {
			// Since C# 5 each foreach pass has its own button variable, so each lambda connects or
			// disconnects the button it was added for.
			button.thisButton.onClick.AddListener (() => connectDevice (button));
			button.crossButton.GetComponent<Button> ().onClick.AddListener (() => disconnectDevice (button));
			// The cross stays hidden until connectionStatusChanged reports connected for the
			// tapped button.
			button.crossButton.SetActive (false);
		}
		//The plugin sends its messages to this GameObject
		bleController.initializeBT (gameObject.name);
	}

	//Found headband: "name|address", shown on the next free button (found again: it keeps its button)
	void deviceFound (string device) {
		string[] found = device.Split ('|');
		// The address is the last '|' piece: "Band|AA:BB" gives the name "Band" and the address
		// "AA:BB". A string without '|' is used whole as both name and address.
		string address = found [found.Length - 1];
		if (System.Array.Exists (deviceButtons, button => button.actualID == address)) return;
		bluetoothButton free = System.Array.Find (deviceButtons, button => string.IsNullOrEmpty (button.actualID));
		// A headband found when every button already holds an address is dropped.
		if (free == null) return;
		free.deviceID.text = found [0];
		free.actualID = address;
		free.connectionStatus.text = BLEController.BLEConstantsExternal.notConnected;
	}

	void connectDevice (bluetoothButton button) {
		//While a headband is connected the SDK ignores the tap, and its status stays on its button
		if (bleController.getCurrentConnectedDevice () == "") tappedButton = button;
		bleController.connectBT (button.actualID);
	}

	void disconnectDevice (bluetoothButton button) {
		bleController.disconnectBT (button.actualID);
	}

	void connectionStatusChanged (string status) {
		// Status messages that arrive before any tap has been recorded are ignored.
		if (tappedButton == null) return;
		tappedButton.connectionStatus.text = status;
		// Any status other than connected hides the cross again, for example a failed or broken
		// link.
		tappedButton.crossButton.SetActive (status == BLEController.BLEConstantsExternal.connected);
		if (status == BLEController.BLEConstantsExternal.connected) {
			eegController.EEG_StartReceiving ();
		}
	}

	void relaxationChanged (float value) {
		// Slot 0 is overwritten with each new value, so the array holds only the latest reading.
		useEEG.mentalStateData [0] = value;
	}

	void attentionChanged (float value) {
		useEEG.mentalStateData [1] = value;
	}

	//Messages from the plugin (UnitySendMessage)
	public void oneDeviceFound (string list) {
		bleController.oneDeviceFound (list);
	}

	public void bluetoothSwitchStatus (string stat) {
		bleController.bluetoothSwitchStatus (stat);
	}

	public void EEG_GetAccXYZ (string tmpData) {
		eegController.EEG_GetAccXYZ (tmpData);
	}

	public void EEG_GetMentalStateData (string tmpData) {
		eegController.EEG_GetMentalStateData (tmpData);
	}

	public void EEG_GetBatteryLevelUpdate (string tmpData) {
		eegController.EEG_GetBatteryLevelUpdate (tmpData);
	}

	public void EEG_GetGoodConnectionCheck (string tmpData) {
		eegController.EEG_GetGoodConnectionCheck (tmpData);
	}

	public void EEG_GetChannelStatus (string tmpData) {
		eegController.EEG_GetChannelStatus (tmpData);
	}

	public void unloadDelegates () {
		// Only the SDK callbacks are replaced with null here; the button listeners added in Start
		// stay attached.
		bleController.assignScanCallBack (null);
		bleController.addBTDeviceConnectionDelegate (null);
		eegController.assignRelaxationDelegate (null);
		eegController.assignAttentionDelegate (null);
	}
}
