using UnityEngine;

public class EEG_Graph_Panel : MonoBehaviour {
	public GameObject selectionList;
	public DrawEEGGraphEX_MentalState[] graphs_MentalState;
	public float heightMentalStateLandscape = 110f;
	public float heightMentalStatePortrait = 300f;
	public float heightABDTLandscape = 110f;
	public float heightABDTPortrait = 250f;
	public float heightRawLandscape = 60f;
	public float heightRawPortrait = 150f;
	private int showedGraph = 0;

	//In Start, it will automatically call UpdateLayout() after everything is Instantiated
	void Start () {
		UpdateLayout();
	}
	//Show or Hide the Graph
	public void showGraphs(bool show){
		//If don't show
		if(show == false){
			//If the Graph Currently show, hide them
			if(graphs_MentalState[0].showGraph != show){
				for(int i=0; i < graphs_MentalState.Length; i++){
					graphs_MentalState[i].ShowGraph(show);
					showedGraph = 0;
				}
			}
		} else {
			//To avoid Unnecessarry have to update each frame, check if it already show or not
			if(showedGraph == 0){
				//Set all to show
				for(int i = 0; i < graphs_MentalState.Length;i++){
					graphs_MentalState[i].ShowGraph(true);
				}
			}
		}
	}
	//Update GameObject's Layout
	public void UpdateLayout(){
		//First, inform selection list Channel Selection List (that is the parent of Graph) to update its Layout
		selectionList.SendMessage("UpdateLayout", SendMessageOptions.DontRequireReceiver);
		//Then, Check if using Portrait or Landscape
		if(Screen.height > Screen.width){
			//Then, Portrait
			//Update Layout of Mental State Graph Panel
			if(graphs_MentalState.Length > 0){
				foreach(DrawEEGGraphEX_MentalState graph in graphs_MentalState){
					graph.SendMessage("UpdateLayout", SendMessageOptions.DontRequireReceiver); //First inform the Graph itself
					// Each graph updates its own layout before it receives this orientation's
					// amplitude.
					graph.amplitude = heightMentalStatePortrait;
				}
			}
		} else {
			//Then, Landscape
			//Same as Above, But using Landscape Value
			//Update Layout of Mental State Graph Panel
			if(graphs_MentalState.Length > 0){
				foreach(DrawEEGGraphEX_MentalState graph in graphs_MentalState){
					graph.SendMessage("UpdateLayout", SendMessageOptions.DontRequireReceiver); //First inform the Graph itself
					graph.amplitude = heightMentalStateLandscape;
				}
			}
		}
	}
}
