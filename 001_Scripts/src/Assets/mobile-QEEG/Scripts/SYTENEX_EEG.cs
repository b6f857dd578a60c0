using UnityEngine;
using UnityEngine.UI;
using SYTENEX_SDK_ANDROID;

public class SYTENEX_EEG : MonoBehaviour {

	public static SYTENEX_EEG instance;
	public bluetoothButton deviceButton;		//Button showing the headband found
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
		deviceButton.thisButton.onClick.AddListener (connectDevice);
		deviceButton.crossButton.GetComponent<Button> ().onClick.AddListener (disconnectDevice);
		deviceButton.crossButton.SetActive (false);
		//The plugin sends its messages to this GameObject
		bleController.initializeBT (gameObject.name);
	}

	//Found headband: "name|address"
	void deviceFound (string device) {
		string[] found = device.Split ('|');
		deviceButton.deviceID.text = found [0];
		deviceButton.actualID = found [found.Length - 1];
	}

	void connectDevice () {
		bleController.connectBT (deviceButton.actualID);
	}

	void disconnectDevice () {
		bleController.disconnectBT (deviceButton.actualID);
	}

	void connectionStatusChanged (string status) {
		deviceButton.connectionStatus.text = status;
		deviceButton.crossButton.SetActive (status == BLEController.BLEConstantsExternal.connected);
		if (status == BLEController.BLEConstantsExternal.connected) {
			eegController.EEG_StartReceiving ();
		}
	}

	void relaxationChanged (float value) {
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
		bleController.assignScanCallBack (null);
		bleController.addBTDeviceConnectionDelegate (null);
		eegController.assignRelaxationDelegate (null);
		eegController.assignAttentionDelegate (null);
	}
}
