/*
 * Turns delimited text sent by a native iOS EEG plugin into float and bool values and hands them
 * to Unity-side callbacks. Each putEEG_* method stores a managed string delegate in a static field
 * of EEGConstants and registers a static bridge method with the plugin. The plugin calls the
 * bridge, which forwards the text to that delegate; the delegate would typically route to an
 * EEG_Get* parser, which fills a reused buffer and invokes whichever callback was assigned through
 * the assign* methods. The parsed Y acceleration in accbuffer[1] is shared state that gates the
 * mental-state, wave, frequency and channel results. Mental-state text is processed only after
 * EEG_StartReceiving.
 */
using System;
using System.Globalization;
using UnityEngine;
using AOT;
using NORVETO;


namespace NORVETO{
	/// <summary>
	/// Singleton class to handle all communications with the EEG device
	/// </summary>
public class EEGController : ScriptableObject{

		//EEG COMMUNCATION RELATED CALLBACKS IN C#
		public delegate void btFloatArrayCallback(float[] btValues);
		public delegate void btFloat2DArrayCallback(float[,] btValues);
		public delegate void btBoolArrayCallback(bool[] btValues);
		public delegate void btFloatCallback( float btValues);
		public delegate void btBoolCallback( bool btValues);
		public delegate void EEGStringCallBack(string btValues);

	//EEG COMMUNCATION RELATED CALLBACKS IN UNITY(WILL FLOW THE EEG DATA TO U,ITY
	private btFloatArrayCallback btAccValueDelegate;
	private btFloatCallback btAttentionValueDelegate;
	private btFloatCallback btRelaxationValueDelegate;
	private btBoolArrayCallback btChannelOkDelegate;
	private btBoolCallback btConnectionStatusDelegate;



	/** Singleton instance */
	private static EEGController instance;

    	/**
	 * A final check to see if the init has been run in an unmanaged way
	 */
	private bool alreadyInitialized = false;

	/** Variables for storing brainwave and physiological data*/
	private float[] wavebuffer = new float[EEGConstants.HW_BUFFER_SIZE];
	/// <summary>
	/// Parsed values are written into these arrays in place, and the same instances are handed to
	/// callbacks, so a listener that keeps a reference sees later updates.
	/// </summary>
	private float[] freqbuffer = new float[EEGConstants.NUM_FREQBUFFER_SIZE];
	/// <summary>
	/// Holds X, Y and Z acceleration; index 1 also decides whether the other parsers keep or zero
	/// their values.
	/// </summary>
	private float[] accbuffer = new float[3];
	private float[] EEG_MentalStateBuffer = new float[EEGConstants.NUM_MENTALSTATES];
	private bool[] chok = new bool[EEGConstants.NUM_CHANNELS];


	// STARTING MENTAL STATE SCORES CALCULATIONS
	private bool b_startReceiving =false;

	/// <summary>
	/// Creates the instance lazily through CreateInstance, the way ScriptableObject instances are
	/// made, and returns the same object on later calls.
	/// </summary>
	public static EEGController getInstance(){
		if( instance == null) {
			instance = ScriptableObject.CreateInstance< EEGController> ();
		}
		return instance;
	}

	public EEGController(){}

	public void initializeEEG(string gameObjectName){

		if( alreadyInitialized)
			return;

	
	}

	/** START/STOP/etc EEG DEVICE RELATED FUNCITONS ***/
	public void EEG_StartReceiving(){
		// Only EEG_GetMentalStateData reads this flag; the other parsers run regardless of it.
		b_startReceiving = true;
	}
	
	public void EEG_StopReceiving(){
		b_startReceiving = false;
	}


	/*****************************************
	********** EEG Delegate Methods **********
	*****************************************/

	public void assignACCDelegate(btFloatArrayCallback callBackFunc){
		btAccValueDelegate = callBackFunc;
	}
	
	public void assignChannelStatusDelegate(btBoolArrayCallback callBackFunc){
		btChannelOkDelegate = callBackFunc;
	}
	
	public void assignRelaxationDelegate(btFloatCallback callBackFunc){
		btRelaxationValueDelegate = callBackFunc;
	}
	
	public void assignAttentionDelegate(btFloatCallback callBackFunc){
		btAttentionValueDelegate = callBackFunc;
	}
	
	public void assignGoodConnectionCheckDelegate(btBoolCallback callBackFunc){
		btConnectionStatusDelegate = callBackFunc;
	}


	/*****************************************************/
	/** iOS Pluing-in Coordinator Methods **/
	/*****************************************************/
	
	// EEG_ChangeColorCode: Called whenever the EEG device changes the color codedwave(i.e decompression) 
	public void EEG_ChangeColorCode(string mess){
	}
	
	// EEG_GetAccXYZ: Called whenever the EEG device sends accelaration data: tmpdata format       -500.030000>615.000000>0.000000<
	public void EEG_GetAccXYZ(string tmpdata){
		// Example: "-500.030000>615.000000>0.000000<" splits into three fields, and the last one,
		// "0.000000<", is trimmed to "0.000000", giving accbuffer = {-500.03, 615, 0}.
		string[] accXYZ = tmpdata.Split('>');
		// Fewer than three fields zeroes the buffer and returns without invoking the callback.
		if (accXYZ.Length < 3) {
			for (int i =0; i < 3; i++)
				accbuffer[i] = 0;
			return;
		}
		else{
			for(  int i =0; i< accXYZ.Length; i++ ){
				if(accXYZ[i].Contains("<"))
					accXYZ[i] = accXYZ[i].Trim('<');
				if(accXYZ[i].Contains(">"))
					accXYZ[i] = accXYZ[i].Remove(accXYZ[i].Length-1,1);
				
				if(accXYZ[i] == "")
					continue;
				float tempFloat = (float)Convert.ToDouble( accXYZ[i], CultureInfo.InvariantCulture );
				accbuffer[i] = tempFloat;
			}
		}

		// The callback receives the accbuffer array itself, not a copy.
		if( btAccValueDelegate != null )
			btAccValueDelegate(accbuffer);
	}
	
	// EEG_GetMentalStateData: Called whenever the EEG device sends mental state data
	public void EEG_GetMentalStateData(string tmpdata){

		// Until EEG_StartReceiving is called, incoming mental-state text is ignored and the buffer
		// keeps its previous values.
		if (b_startReceiving == true) {
			string[] attrelVal = tmpdata.Split ('>');
			// Too few fields zeroes the mental-state buffer and returns without invoking either
			// callback.
			if (attrelVal.Length < EEGConstants.NUM_MENTALSTATES) {
						for (int i =0; i < EEGConstants.NUM_MENTALSTATES; i++)
								EEG_MentalStateBuffer [i] = 0;
						return;
				} else {
						for (int j = 0; j < attrelVal.Length; j++) {
								if (attrelVal [j].Contains ("<"))
										attrelVal [j] = attrelVal [j].Remove (0, 1);
								if (attrelVal [j].Contains (">"))
										attrelVal [j] = attrelVal [j].Remove (attrelVal [j].Length - 1, 1);
				
								if (attrelVal [j] == "")
										continue;
								float tempFloat = (float)Convert.ToDouble (attrelVal [j], CultureInfo.InvariantCulture);
								// A value is kept only when the last Y acceleration was positive;
								// for example, after Y = 615 a score of 0.7 is stored, while after
								// Y = -3 or 0 it is stored as 0.
								if (accbuffer [1] > 0)
										EEG_MentalStateBuffer [j] = tempFloat;
								else
										EEG_MentalStateBuffer [j] = 0;
						}
	
						// Index 0 feeds relaxation and index 1 feeds attention, each capped at 1,
						// so 1.4 is reported as 1 and 0.6 as 0.6.
						if( btRelaxationValueDelegate != null )
								btRelaxationValueDelegate(Mathf.Min(1,EEG_MentalStateBuffer[0]));
				
						if( btAttentionValueDelegate != null )
								btAttentionValueDelegate(Mathf.Min(1,EEG_MentalStateBuffer[1]));
				}
		}
	}

	// EEG_GetConnectionStatus: Called whenever the EEG device sends connection status
	public void EEG_GetConnectionStatus(string tmpData){
		if( btConnectionStatusDelegate != null ) {
			// Only the exact, case-sensitive text "true" counts as connected; "True", null or any
			// other text reports false.
			if( string.Equals(tmpData, "true") ) {
				btConnectionStatusDelegate(true);
			}
			else{
				btConnectionStatusDelegate(false);	
				}
		}
	}
	
	// EEG_GetChannelStatus: Called whenever the EEG device sends each sensor (IN ORDER) 	
	public void EEG_GetChannelStatus(string tmpData){

		// One character per channel, in order.
		for(int i=0; i < tmpData.Length;i++){
			// '0' marks a channel as bad and any other character marks it good; a negative Y
			// acceleration forces every channel to bad. For example, "1011" with Y = 615 gives
			// {true, false, true, true}. A Y of exactly 0 does not force bad here, unlike the > 0
			// test in the other parsers.
			if (tmpData[i] == '0' || accbuffer[1] < 0)
				chok[i] = false;
			else
				chok[i] = true;
		}
		
		// The callback receives the chok array itself, which is reused on each update.
		if( btChannelOkDelegate != null )
			btChannelOkDelegate(chok);			
	}


	/**********************************************************
	*******************DSP STUFF *******************************
	***********************************************************/

	private float GetBrainScore()
	{
		return 0;
	}


	/**********
	 * DSP-RELATED DATAF LOWS
	 * EEG_GetWaveData
	 * EEG_GetFreqData
	 *********************/
	
	// EEG_GetWaveData: Called whenever the EEG device sends wave data
	private void EEG_GetWaveData(string tmpdata){
		string[] tempWave = tmpdata.Split('>');
		// Fewer than HW_BUFFER_SIZE fields clears the whole wave buffer and returns.
		if (tempWave.Length < EEGConstants.HW_BUFFER_SIZE) {
			for (int i =0; i < EEGConstants.HW_BUFFER_SIZE; i++)
				wavebuffer[i] = 0;
			return;
		}
		else{		
			for(  int i =0; i< tempWave.Length; i++ ){
				if(tempWave[i].Contains("<"))
					tempWave[i] = tempWave[i].Remove(0,1);
				if(tempWave[i].Contains(">"))
					tempWave[i] = tempWave[i].Remove(tempWave[i].Length-1,1);
				
				if(tempWave[i] == "")
					continue;
				float tempFloat = (float)Convert.ToDouble( tempWave[i], CultureInfo.InvariantCulture );
				// As with the mental states, samples are zeroed unless the last Y acceleration was
				// positive.
				if (accbuffer[1] > 0)
					wavebuffer[i] = tempFloat;
				else
					wavebuffer[i] = 0;
			}
		}

	}
	
	// EEG_GetFreqData: Called whenever the EEG devices sends fft data 
	private void EEG_GetFreqData(string tmpdata){
		string[] tempFreq = tmpdata.Split('>');
		// Fewer than NUM_FREQBUFFER_SIZE fields clears the whole frequency buffer and returns.
		if (tempFreq.Length < EEGConstants.NUM_FREQBUFFER_SIZE) {
			for (int i =0; i < EEGConstants.NUM_FREQBUFFER_SIZE; i++)
				freqbuffer[i] = 0;
			return;
		}
		else{
			for(  int i =0; i< tempFreq.Length; i++ ){
				if(tempFreq[i].Contains("<"))
					tempFreq[i] = tempFreq[i].Remove(0,1);
				if(tempFreq[i].Contains(">"))
					tempFreq[i] = tempFreq[i].Remove(tempFreq[i].Length-1,1);
				
				if(tempFreq[i] == "")
					continue;
				float tempFloat = (float)Convert.ToDouble( tempFreq[i], CultureInfo.InvariantCulture );
				if (accbuffer[1] > 0)
					freqbuffer[i] = tempFloat;
				else
					freqbuffer[i] = 0;
				
			}
		}
	}

	/*#####################################################*/
	/** iOS Function Pointers **/
	/*#####################################################*/
	
	public void putEEG_ChangeColorCode( EEGStringCallBack unityBTDelegate)
	{
		// The static field keeps the managed delegate reachable so that the static bridge method
		// can find it when the plugin calls back.
		EEGConstants.changeColorCodeDelegate = new EEGConstants.MyEEGStringCallBack(  unityBTDelegate);
		// The plugin is given a static method, because under AOT compilation on iOS only static
		// methods marked MonoPInvokeCallback can be turned into native function pointers.
		EEGConstants.FNFL_EEG_ChangeColorCode( callEEG_ChangeColorCode );
	}
	
	
	public void putEEG_GetAccXYZ( EEGStringCallBack unityBTDelegate)
	{
		EEGConstants.getAccXYZDelegate = new EEGConstants.MyEEGStringCallBack( unityBTDelegate);
		EEGConstants.FNFL_EEG_GetAccXYZ( callEEG_GetAccXYZ );
	}
	
	
	public void putEEG_GetMentalStateData( EEGStringCallBack unityBTDelegate)
	{
		EEGConstants.getMentalStateDataDelegate = new EEGConstants.MyEEGStringCallBack( unityBTDelegate);
		EEGConstants.FNFL_EEG_GetMentalStateData( callEEG_GetMentalStateData );
	}
	
	public void putEEG_GetConnectionStatus(EEGStringCallBack unityBTDelegate)
	{
		EEGConstants.getConnectionStatusDelegate = new EEGConstants.MyEEGStringCallBack( unityBTDelegate);
		EEGConstants.FNFL_EEG_GetConnectionStatus( callEEG_GetConnectionStatus );
	}
	
	public void putEEG_GetChannelStatus(EEGStringCallBack unityBTDelegate)
	{
		EEGConstants.getChannelStatusDelegate = new EEGConstants.MyEEGStringCallBack( unityBTDelegate);
		EEGConstants.FNFL_EEG_GetChannelStatus( callEEG_GetChannelStatus );
	}

	/// <summary>
	/// The bridge assumes putEEG_GetAccXYZ has already set the delegate; it does not check for null
	/// before calling it.
	/// </summary>
	[MonoPInvokeCallback (typeof (EEGConstants.MyEEGStringCallBack))]
	private static void callEEG_GetAccXYZ(string name){
		EEGConstants.getAccXYZDelegate(  name);
	}
	
	[MonoPInvokeCallback (typeof (EEGConstants.MyEEGStringCallBack))]
	private static void callEEG_ChangeColorCode(string name){
		EEGConstants.changeColorCodeDelegate( name);
	}
	
	[MonoPInvokeCallback (typeof (EEGConstants.MyEEGStringCallBack))]
	private static void callEEG_GetMentalStateData(string name){
		EEGConstants.getMentalStateDataDelegate( name);
	}
	
	/// <summary>
	/// The plugin's text is reduced to exactly "true" or "false" before it is forwarded, so
	/// anything other than "true" arrives as "false".
	/// </summary>
	[MonoPInvokeCallback (typeof (EEGConstants.MyEEGStringCallBack))]
	private static void callEEG_GetConnectionStatus(string  tmpData){
		if( EEGConstants.getConnectionStatusDelegate != null ) {
			if( string.Equals(tmpData, "true") ) {
				EEGConstants.getConnectionStatusDelegate("true");
			}
			else{
				EEGConstants.getConnectionStatusDelegate("false");	
			}
		}
	}
	
	
	[MonoPInvokeCallback (typeof (EEGConstants.MyEEGStringCallBack))]
	private static void callEEG_GetChannelStatus(string tmpData){
		// Unlike the accelerometer and mental-state bridges, this one does nothing if no delegate
		// has been registered yet.
		if( EEGConstants.getChannelStatusDelegate != null ) {
			EEGConstants.getChannelStatusDelegate(tmpData);
		}
	}
}
}
