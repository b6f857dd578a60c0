/*
 * Switches a main and a sub text box between two preset string pairs; each swapText call flips
 * which pair is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericTextSwap : MonoBehaviour {

	public Text textBox;
	public string text1;
	public string text2;
	public Text subTextBox;
	public string subText1;
	public string subText2;
	/// <summary>
	/// False until swapText shows the second pair; resetText clears it again.
	/// </summary>
	bool swapped = false;

	void Start () {
	
	}

	public void swapText(){
		if (!swapped) {
			textBox.text = text2;
			subTextBox.text = subText2;
			swapped = true;
		} else {
			textBox.text = text1;
			subTextBox.text = subText1;
			swapped = false;
		}
	}

	public void resetText(){
		textBox.text = text1;
		subTextBox.text = subText1;
		swapped = false;
	}
}
