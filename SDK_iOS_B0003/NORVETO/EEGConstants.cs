/*
 * Holds the sizes EEGController uses for its buffers, the native iOS entry points that start and
 * stop EEG streaming and register per-event string callbacks, and the static fields through which
 * EEGController's trampolines reach the app's handlers. Registration and forwarding follow the
 * same pattern as the Bluetooth constants.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace NORVETO {
	internal static class EEGConstants {
		public delegate void MyEEGStringCallBack(string stringIn);

		
		/// <summary>
		/// These size EEGController's channel, frequency and mental-state arrays; the frequency and
		/// mental-state parsers also treat their sizes as minimum input counts.
		/// </summary>
		public  const int NUM_CHANNELS=4;
		public  const int NUM_FREQTYPES=5;
		public  const int NUM_FREQBUFFER_SIZE=400;
		public  const int NUM_MENTALSTATES=3;
		
		/// <summary>
		/// Length of the wave buffer and the minimum piece count EEG_GetWaveData accepts before
		/// zero-filling instead.
		/// </summary>
		public  const int HW_BUFFER_SIZE=1000;
		public  const float HW_SIGNAL_MEAN=0.0f;
		public  const int IGNORE_SECONDS=0;
		public  const float HIGH_MEAN_THRESHOLD=150.0f;
		public  const float LOW_MEAN_THRESHOLD=3.25f;
		public  const float EEG_MIN_ATTENTION_THRESHOLD=63.0f;
		
		/// <summary>
		/// Static rather than const, so unlike the values above it can change at run time.
		/// </summary>
		public static int NUM_SAMPLES_TO_TRACK=4;

		// Declare Unity EEG native plugin methods.
		#pragma warning disable 162

		[DllImport ("__Internal")]
		public static extern void startStopEEG(bool toStart);

		[DllImport ("__Internal")]
		public static extern void FNFL_EEG_GetMentalStateData(MyEEGStringCallBack callback);
		
		[DllImport ("__Internal")]
		public static extern void FNFL_EEG_GetAccXYZ(MyEEGStringCallBack callback);

		
		[DllImport ("__Internal")]
		public static extern void FNFL_EEG_GetGoodConnectionCheck(MyEEGStringCallBack callback);
		
		[DllImport ("__Internal")]
		public static extern void FNFL_EEG_GetChannelStatus(MyEEGStringCallBack callback);
		
		[DllImport ("__Internal")]
		public static extern void FNFL_EEG_GetBatteryLevelUpdate(MyEEGStringCallBack callback);



		public delegate void btBoolArrayIOSCallback(bool[] btValues);
		public delegate void btBoolIOSCallback(bool btValues);
		
		public static string getPATH()
		{
			return PATH;
		}
		/// <summary>
		/// Built once on first use of the class from Unity's persistent data path.
		/// </summary>
		private static string PATH = Application.persistentDataPath + "/SaveFile/";
		
		#pragma warning restore 162

		/// <summary>
		/// Set by EEGController's put* methods and read by its static callbacks.
		/// </summary>
		public  static EEGConstants.MyEEGStringCallBack getMentalStateDataDelegate;
		public  static EEGConstants.MyEEGStringCallBack getAccXYZDelegate;
		public  static EEGConstants.MyEEGStringCallBack getBatteryLevelUpdateDelegate;
		public  static EEGConstants.MyEEGStringCallBack getGoodConnectionCheckDelegate;
		public  static EEGConstants.MyEEGStringCallBack getChannelStatusDelegate;

	}
}
