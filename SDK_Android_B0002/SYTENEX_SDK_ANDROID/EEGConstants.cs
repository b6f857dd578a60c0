using UnityEngine;

namespace SYTENEX_SDK_ANDROID
{
    /// <summary>
    /// These sizes fix the lengths of EEGController's buffers and of useEEG.mentalStateData.
    /// Changing one resizes those arrays.
    /// </summary>
    internal static class EEGConstants
    {

        // 4 hardware channels only
        public const int NUM_CHANNELS = 4;



        // 5 frequency types in EEG
        public const int NUM_FREQTYPES = 5;

        //for each channel, we should have 5 frequency
        //we estimate minimum to 4 seconds, for each frequency, we need 100 samples
        //the final array should have 400 sample floats.
        public const int NUM_FREQBUFFER_SIZE = 400;

        // two Mental States exist
        public const int NUM_MENTALSTATES = 2;

        //Android side: it sends one sample at a time, and it fills a buffer of size
        //the buffer size doesn't have hard requirement
        //IOS has buffer size of 1000 to match the FFT library, normal buffer size is 160
        public const int HW_BUFFER_SIZE = 1000;

        //And when it does a FFT with 1000 size samples with 0 mean, it sends a mean of ~0.00008 value
        //This might be AD converter subtract some value off our EEG
        public const float HW_SIGNAL_MEAN = 0.0f;

        //there is a time for hardware to settle, no code is available here
        public const int IGNORE_SECONDS = 0;


        //high mean threshold for raw data means the channel itself is very noisy
        //process in raw data buffer: if the EEG values are higher than threshold, it means
        //electrical noise like movement is already in the signal, so we discard this EEG as valid value
        public const float HIGH_MEAN_THRESHOLD = 150.0f;

        //low mean threshold for raw data means the channel electrode doesn't make a good connection
        //process in raw data buffer: if the EEG values are lower than threshold, it means
        //the electrode is not attached to head properly, so we discard this EEG as valid value
        public const float LOW_MEAN_THRESHOLD = 3.25f;

        //process for Attention State, if the buffer has 4 attention from 4 channels, we check whether 
        //it reach 63, then throw it away.
        //63 is a dead state. ignore it.
        //NOTE that: in Android hardware, many times it computes Attention Level as 15.
        public const float EEG_MIN_ATTENTION_THRESHOLD = 63.0f;

        //this is for hardware chang
        public static int NUM_SAMPLES_TO_TRACK = 4;

        //files path to store RAW EEG data.
        private static string PATH = Application.persistentDataPath + "/SaveFile/";
        //Static Classes Variables and Methods
        public static string getPATH()
        {
            // Same folder as BLEConstants.getPATH. Both are built from persistentDataPath at class
            // load.
            return PATH;
        }
        public delegate void MyEEGStringCallBack(string stringIn);
    }
}
