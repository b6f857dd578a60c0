/*
 * Fixed sizes and thresholds for the EEG bridge; EEGController sizes its buffers from these counts
 * and compares incoming token counts against them.
 */
using UnityEngine;

namespace SYTENEX_SDK_ANDROID
{
    static class EEGConstants
    {
        public static string getPATH() { return PATH; }

        // EEG data consts
        public const int NUM_CHANNELS = 4;
        public const int NUM_FREQTYPES = 5;
        public const int NUM_FREQBUFFER_SIZE = 400;
        public const int NUM_MENTALSTATES = 3;
        public const int HW_BUFFER_SIZE = 1000;

        public const float HW_SIGNAL_MEAN = 0.0f;
        /// <summary>
        /// Unlike its neighbours this is a static field rather than a const, so it can be changed
        /// at run time.
        /// </summary>
        public static int NUM_SAMPLES_TO_TRACK = 4;
        public const int IGNORE_SECONDS = 0;

        //EEG Data
        public const float HIGH_MEAN_THRESHOLD = 150f;
        public const float LOW_MEAN_THRESHOLD = 3.25f;
        public const float EEG_MIN_ATTENTION_THRESHOLD = 63f;

        static string PATH = Application.persistentDataPath + "/SaveFile/";

        public delegate void MyEEGStringCallBack(string stringIn);
    }
}
