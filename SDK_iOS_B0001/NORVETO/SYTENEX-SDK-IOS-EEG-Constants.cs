/*
 * Declares fixed values for EEG processing and the managed side of an iOS native EEG interface.
 * Each extern binds to a symbol linked into the app itself ("__Internal") and takes one string
 * callback, through which the native code hands its results back as text. Static delegate fields
 * give handlers a shared place to live, and getPATH exposes a save folder under Unity's persistent
 * data path.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using AOT;

namespace NORVETO
{
    internal static class EEGConstants
    {
        // Core constants.
        public const int NUM_CHANNELS              = 4;
        public const int NUM_FREQTYPES             = 5;
        public const int NUM_FREQBUFFER_SIZE       = 400;
        public const int NUM_MENTALSTATES          = 2;
        public const int HW_BUFFER_SIZE            = 1000;
        public const float HW_SIGNAL_MEAN          = 0;
        public const int IGNORE_SECONDS            = 0;
        public const float HIGH_MEAN_THRESHOLD     = 150f;
        public const float LOW_MEAN_THRESHOLD      = 3.25f;
        public const float EEG_MIN_ATTENTION_THRESHOLD = 63f;

        // Filtering section.

        public static int NUM_SAMPLES_TO_TRACK = 4;
        /// <summary>
        /// Built once, when the class is first used, by appending "/SaveFile/" to Unity's
        /// persistent data path; the trailing slash lets callers append a bare file name.
        /// </summary>
        private static string PATH = Application.persistentDataPath + "/SaveFile/";

        /// <summary>
        /// Three callback shapes are declared, but every extern below takes the string one.
        /// </summary>
        public delegate void MyEEGStringCallBack(string stringIn);
        public delegate void btBoolIOSCallback(bool btValues);
        public delegate void btBoolArrayIOSCallback(bool[] btValues);
        //~~~~~~ IOS EEG delegate, call back delegate. needs to be public as other classes are using them

        public static MyEEGStringCallBack getConnectionStatusDelegate;
        public static MyEEGStringCallBack getChannelStatusDelegate;
        public static MyEEGStringCallBack getMentalStateDataDelegate;
        public static MyEEGStringCallBack changeColorCodeDelegate;
        public static MyEEGStringCallBack getAccXYZDelegate;



        /// <summary>
        /// "__Internal" makes the runtime resolve the symbol from code statically linked into the
        /// iOS app rather than from a separate library; the native side receives a function pointer
        /// for the callback.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "FNFL_EEG_GetAttention")]
        public static extern void FNFL_EEG_GetAttention(MyEEGStringCallBack callback);


        [DllImport("__Internal", EntryPoint = "FNFL_EEG_GetSVM_Attention")]
        public static extern void FNFL_EEG_GetSVM_Attention(MyEEGStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FNFL_EEG_GetSVM_MWorkload")]
        public static extern void FNFL_EEG_GetSVM_MWorkload(MyEEGStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FNFL_EEG_GetFreqTypePower")]
        public static extern void FNFL_EEG_GetFreqTypePower(MyEEGStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FNFL_EEG_GetMentalStateData")]
        public static extern void FNFL_EEG_GetMentalStateData(MyEEGStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FNFL_EEG_GetData")]
        public static extern void FNFL_EEG_GetData(MyEEGStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FNFL_EEG_ChangeColorCode")]
        public static extern void FNFL_EEG_ChangeColorCode(MyEEGStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FNFL_EEG_GetAccXYZ")]
        public static extern void FNFL_EEG_GetAccXYZ(MyEEGStringCallBack callback);
        
        //Connection
        [DllImport("__Internal", EntryPoint = "FNFL_EEG_GetConnectionStatus")]
        public static extern void FNFL_EEG_GetConnectionStatus(MyEEGStringCallBack callback);

        [DllImport("__Internal", EntryPoint = "FNFL_EEG_GetChannelStatus")]
        public static extern void FNFL_EEG_GetChannelStatus(MyEEGStringCallBack callback);


        /// <summary>
        /// Returns the same cached string on every call; it is not rebuilt later.
        /// </summary>
        public static string getPATH()
        {
            return PATH;
        }
    }
}
