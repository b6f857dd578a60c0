/*
 * Shows one graph panel at a time by turning its canvas group fully on and the others fully off.
 * Each child of the matching graphs entry is told to show or hide its graph. Panel 0 is chosen on
 * each enable.
 */
using UnityEngine;

public class QEEGSelector : MonoBehaviour {

	public GameObject[] graphPanels;
	public GameObject[] graphs;

	void OnEnable () {
		ActivatePanel (0);
	}
		
	/// <summary>
	/// An index outside the array hides every panel; graphs needs an entry for every index of
	/// graphPanels.
	/// </summary>
	public void ActivatePanel(int panel){
		for(int i=0;i<graphPanels.Length;i++){
			if(i == panel){
				graphPanels[i].GetComponent<CanvasGroup> ().alpha = 1.0f;
				graphPanels [i].GetComponent<CanvasGroup> ().interactable = true;
				graphPanels [i].GetComponent<CanvasGroup> ().blocksRaycasts = true;
				foreach (Transform graph in graphs[i].transform) {
					graph.SendMessage ("ShowGraph", true, SendMessageOptions.DontRequireReceiver);
				}
			} else {
				graphPanels[i].GetComponent<CanvasGroup> ().alpha = 0.0f;
				graphPanels [i].GetComponent<CanvasGroup> ().interactable = false;
				graphPanels [i].GetComponent<CanvasGroup> ().blocksRaycasts = false;
				foreach (Transform graph in graphs[i].transform) {
					graph.SendMessage ("ShowGraph", false, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
