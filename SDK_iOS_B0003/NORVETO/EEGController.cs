/*
 * Turns EEG headset events into typed callbacks for the app through a lazily created singleton. On
 * iOS, messages arrive by two routes. The public EEG_Get* parsers strip a '>'-terminated prefix,
 * split on spaces, fill fixed buffers and call the handlers set with the assign* methods. The put*
 * methods register static trampolines that pass raw strings to handlers kept in EEGConstants. The
 * nested Android proxy receives values already typed by Java and calls the same assign* handlers
 * on the singleton. The private wave and frequency parsers only fill buffers, gated on the last
 * accelerometer reading.
 */
using UnityEngine;
using AOT;

namespace NORVETO {
	public class EEGController : ScriptableObject{

		

		public delegate void btFloatCallback(float btValues);
		public delegate void btFloatArrayCallback(float[] btValues);
		public delegate void btFloat2DArrayCallback(float[,] btValues);
		public delegate void EEGStringCallBack(string btValues);
		public delegate void btBoolArrayCallback(bool[] btValues);
		public delegate void btBoolCallback(bool btValues);
		
		
		/// <summary>
		/// Reused across updates. accbuffer and chok are passed to handlers as these same array
		/// objects, so a handler that keeps a reference sees later messages overwrite it.
		/// </summary>
		float[] wavebuffer=new float[EEGConstants.HW_BUFFER_SIZE];
		float[] freqbuffer=new float[EEGConstants.NUM_FREQBUFFER_SIZE];
		float[] accbuffer=new float[3];
		float[] EEG_MentalStateBuffer=new float[EEGConstants.NUM_MENTALSTATES];
		bool[] chok=new bool[EEGConstants.NUM_CHANNELS];

		
		//Callbacks
		btFloatArrayCallback btAccValueDelegate;
		btFloatCallback btAttentionValueDelegate;
		btFloatCallback btRelaxationValueDelegate;
		EEGStringCallBack batteryCallBack;
		btBoolArrayCallback btChannelOkDelegate;
		btBoolCallback btConnectionStatusDelegate;
		
		/// <summary>
		/// Static so the delegates handed to native code stay referenced and are built only once,
		/// however many times the put* methods run.
		/// </summary>
		static EEGConstants.MyEEGStringCallBack OnCallBackOfEEG_GetMentalStateData;
		static EEGConstants.MyEEGStringCallBack OnCallBackOfEEG_GetAccXYZ;
		static EEGConstants.MyEEGStringCallBack OnCallBackOfEEG_GetBatteryLevelUpdate;
		static EEGConstants.MyEEGStringCallBack OnCallBackOfEEG_GetGoodConnectionCheck;
		static EEGConstants.MyEEGStringCallBack OnCallBackOfEEG_GetChannelStatus;
	
		
		static EEGController instance ;
		
		string battStatus;



		public EEGController()
		{
		}
		
		/// <summary>
		/// Creates the instance on the first call; the Android proxy reads this same field, so this
		/// must run before Java calls arrive.
		/// </summary>
		public static EEGController getInstance()
		{
			
			if (instance == null) {
				instance =  ScriptableObject.CreateInstance<EEGController>();
			}
			
			return instance ;
		}
		
		public void returnEEGDataInUIThread(bool returnStatusIn)
		{
		}
		
		public void returnEEGRawDataInUIThread(bool returnStatusIn)
		{
		}
		
		public void EEG_StartReceiving()
		{
			EEGConstants.startStopEEG(true);
		}
		
		public void EEG_StopReceiving()
		{
			EEGConstants.startStopEEG(false);
		}
		
		public void assignACCDelegate(btFloatArrayCallback callBackFunc)
		{
			btAccValueDelegate=callBackFunc;
		}
		
		
		public void assignChannelStatusDelegate(btBoolArrayCallback callBackFunc)
		{
			btChannelOkDelegate=callBackFunc;
		}
		public void assignRelaxationDelegate(btFloatCallback callBackFunc)
		{
			btRelaxationValueDelegate=callBackFunc;
		}
		
		public void assignAttentionDelegate(btFloatCallback callBackFunc)
		{
			btAttentionValueDelegate=callBackFunc;
		}
		
		public void assignGoodConnectionCheckDelegate(btBoolCallback callBackFunc)
		{
			btConnectionStatusDelegate=callBackFunc;
		}
		
		public void assignBatteryUpdateCallBack(EEGStringCallBack batteryCallBackIn)
		{
			batteryCallBack=batteryCallBackIn;
		}
		
		public void EEG_GetAccXYZ(string tmpData)
		{
			
			// Keeps the text after the first '>' and splits it on spaces, dropping empty entries;
			// with no '>', the whole string is used.
			tmpData = tmpData.Substring(tmpData.IndexOf(">")+1, tmpData.Length-tmpData.IndexOf(">")-1);
			string[] tmp=tmpData.Split(new char[]{' '},System.StringSplitOptions.RemoveEmptyEntries);
			// Fewer than three values zero the buffer and skip the handler, and values past the
			// third are ignored. For "<acc>0.1 -9.8 0.3", the buffer becomes {0.1, -9.8, 0.3} and
			// is passed to the handler.
			if(tmp.Length<3)
			{
				for(int i=0;i<3;i++)
					accbuffer[i]=0;
			}
			else 
			{
				for(int i=0;i<accbuffer.Length;i++)
				{
					
					// Invariant culture reads '.' as the decimal point whatever the device locale;
					// a non-numeric token throws a FormatException.
					float tmpVal=(float)System.Convert.ToDouble(tmp[i],System.Globalization.CultureInfo.InvariantCulture);
					accbuffer[i]=tmpVal;
				}
				if(btAccValueDelegate!=null)
					btAccValueDelegate(accbuffer);
			}
			
			return;
		}
		
		
		public void EEG_GetMentalStateData(string tmpdata)
		{
			Debug.Log("Inside EEG_GetMentalStateData:"+tmpdata);
			
			tmpdata = tmpdata.Substring(tmpdata.IndexOf(">")+1, tmpdata.Length-tmpdata.IndexOf(">")-1);
			string[] tmp=tmpdata.Split(new char[]{' '},System.StringSplitOptions.RemoveEmptyEntries);
			
			// Needs at least NUM_MENTALSTATES (3) values; with fewer, the buffer is zeroed and no
			// handler runs.
			if(tmp.Length<EEGConstants.NUM_MENTALSTATES)
			{
				for(int i=0;i<EEGConstants.NUM_MENTALSTATES;i++)
					EEG_MentalStateBuffer[i]=0;
			}
			else 
			{
				for(int i=0;i<EEG_MentalStateBuffer.Length;i++)
				{
					
					float tmpVal=(float)System.Convert.ToDouble(tmp[i],System.Globalization.CultureInfo.InvariantCulture);
					EEG_MentalStateBuffer[i]=tmpVal;
					Debug.Log("EEG_MentalStateBuffer "+ EEG_MentalStateBuffer[i]);
				}
				// Value 0 goes to the relaxation handler and value 1 to the attention handler,
				// each capped at 1 by Mathf.Min: 0.4 stays 0.4 and 1.7 becomes 1. The third value
				// is stored but not passed on.
				if(btRelaxationValueDelegate!=null)
					btRelaxationValueDelegate(Mathf.Min(1,EEG_MentalStateBuffer[0]));
				
				if(btAttentionValueDelegate!=null)
					btAttentionValueDelegate(Mathf.Min(1,EEG_MentalStateBuffer[1]));
			}
			
			return;
		}
		
		public void EEG_GetBatteryLevelUpdate(string tmpdata)
		{
			// The battery text after the prefix is passed on unparsed and also kept in battStatus.
			tmpdata = tmpdata.Substring(tmpdata.IndexOf(">")+1, tmpdata.Length-tmpdata.IndexOf(">")-1);
			battStatus=tmpdata;
			if(batteryCallBack!=null)
				batteryCallBack(battStatus);
			
		}
		
		public void EEG_GetGoodConnectionCheck(string tmpData)
		{
			
			if(btConnectionStatusDelegate!=null)
			{
				// No prefix is stripped here. Only the exact string "true" reports true; anything
				// else, null included, reports false.
				if(string.Equals(tmpData,"true"))
					btConnectionStatusDelegate(true);
				else 
					btConnectionStatusDelegate(false);
			}
		}
		
		
		public void EEG_GetChannelStatus(string tmpData)
		{
			Debug.Log("EEG_GetChannelStatus = "+tmpData);
			tmpData = tmpData.Substring(tmpData.IndexOf(">")+1, tmpData.Length-tmpData.IndexOf(">")-1);
			string[] tmp=tmpData.Split(new char[]{' '},System.StringSplitOptions.RemoveEmptyEntries);
			// Updates at most four channels, one per token. A token starting with '0' marks its
			// channel false and anything else true, so "<ch>1 0 1" sets channels 0 to 2 to true,
			// false, true and leaves channel 3 as it was. The handler runs even when no token was
			// read.
			for(int i=0;i<tmp.Length && i<chok.Length;i++)
			{
				if(tmp[i][0] == '0')
					chok[i]=false;
				else
					chok[i]=true;
			}
			
			if(btChannelOkDelegate!=null)
				btChannelOkDelegate(chok);
		}
		
		private void EEG_GetWaveData(string tmpdata)
		{
			// Splits on '>' and needs at least HW_BUFFER_SIZE (1000) pieces; otherwise the whole
			// buffer is zeroed.
			string[] tmp=tmpdata.Split('>');
			if(tmp.Length<EEGConstants.HW_BUFFER_SIZE)
			{
				for(int i=0;i<EEGConstants.HW_BUFFER_SIZE;i++)
					wavebuffer[i]=0;
			}
			else 
			{
				for(int i=0;i<tmp.Length;i++)
				{
					// A piece containing '<' loses its first character, turning "<12.5" into
					// "12.5"; empty pieces are skipped and leave their slot unchanged.
					if(tmp[i].Contains("<"))
						tmp[i]=tmp[i].Remove(0,1);
					if(tmp[i].Contains(">"))
						tmp[i]=tmp[i].Remove(tmp[i].Length-1,1);
					
					if(tmp[i]=="")
						continue;
					
					float tmpVal=(float)System.Convert.ToDouble(tmp[i],System.Globalization.CultureInfo.InvariantCulture);
					
					// A sample is kept only while the second accelerometer component last stored
					// by EEG_GetAccXYZ is positive; otherwise its slot is set to 0.
					if(accbuffer[1]>0)
						wavebuffer[i]=tmpVal;
					else
						wavebuffer[i]=0;
				}
			}
		}
		
		
		private void EEG_GetFreqData(string tmpdata)
		{
			string[] tmp=tmpdata.Split('>');
			// Same scheme as EEG_GetWaveData, with NUM_FREQBUFFER_SIZE (400) as the minimum piece
			// count and the same accelerometer gate.
			if(tmp.Length<EEGConstants.NUM_FREQBUFFER_SIZE)
			{
				for(int i=0;i<EEGConstants.NUM_FREQBUFFER_SIZE;i++)
					freqbuffer[i]=0;
			}
			else 
			{
				for(int i=0;i<tmp.Length;i++)
				{
					if(tmp[i].Contains("<"))
						tmp[i]=tmp[i].Remove(0,1);
					if(tmp[i].Contains(">"))
						tmp[i]=tmp[i].Remove(tmp[i].Length-1,1);
					
					if(tmp[i]=="")
						continue;
					
					float tmpVal=(float)System.Convert.ToDouble(tmp[i],System.Globalization.CultureInfo.InvariantCulture);
					
					if(accbuffer[1]>0)
						freqbuffer[i]=tmpVal;
					else
						freqbuffer[i]=0;
				}
			}
		}

		// -------------------------------
		
		public void putEEG_GetAccXYZ(EEGStringCallBack unityBTDelegate)
		{
			// Store the delegate
			EEGConstants.getAccXYZDelegate = new EEGConstants.MyEEGStringCallBack(unityBTDelegate.Invoke);
			
			// Make the callback to the native code
			if(OnCallBackOfEEG_GetAccXYZ == null)
				OnCallBackOfEEG_GetAccXYZ = new EEGConstants.MyEEGStringCallBack(callEEG_GetAccXYZ);
			// The app handler is wrapped in the constants' delegate type and stored for
			// callEEG_GetAccXYZ, and that static trampoline is registered with the native side.
			// The trampoline delegate is created only once, so later calls just swap the handler;
			// the four put* methods below repeat this for their events.
			EEGConstants.FNFL_EEG_GetAccXYZ(OnCallBackOfEEG_GetAccXYZ);
		}
		
		// -------------------------------
		
		// -------------------------------		
		public void putEEG_GetMentalStateData(EEGStringCallBack unityBTDelegate)
		{
			// Store the delegate
			EEGConstants.getMentalStateDataDelegate = new EEGConstants.MyEEGStringCallBack(unityBTDelegate.Invoke);
			
			// Make the callback to the native code
			if(OnCallBackOfEEG_GetMentalStateData == null)
				OnCallBackOfEEG_GetMentalStateData = new EEGConstants.MyEEGStringCallBack(callEEG_GetMentalStateData);
			EEGConstants.FNFL_EEG_GetMentalStateData(OnCallBackOfEEG_GetMentalStateData);
		}
		
		// -------------------------------
		// -------------------------------		
		public void putEEG_batteryLevelUpdate(EEGStringCallBack unityBTDelegate)
		{
			// Store the delegate
			EEGConstants.getBatteryLevelUpdateDelegate = new EEGConstants.MyEEGStringCallBack(unityBTDelegate.Invoke);
			
			// Make the callback to the native code
			if(OnCallBackOfEEG_GetBatteryLevelUpdate == null)
				OnCallBackOfEEG_GetBatteryLevelUpdate = new EEGConstants.MyEEGStringCallBack(callEEG_GetBatteryLevelUpdate);
			EEGConstants.FNFL_EEG_GetBatteryLevelUpdate(OnCallBackOfEEG_GetBatteryLevelUpdate);
		}
		
		// -------------------------------
		// -------------------------------	
		public void putEEG_GetGoodConnectionCheck(EEGStringCallBack unityBTDelegate)
		{
			// Store the delegate
			EEGConstants.getGoodConnectionCheckDelegate = new EEGConstants.MyEEGStringCallBack(unityBTDelegate.Invoke);
			
			// Make the callback to the native code
			if(OnCallBackOfEEG_GetGoodConnectionCheck == null)
				OnCallBackOfEEG_GetGoodConnectionCheck = new EEGConstants.MyEEGStringCallBack(callEEG_GetGoodConnectionCheck);
			EEGConstants.FNFL_EEG_GetGoodConnectionCheck(OnCallBackOfEEG_GetGoodConnectionCheck);
		}
		
		// -------------------------------
		
		// -------------------------------		
		public void putEEG_GetChannelStatus(EEGStringCallBack unityBTDelegate)
		{
			// Store the delegate
			EEGConstants.getChannelStatusDelegate = new EEGConstants.MyEEGStringCallBack(unityBTDelegate.Invoke);
			
			// Make the callback to the native code
			if(OnCallBackOfEEG_GetChannelStatus == null)
				OnCallBackOfEEG_GetChannelStatus = new EEGConstants.MyEEGStringCallBack(callEEG_GetChannelStatus);
			EEGConstants.FNFL_EEG_GetChannelStatus(OnCallBackOfEEG_GetChannelStatus);
		}
		
		
		
		// -------------------------------

		[MonoPInvokeCallback(typeof(EEGConstants.MyEEGStringCallBack))]
		static void callEEG_GetAccXYZ(string name)
		{
			// Static and marked MonoPInvokeCallback because native code can only call such
			// methods; it forwards the raw string to the handler stored by putEEG_GetAccXYZ.
			EEGConstants.getAccXYZDelegate(name);
		}
		
		[MonoPInvokeCallback(typeof(EEGConstants.MyEEGStringCallBack))]
		static void callEEG_GetMentalStateData(string name)
		{
			EEGConstants.getMentalStateDataDelegate(name);
		}
		
		[MonoPInvokeCallback(typeof(EEGConstants.MyEEGStringCallBack))]
		static void callEEG_GetBatteryLevelUpdate(string name)
		{
			EEGConstants.getBatteryLevelUpdateDelegate(name);
		}
		
		[MonoPInvokeCallback(typeof(EEGConstants.MyEEGStringCallBack))]
		static void callEEG_GetGoodConnectionCheck(string tmpData)
		{
			if(EEGConstants.getGoodConnectionCheckDelegate!=null)
			{
				// Normalises the input: exact "true" is forwarded as "true" and every other value
				// as "false"; nothing happens while no handler is set.
				if(string.Equals(tmpData,"true"))
					EEGConstants.getGoodConnectionCheckDelegate("true"); // MyEEGStringCallBack
				else 
					EEGConstants.getGoodConnectionCheckDelegate("false");
			}
		}
		
		[MonoPInvokeCallback(typeof(EEGConstants.MyEEGStringCallBack))]
		static void callEEG_GetChannelStatus(string tmpData)
		{
			// Passes the channel string on unchanged, prefix included, and does nothing while no
			// handler is set.
			if(EEGConstants.getChannelStatusDelegate!=null)
				EEGConstants.getChannelStatusDelegate(tmpData); //MyEEGStringCallBack
		}


		/// <summary>
		/// Java-side implementation of the named plugin interface. AndroidJavaProxy calls these
		/// methods by name, so their names and parameter types must match the Java interface. Each
		/// forwards to the handlers assigned on EEGController.instance, which getInstance must
		/// already have created.
		/// </summary>
		internal class EEGDelegateInterface : AndroidJavaProxy {
			public EEGDelegateInterface() : base("com.selnevik.SYTENEXUnityAndroidPlugin.MainActivity$EEGDelegateInterface") {}
			
			void EEG_GetAttention(float result) {
				if(EEGController.instance.btAttentionValueDelegate!=null)
					EEGController.instance.btAttentionValueDelegate(result);
			}
			
			void EEG_GetRelaxation(float result) {
				if(EEGController.instance.btRelaxationValueDelegate!=null)
					EEGController.instance.btRelaxationValueDelegate(result);
			}
			
			void EEG_GetMentalWorkload(float result) {			
			}
			
			void EEG_GetABDT(AndroidJavaObject result) {
			}			
			
			void EEG_GetRawData(AndroidJavaObject result) {
			}
			
			void EEG_GetAccXYZ(AndroidJavaObject	result) {	
				// Reads the Java object's "data" field and converts that JNI array to a new
				// float[], so unlike the iOS path, each call hands the handler a fresh array.
				float[] tmpAccArray=AndroidJNIHelper.ConvertFromJNIArray<float[]>(result.Get<AndroidJavaObject>("data").GetRawObject());
				if(EEGController.instance.btAccValueDelegate!=null)
					EEGController.instance.btAccValueDelegate(tmpAccArray);
			}
			
			void EEG_GetConnectionStatus(bool result) {
				if(EEGController.instance.btConnectionStatusDelegate!=null)
					EEGController.instance.btConnectionStatusDelegate(result);
			}
			
			void EEG_GetMCUID(string result) {
				
			}
			
			void EEG_GetBattery(string result) {
				
				if(EEGController.instance.batteryCallBack!=null)
					EEGController.instance.batteryCallBack(result);
				
				
			}
			
			void EEG_ChannelStatus(AndroidJavaObject	result) {	
				// Same conversion as EEG_GetAccXYZ, producing a fresh bool[] per call instead of
				// the shared chok array.
				bool[] tmpChannelOk=AndroidJNIHelper.ConvertFromJNIArray<bool[]>(result.Get<AndroidJavaObject>("data").GetRawObject());

				Debug.Log("EEG_ChannelStatus = "+tmpChannelOk);
				if(EEGController.instance.btChannelOkDelegate!=null)
					EEGController.instance.btChannelOkDelegate(tmpChannelOk);
			}
			
		}
		
	}
}
