using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Rolling graph of one mental-state value. Samples go into a circular window of WINDOW_SIZE and
/// are drawn as a smoothed line, together with an exponential moving average of them.
/// </summary>
public class DrawEEGGraphEX_MentalState : MonoBehaviour {
	public const int WINDOW_SIZE = 100;
	public const int BUFFER_SIZE = 1;
	/// <summary>
	/// Frames per sample: a new reading is taken every FRAME_RATE frames of the coroutine, about
	/// once a second at 30 fps.
	/// </summary>
	public const int FRAME_RATE = 30;
	public const float MAX_VARIANCE = 1.0f;
	public bool simulateSignal = false;
	public float maxValue = 0;
	public int mentalStateType =0;
	
	//Graph Appearance and Update Settings
	public float lineWidth = 1.0f;			//Normal EEG Graph Line Width
	public float redLineWidth = 1.5f;		//Rolling Average Graph Line Width
	public float interval = 10.0f;			//Each data points' width on Graph
	public float amplitude = 10.0f;			//Each data points' height on Graph
	public int steps = 5;					//Number of points between data points
	public int rangeInterval = 10;			//Range interval of showing Highest, Average, Lowest
	public bool showGraph = true;			//Option of showing this graph or not
	private bool doUpdate = false;

	//Graph Prefabs and Materials
	public Material myMaterial;					//Material of this graph (Shader)
	public Color[] baseColors;					//Graph Colors (2 colours to make a gradient)
	public Text chMean;							//Text for showing this channel's metric's mean
	public CanvasGroup nosignalObj;				//Object for showing NoSignal background
	public RectTransform highestRange;			//Transform of Highest Range Lines
	public RectTransform averageRange;			//Transform of Average Range Lines
	public RectTransform lowestRange;			//Transform of Lowest Range Lines

	//Processing Variables
	private Mesh mesh;					//Graph Mesh for Mesh Collision Detection
	private float[] eegWindow;			//Store data for the graph
	private float[] rollAvg;			//Store data of rolling average for Average Range Indicator
	private int windowStart;			//First index of the graph on eegWindow array (to perform rolling graph)
	private int frameCount;				//Current number of frames
	private int updateCount;			//Number to determine the index of latest feed added in eegWindow array

	//Calculations for Catmull-Rom Spline and Triangle Drawing
	private Vector3 p0, p1, p2, p3;

	/// <summary>
	/// Creates the mesh and arrays here. Awake runs before OnEnable, so they exist before the
	/// coroutine starts.
	/// </summary>
	void Awake(){
		//Initialize all components
		MeshFilter mf = gameObject.AddComponent<MeshFilter>();
		MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();

		//Generate Mesh
		mesh = new Mesh();		//Use for Graph Mesh
		mesh.name = "MyMesh";
		mf.mesh = mesh;
		
		//Assign Material to Rendering Object
		mr.material = myMaterial;
		
		//Initialize all array to WINDOW_SIZE
		eegWindow = new float[WINDOW_SIZE];
		rollAvg = new float[WINDOW_SIZE];
		windowStart = 0; 	//Start from index 0
		frameCount = 0;		//Set current number of frames to 0
		updateCount = 0;	//Set update number to 0
	}
	void OnEnable(){
		//Update mesh rending coroutine
		StartCoroutine(UpdateWave());
	}
	public void ResetWindowStart(){
		windowStart = 0;
		updateCount = 0;
	}
	//Update EEG Signal into Array
	public void UpdateEEGSignal(float EEG_value){
		//Assign Received value to Next Position of the Window start marker
		if(!float.IsNaN(EEG_value)){
			// NaN is stored as 0 so no NaN reaches the mesh vertices. Writes at windowStart, which
			// the coroutine also advances.
			eegWindow[windowStart] = EEG_value;
		} else {
			eegWindow[windowStart] = 0;
		}
		//Increment the window start marker
		windowStart++;
		//If it's more than WINDOW_SIZE
		if(windowStart >= WINDOW_SIZE){
			windowStart = 0; //Reset to 0 (Loop)
		}
	}
	//Check-and-Update Highest, Lowest and Average Range Indicator on the Graph
	private void CheckRange(){
		//Temporary variables to process
		float highest = -1, lowest = -1, mean = 0; 
		// Scans back from the latest write over up to rangeInterval + 1 earlier slots, stopping at
		// index 0 without wrapping. E.g. updateCount 20 with rangeInterval 10 covers 20 down to 9,
		// so n = 12. The loop always visits updateCount, so n is at least 1.
		int n = 0, st = 0;
		//If starting index is >=
		if(updateCount - rangeInterval - 1 >= 0) st = updateCount - rangeInterval - 1;
		//For ALl value inside the range interval (Loopback all non-updated data too), Find Highest/Lowest/Total
		for(int i = updateCount; i >= st; i--){
			if(eegWindow[i] > highest || highest == -1) highest = eegWindow[i];
			if(eegWindow[i] < lowest || lowest == -1) lowest = eegWindow[i];
			n++;
			mean += eegWindow[i];
		}
		//Use Total to Find that Average
		mean /= n;
		//Pass on to compute into the right format
		//Assign to Transform Y Position for Indicator Lines with GetClampedValue to adjust based on Amplitude
		float calc = GetClampedValue(highest*amplitude / (maxValue>0? maxValue : 1.0f));
		highestRange.anchoredPosition = new Vector2(highestRange.anchoredPosition.x, calc);
		//Repeat for Average
		calc = GetClampedValue(mean*amplitude / (maxValue>0? maxValue : 1.0f));
		averageRange.anchoredPosition = new Vector2(averageRange.anchoredPosition.x, calc);
		//Repeat for Lowest
		calc = GetClampedValue(lowest*amplitude / (maxValue>0? maxValue : 1.0f));
		lowestRange.anchoredPosition = new Vector2(lowestRange.anchoredPosition.x, calc);
	}
	//Graph/Mesh Drawing Function
	private IEnumerator UpdateWave(){
		//Allow Mesh Update
		doUpdate = true;
		//Loop while Mesh Update is allowed
		while(doUpdate){
			// frameCount restarts here, so this runs once every FRAME_RATE frames. Between
			// samples, frameCount also drives the scroll offset in UpdateGraph.
			if(frameCount % FRAME_RATE == 0){
				frameCount = 0;
				float value = 0;
				if (simulateSignal) {
					// The float overload gives any value from 0 to maxValue.
					value = Random.Range (0, maxValue);
				} else {
					value = useEEG.mentalStateData [mentalStateType];
				}
					
				
				eegWindow[updateCount] = value; //Save Current Reading Received

				// Previous slot with wrap-around, e.g. updateCount 0 gives WINDOW_SIZE - 1.
				int idx = updateCount - 1 >= 0 ? updateCount -1 : WINDOW_SIZE + updateCount - 1;
				// Moving average with weight 0.2 on the new sample, e.g. previous 10 and new 20
				// give 12. Slot 0 restarts from the raw value each time the window wraps.
				if (updateCount == 0)
					rollAvg [updateCount] = eegWindow [0];
				else
					rollAvg [updateCount] = 0.8f * rollAvg [idx] + 0.2f * eegWindow [updateCount];
				//Check and Update Range Indicator position
				CheckRange();

				// windowStart and updateCount step together and return to 0 together when
				// windowStart reaches WINDOW_SIZE.
				windowStart++;
				//Increment the Write position
				updateCount++;
				//If the Pointer has already moved all the way to the end of the Array
				if(windowStart >= WINDOW_SIZE){
					windowStart = 0; //Move back to the of the array
					updateCount = 0; //Move the Write pointer also
				}
			}
			//Render the Graph
			UpdateGraph();
			//Add the number of current frames
			frameCount++;
			//Pause until New Frame occurs
			yield return null;
		}
	}
	//Clear and Reset Graph
	public void ClearGraph(){
		// windowStart and updateCount are left unchanged; ResetWindowStart resets those.
		for(int i = 0; i < WINDOW_SIZE; i++) eegWindow[i] = 0;
		for(int i = 0; i < WINDOW_SIZE; i++) rollAvg[i] = 0;
	}
	public void ShowGraph(bool state){
		//Set Option
		showGraph = state;
		//Then Update
		UpdateGraph();
	}
	public void UpdateDisplay(){
		//Update Graph
		UpdateGraph();
	}
	//Get Graph Value
	private float GetGraphValue(int index){
		//Index should not be negative or exceed the index boundary, so be sure to adjust
		if(index < 0) index += WINDOW_SIZE;
		// Wraps by one window length at most, which covers the ind - 1 to ind + 2 lookups in
		// UpdateGraph.
		if(index >= WINDOW_SIZE) index -= WINDOW_SIZE;
		//Get the Value first
		float graphValue = eegWindow[index] * amplitude; //Get from the Queue
		//Adjust the Value to Display based on Maximum Value and Amplitude
		if(maxValue > 0) graphValue /= maxValue;
		return graphValue; //Return the Point
	}
	//Get Rolling Average Value
	private float GetRollingAvg(int index){
		//Index should not be negative or exceed the index boundary, so be sure to adjust
		if(index < 0) index += WINDOW_SIZE;
		if(index >= WINDOW_SIZE) index -= WINDOW_SIZE;
		//Get from Right Array as well as Adjusting Value to Display based on Maximum Value and Amplitude
		float graphValue = rollAvg[index] * amplitude; 
		if(maxValue > 0) graphValue /= maxValue;
		return graphValue; //Return the Point
	}
	//Calculate the Position Value using Catmull-Rom Spline Algorithm (With Alpha = 0)
	private float CatmullRomSpline(float t, float v0, float v1, float v2, float v3){
		// Uniform Catmull-Rom from v1 at t = 0 to v2 at t = 1. E.g. v0..v3 = 0, 0, 10, 10 gives 5
		// at t = 0.5.
		return 0.5f * ((2 * v1) + (v2 - v0) * t + (2*v0 - 5 * v1 + 4*v2 - v3) * t * t + (3 * v1 - v0 - 3 * v2 +v3) * t * t * t);
	}
	//Get Clamped Value of Vertical Position used when drawing the Graph
	private float GetClampedValue(float val){
	//Checking if the Value is Ok or not, so can adjust it properly (to avoid Crash when injecting into mesh.vertices
		if(val > 1.0f*amplitude) val = 1.0f*amplitude;
		else if(val < 0) val = 0;
		// The result lies in 0..amplitude, the range that GetGraphValue maps 0..maxValue onto.
		return val; // Return adjusted Value
	}
	//Regenerate the Mesh (Update)
	//Draw the Connecting Lines between each Points
	private void UpdateGraph(){
		//Check if there is Mesh or not
		if(mesh == null) return;
		//Check if Graph need to be shown
		if(showGraph == false){
			//If not, clear the Mesh
			mesh.Clear();
		} else {
			//Create Triangles for Each Steps between the Data Points
			Vector3[] newVertices = new Vector3[(WINDOW_SIZE - 1) * steps * 4 * 2]; //(WINDOW_SIZE-1)[Number of Main Triangles] * (steps)[Intermediate Triangles to form smooth curve] * 4[Vertices to form a Triangle] * 2[Graph + RollingAverage)//Holding Mesh Vertices
			//Create Colors for Each Vertices based on Vertices Amount (for Normal EEG Data)
			Color[] newColor = new Color[newVertices.Length];
			//Create Array for Triangles Indices
			int[] newTriangles = new int[(WINDOW_SIZE - 1) * steps * 4 * 3 * 2];	//(WINDOW_SIZE-1)[Number of Main Triangles] * (steps)[Intermediate Triangles to form smooth curve] * 2[Traingles to form a square] * 3[Vertices to form a Triangle] * 2[Graph + RollingAverage)//Holding Mesh Triangles Indices
			//Loop Counters
			int tempCount = 0;
			//Current Frame-Counter
			float curFrame = (interval * frameCount / FRAME_RATE);
			//Temp Window Start Marker
			int ind = windowStart;	//Another int variable to temporary hold starting index of Graph Array
			//Draw Triangles to Form the Graph from Point 0 - to the end
			for(int i = 0; i < (WINDOW_SIZE-1); i++){
				//Get P0 (x = this index * interval, y = this index position on mesh) [P0 is one the Interval before P1]
				//Get Adjusted Values for Catmull-Rom Calculation
				float v0 = i == 0 ? GetGraphValue(ind) : GetGraphValue(ind-1); //Special Case for Empty Space before the Starting Point (0)
				// In the first and last segments, the neighbour outside the drawn span repeats the
				// edge sample instead of reading a wrapped-around value.
				float v1 = GetGraphValue(ind);
				float v2 = GetGraphValue(ind+1);
				float v3 = (i + 2) == WINDOW_SIZE ? GetGraphValue(ind+1) : GetGraphValue(ind+2); //Special Case for Empty Space at the end of Graph
				// x is shifted left by curFrame, which grows from 0 toward interval between
				// samples, so the line scrolls smoothly. E.g. interval 10 and frameCount 15 give
				// 5.
				p0 = new Vector3((i * interval) - curFrame, v0, 0);
				//P1 at Next Interval
				p1 = new Vector3(i * interval + interval - curFrame, v1, 0);
				//P2 at Next Interval
				p2 = new Vector3(i * interval + (interval * 2) - curFrame, v2, 0);
				//P3 at Next Interval
				p3 = new Vector3(i * interval + (interval * 3) - curFrame, v3, 0);

				//Get First Point (Left-most Point of Starting Triangle)
				Vector3 left = new Vector3(i * interval + interval - curFrame, GetClampedValue(v1), 0);
				//Next Point [Starting with P2]
				Vector3 right = p2;
				//Loop through Steps Calculation, to generate the smooth mesh for graph
				for(int s = 1; s <= steps; s++){
					// t runs from 1/steps to 1, so each segment ends exactly at p2, where the next
					// segment begins.
					float t = (float)s / steps; //Calculate Normalized t value from between P1 to P2
					//Calculate X position from Catmull-Rom Spline (Since X-axis goes from P1-P2 (Interval, not constrained between -1 and 1)
					float tempX = CatmullRomSpline(t, p0.x, p1.x, p2.x, p3.x);
					//Calculate Y position from Catmull-Rom Spline (Since Y-Axis is nearly the same regardless of graph's size [-1:1], hence using t to normalize is Ok
					float tempYval = CatmullRomSpline(t, p0.y, p1.y, p2.y, p3.y);

					//Store Result into Temporary Point Holder for Down Point (Left Point of Two Triangles)
					right = new Vector3(tempX, GetClampedValue(tempYval), 0);
					//Calculate Angle between the 2 points
					Vector3 p01 = new Vector3(right.y, left.x, 0);
					// p01 - p10 is (dy, -dx) of the step from left to right, a perpendicular.
					// Scaled to the line width, it sets the quad's thickness.
					Vector3 p10 = new Vector3(left.y, right.x, 0);
					Vector3 result = (p01 - p10).normalized * lineWidth;

					//Assign Left Point of the Mesh (Down)
					newVertices[tempCount] = left - result;
					//Assign Right Point of the Mesh (Up)
					newVertices[tempCount+1] = left + result;
					//Assign Next Point (Left Point) of the Mesh (Down)
					newVertices[tempCount + 2] = right - result;
					//Assign Last Point (Right Point) of the Mesh (Up)
					newVertices[tempCount + 3] = right + result;
					//Increment Temp Variable Counter
					tempCount+=4;
					//Create Vertices Holder (RIGHT Point) for Next calculation as the new left point
					left = right;
				}
				//Move on to Next Mesh
				ind++;
				//Check for End Boundary
				if(ind == WINDOW_SIZE){
					ind = 0; //Then reset
				}
			}
			//Move Marker to Beginning
			ind = windowStart;
			//Draw Triangles to Form the Graph from Point 0 - to the end
			for(int i = 0; i < (WINDOW_SIZE-1); i++){
				//Get P0 (x = this index * interval, y = this index position on mesh) [P0 is one the Interval before P1]
				//Get Adjusted Values for Catmull-Rom Calculation
				float v0 = i == 0 ? GetRollingAvg(ind) : GetRollingAvg(ind-1); //Special Case for Empty Space before the Starting Point (0)
				// The second pass writes the rolling average into the second half of newVertices,
				// continuing tempCount from the first pass.
				float v1 = GetRollingAvg(ind);
				float v2 = GetRollingAvg(ind+1);
				float v3 = (i + 2) == WINDOW_SIZE ? GetRollingAvg(ind+1) : GetRollingAvg(ind+2); //Special Case for Empty Space at the end of Graph
				p0 = new Vector3((i * interval) - curFrame, v0, 0);
				//P1 at Next Interval
				p1 = new Vector3(i * interval + interval - curFrame, v1, 0);
				//P2 at Next Interval
				p2 = new Vector3(i * interval + (interval * 2) - curFrame, v2, 0);
				//P3 at Next Interval
				p3 = new Vector3(i * interval + (interval * 3) - curFrame, v3, 0);

				//Get First Point (Left-most Point of Starting Triangle)
				Vector3 left = new Vector3(i * interval + interval - curFrame, GetClampedValue(v1), 0);
				//Next Point [Starting with P2]
				Vector3 right = p2;
				//Loop through Steps Calculation, to generate the smooth mesh for graph
				for(int s = 1; s <= steps; s++){
					//Calculate Normalized t value from between P1 to P2
					float t = (float)s / steps;
					//Calculate X position from Catmull-Rom Spline (Since X-axis goes from P1-P2 (Interval, not constrained between -1 and 1)
					float tempX = CatmullRomSpline(t, p0.x, p1.x, p2.x, p3.x);
					//Calculate Y position from Catmull-Rom Spline (Since Y-Axis is nearly the same regardless of graph's size [-1:1], hence using t to normalize is Ok
					float tempYval = CatmullRomSpline(t, p0.y, p1.y, p2.y, p3.y);

					//Store Result into Temporary Point Holder for Down Point (Left Point of Two Triangles)
					right = new Vector3(tempX, GetClampedValue(tempYval), 0);
					//Calculate Angle between the 2 points
					Vector3 p01 = new Vector3(right.y, left.x, 0);
					Vector3 p10 = new Vector3(left.y, right.x, 0);
					Vector3 result = (p01 - p10).normalized * redLineWidth;

					//Assign Left Point of the Mesh (Down)
					newVertices[tempCount] = left - result;
					//Assign Right Point of the Mesh (Up)
					newVertices[tempCount+1] = left + result;
					//Assign Next Point (Left Point) of the Mesh (Down)
					newVertices[tempCount + 2] = right - result;
					//Assign Last Point (Right Point) of the Mesh (Up)
					newVertices[tempCount + 3] = right + result;
					//Increment Temp Variable Counter
					tempCount+=4;
					//Create Vertices Holder (RIGHT Point) for Next calculation as the new left point
					left = right;
				}
				//Move on to Next Mesh
				ind++;
				//Check for End Boundary
				if(ind == WINDOW_SIZE){
					ind = 0; //Then reset
				}
			}
			//For Each Vertices
			for(int i = 0; i < newVertices.Length; i++){
				// The first half of the vertices, the raw line, takes baseColors[0] and the
				// rolling average takes baseColors[1], so at least two colors are needed.
				if(i < newVertices.Length / 2) newColor[i] = baseColors[0];
				else newColor[i] = baseColors[1];
			}
			// With the defaults there are 99 * 5 * 4 * 2 = 3960 vertices.
			int k = 0;
			//Assign Triangles Indices for Each Triangle
			for(int kd = 0; kd < newVertices.Length/2 - 2; kd+=2){
				// kd steps by 2, so triangles also join one quad's right pair to the next quad's
				// left pair. These share positions, which keeps the strip continuous.
				newTriangles[k*3] = kd;
				newTriangles[k*3+1] = kd + 1;
				newTriangles[k*3+2] = kd + 2;
				k++;
				newTriangles[k*3] = kd + 1;
				newTriangles[k*3+1] = kd + 3;
				newTriangles[k*3+2] = kd + 2;
				k++;
			}
			// Starts at the second half so that no triangle joins the raw line to the rolling
			// average.
			for(int kd = newVertices.Length/2; kd < (newVertices.Length - 2); kd+=2){
				newTriangles[k*3] = kd;
				newTriangles[k*3+1] = kd + 1;
				newTriangles[k*3+2] = kd + 2;
				k++;
				newTriangles[k*3] = kd + 1;
				newTriangles[k*3+1] = kd + 3;
				newTriangles[k*3+2] = kd + 2;
				k++;
			}
			//Assign to Mesh
			mesh.Clear();
			// The old triangles are cleared first so they never index past a vertex array of a
			// different size.
			mesh.vertices = newVertices;
			mesh.triangles = newTriangles;
			mesh.colors = newColor;
			//Calculate Normal and Bounds for Shader Mapping
			mesh.RecalculateNormals();
			// Bounds are recomputed because the vertices move every frame, and culling uses the
			// bounds.
			mesh.RecalculateBounds();
		}
	}
}
