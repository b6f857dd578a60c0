/*
 * Holds a device entry's UI text, button and cross object, plus its ID string.
 */
using UnityEngine;
using UnityEngine.UI;

public class bluetoothButton : MonoBehaviour {

	public Text deviceID;
	public Text connectionStatus;
	public Button thisButton;
	public GameObject crossButton;
	public string actualID;

	void Start () {
	
	}
}
