/*
 * Receives EEG readings from the Android plugin and passes them to delegates the app assigns. Data
 * arrives two ways: typed calls on EEGDelegateInterface, which reach the singleton through its
 * static instance field, and string messages handled by the EEG_Get* methods, which drop
 * everything through the first '>', split the rest, parse it with invariant culture into fixed
 * buffers, then invoke the matching delegate. EEG_StartReceiving and EEG_StopReceiving toggle the
 * stream through the plugin object that BLEController.initializeBT stores in BLEConstants.
 */
using UnityEngine;

using System.Collections.Generic;
using System;
using System.Globalization;

namespace SYTENEX_SDK_ANDROID
{
    public class EEGController : ScriptableObject
    {
        /// <summary>
        /// Shared singleton; EEGDelegateInterface reads the delegate fields through it, so
        /// getInstance must have run before plugin callbacks arrive.
        /// </summary>
        static EEGController instance;
        public static EEGController getInstance()
        {
            if (instance == null)
            {
                instance = CreateInstance<EEGController>();
            }
            return instance;
        }

        /// <summary>
        /// accbuffer, EEG_MentalStateBuffer, wavebuffer and freqbuffer are overwritten in place,
        /// and each is zero-filled when a message has too few values.
        /// </summary>
        float[] wavebuffer = new float[EEGConstants.HW_BUFFER_SIZE];
        float[] freqbuffer = new float[EEGConstants.NUM_FREQBUFFER_SIZE];
        float[] accbuffer = new float[3];
        float[] EEG_MentalStateBuffer = new float[EEGConstants.NUM_MENTALSTATES];

        /// <summary>
        /// Per-channel contact flags; the same array is passed to the delegate each time, so anyone
        /// holding it sees later updates.
        /// </summary>
        bool[] chok = new bool[EEGConstants.NUM_CHANNELS];

        string battStatus;

        public delegate void btFloatArrayCallback(float[] btValues);
        public delegate void btBoolArrayCallback(bool[] btValues);
        public delegate void btFloatCallback(float btValues);
        public delegate void btBoolCallback(bool btValues);
        public delegate void btFloat2DArrayCallback(float[,] btValues);
        public delegate void EEGStringCallBack(string btValues);

        private btFloatArrayCallback btAccValueDelegate = null;
        private btFloatCallback btAttentionValueDelegate = null;
        private btFloatCallback btRelaxationValueDelegate = null;
        private EEGStringCallBack batteryCallBack = null;
        private btBoolArrayCallback btChannelOkDelegate = null;
        private btBoolCallback btConnectionStatusDelegate = null;

        public void returnEEGDataInUIThread(bool returnStatusIn){
        }

        public void returnEEGRawDataInUIThread(bool returnStatusIn){
	    }

        public void EEG_StartReceiving()
        {
            // Uses the plugin object set by BLEController.initializeBT; calling before that throws
            // on the null reference.
            BLEConstants.blePlugin.Call("startStopEEG", true);
        }

        public void EEG_StopReceiving()
        {

            BLEConstants.blePlugin.Call("startStopEEG", false);
        }


        #region callBackDelegates
        public void assignACCDelegate(btFloatArrayCallback callBackFunc)
        {
            btAccValueDelegate = callBackFunc;
        }
        public void assignChannelStatusDelegate(btBoolArrayCallback callBackFunc)
        {
            btChannelOkDelegate = callBackFunc;
        }
        public void assignRelaxationDelegate(btFloatCallback callBackFunc)
        {
            btRelaxationValueDelegate = callBackFunc;
        }
        public void assignAttentionDelegate(btFloatCallback callBackFunc)
        {
            btAttentionValueDelegate = callBackFunc;
        }
        public void assignGoodConnectionCheckDelegate(btBoolCallback callBackFunc)
        {
            btConnectionStatusDelegate = callBackFunc;
        }

        public void assignBatteryUpdateCallBack(EEGStringCallBack batteryCallBackIn)
        {
            batteryCallBack = batteryCallBackIn;
        }
        #endregion

        //called from android plugin after getting data through a message
        public void EEG_GetAccXYZ(string tmpData)
        {
            // Drops everything through the first '>' so only the space-separated values remain,
            // e.g. "x>0.1 -0.9 0.2" leaves three tokens.
            tmpData = tmpData.Substring(tmpData.IndexOf(">") + 1, tmpData.Length - tmpData.IndexOf(">") - 1);

            string[] strAcc = tmpData.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Fewer than three values zero the buffer and return without calling the delegate;
            // tokens beyond the third are ignored.
            if (strAcc.Length < 3)
            {
                for (int i = 0; i < 3; i++)
                    accbuffer[i] = 0.0f;
                return;
            }
            // If communication with the EEG Engine is working
            for (int i = 0; i < accbuffer.Length; i++)
            {
                // InvariantCulture makes '.' the decimal separator whatever the device locale; a
                // token that is not a number throws FormatException.
                float tmpFloat = (float)Convert.ToDouble(strAcc[i], CultureInfo.InvariantCulture);
                accbuffer[i] = tmpFloat;
            }

            // The delegate receives the shared accbuffer itself, which the next message
            // overwrites.
            if (btAccValueDelegate != null)
                btAccValueDelegate(accbuffer);
        }

        //get EEG Mental state data from the android plugin
        public void EEG_GetMentalStateData(string tmpdata)
        {
            Debug.Log("Inside EEG_GetMentalStateData:" + tmpdata);
            tmpdata = tmpdata.Substring(tmpdata.IndexOf(">") + 1, tmpdata.Length - tmpdata.IndexOf(">") - 1);

            string[] strEEGMentalState = tmpdata.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Needs at least NUM_MENTALSTATES (3) values, though only the first two are forwarded.
            if (strEEGMentalState.Length < EEGConstants.NUM_MENTALSTATES)
            {
                for (int i = 0; i < EEGConstants.NUM_MENTALSTATES; i++)
                    EEG_MentalStateBuffer[i] = 0.0f;
                return;
            }
            // If communication with the EEG Engine is working
            for (int i = 0; i < EEGConstants.NUM_MENTALSTATES; i++)
            {
                float tmpFloat = (float)Convert.ToDouble(strEEGMentalState[i], CultureInfo.InvariantCulture);
                EEG_MentalStateBuffer[i] = tmpFloat;
                Debug.Log("EEG_MentalStateBuffer " + EEG_MentalStateBuffer[i]);
            }

            // Index 0 goes to relaxation and index 1 to attention, each capped by Mathf.Min, e.g.
            // 1.4 becomes 1.0 while 0.6 passes through; values below zero are not raised.
            if (btRelaxationValueDelegate != null)
                btRelaxationValueDelegate(Mathf.Min(1.0f, EEG_MentalStateBuffer[0]));

            if (btAttentionValueDelegate != null)
                btAttentionValueDelegate(Mathf.Min(1.0f, EEG_MentalStateBuffer[1]));
        }

        public void EEG_GetBatteryLevelUpdate (string tmpdata)
        {
			// The remainder after the first '>' is stored and passed on as text, without parsing.
			tmpdata = tmpdata.Substring(tmpdata.IndexOf(">") + 1, tmpdata.Length - tmpdata.IndexOf(">")-1);
			battStatus =tmpdata;

			if (batteryCallBack != null)
                batteryCallBack(battStatus);
        }

        public void EEG_GetGoodConnectionCheck(string tmpData)
        {
            if (btConnectionStatusDelegate != null)
            {
                // Only the exact string "true" gives true; no prefix is stripped before comparing,
                // and nothing happens when no delegate is assigned.
                if (string.Equals(tmpData, "true"))
                    btConnectionStatusDelegate(true);
                else
                    btConnectionStatusDelegate(false);

            }
        }

        public void EEG_GetChannelStatus(string tmpData)
        {
            Debug.Log("EEG_GetChannelStatus = " + tmpData);
            tmpData = tmpData.Substring(tmpData.IndexOf(">") + 1, tmpData.Length - tmpData.IndexOf(">") - 1);

            string[] strChannelStatus = tmpData.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Updates at most NUM_CHANNELS flags. A token starting with '0' means false and any
            // other first character true, e.g. "1 0 1" sets channels 0 to 2 and leaves channel 3
            // as it was.
            for (int i = 0; i < strChannelStatus.Length && i < chok.Length; i++)
            {
                if (strChannelStatus[i][0] == '0')
                    chok[i] = false;
                else
                    chok[i] = true;
            }
            if (btChannelOkDelegate != null)
                btChannelOkDelegate(chok);
        }

        void EEG_GetWaveData(string tmpdata)
        {
            // Splits on '>' rather than spaces, so a message needs at least HW_BUFFER_SIZE (1000)
            // pieces to be parsed at all.
            string[] strSplit = tmpdata.Split('>');

            if (strSplit.Length < EEGConstants.HW_BUFFER_SIZE)
            {
                // Safety first
                for (int i = 0; i < EEGConstants.HW_BUFFER_SIZE; i++)
                    wavebuffer[i] = 0.0f;

                return;
            }

            for (int i = 0; i < strSplit.Length; i++)
            {
                // A piece containing '<' loses its first character; empty pieces are skipped,
                // leaving that slot's previous value.
                if (strSplit[i].Contains("<"))
                    strSplit[i] = strSplit[i].Remove(0, 1);
                if (strSplit[i].Contains(">"))
                    strSplit[i] = strSplit[i].Remove(strSplit[i].Length - 1, 1);
                if (strSplit[i] == "")
                    continue;

                float tmpFloat = (float)Convert.ToDouble(strSplit[i], CultureInfo.InvariantCulture);

                // Samples are kept only while accbuffer[1], the second accelerometer value, is
                // above zero, so EEG_GetAccXYZ must have stored a positive second value; otherwise
                // the slot is zeroed.
                if (accbuffer[1] > 0)
                    wavebuffer[i] = tmpFloat;
                else
                    wavebuffer[i] = 0.0f;
            }
        }

        void EEG_GetFreqData(string tmpdata)
        {
            // Same scheme as EEG_GetWaveData, with NUM_FREQBUFFER_SIZE (400) as the minimum piece
            // count and the same accbuffer[1] gate.
            string[] strSplit = tmpdata.Split('>');

            if (strSplit.Length < EEGConstants.NUM_FREQBUFFER_SIZE)
            {
                // Safety first
                for (int i = 0; i < EEGConstants.NUM_FREQBUFFER_SIZE; i++)
                    freqbuffer[i] = 0.0f;

                return;
            }

            for (int i = 0; i < strSplit.Length; i++)
            {
                if (strSplit[i].Contains("<"))
                    strSplit[i] = strSplit[i].Remove(0, 1);
                if (strSplit[i].Contains(">"))
                    strSplit[i] = strSplit[i].Remove(strSplit[i].Length - 1, 1);
                if (strSplit[i] == "")
                    continue;

                float tmpFloat = (float)Convert.ToDouble(strSplit[i], CultureInfo.InvariantCulture);

                if (accbuffer[1] > 0)
                    freqbuffer[i] = tmpFloat;
                else
                    freqbuffer[i] = 0.0f;
            }
        }

        //Interface called from android plugin passing back the results to the object here
        internal class EEGDelegateInterface : AndroidJavaProxy
        {
            /// <summary>
            /// Bound to the plugin's Java interface by name; these methods forward typed values
            /// straight to the EEGController delegates without the string parsing, buffering or
            /// capping done above.
            /// </summary>
            public EEGDelegateInterface() : base("com.selnevik.SYTENEXUnityAndroidPlugin.MainActivity$EEGDelegateInterface")
            {
            }

            /// <summary>
            /// Unlike EEG_GetMentalStateData, attention and relaxation values here are passed on
            /// unchanged, with no cap at 1.0.
            /// </summary>
            void EEG_GetAttention(float result)
            {
                if (instance.btAttentionValueDelegate != null)
                    instance.btAttentionValueDelegate(result);
            }

            void EEG_GetRelaxation(float result)
            {
                if (instance.btRelaxationValueDelegate != null)
                    instance.btRelaxationValueDelegate(result);
            }

            void EEG_GetMentalWorkload(float result)
            {

            }

            void EEG_GetABDT(AndroidJavaObject result)
            {
            }
            void EEG_GetRawData(AndroidJavaObject result)
            {
            }

            void EEG_GetAccXYZ(AndroidJavaObject result)
            {
                // Reads the Java object's "data" field as a float array and forwards that new
                // array, leaving accbuffer untouched, so the wave and frequency gates do not see
                // these values.
                float[] acc = AndroidJNIHelper.ConvertFromJNIArray<float[]>(result.Get<AndroidJavaObject>("data").GetRawObject());

                if (instance.btAccValueDelegate != null)
                    instance.btAccValueDelegate(acc);
            }

            void EEG_GetConnectionStatus(bool result)
            {
                if (instance.btConnectionStatusDelegate != null)
                    instance.btConnectionStatusDelegate(result);
            }

            void EEG_GetMCUID(string result)
            {
            }

            void EEG_GetBattery(string result)
            {
                if (instance.batteryCallBack != null)
                    instance.batteryCallBack(result);
            }

            void EEG_ChannelStatus(AndroidJavaObject result)
            {
                // Converts the "data" field to a fresh bool array and forwards it; the chok array
                // kept by EEG_GetChannelStatus is not updated.
                bool[] Chok = AndroidJNIHelper.ConvertFromJNIArray<bool[]>(result.Get<AndroidJavaObject>("data").GetRawObject());
                Debug.Log("EEG_ChannelStatus = " + Chok);

                if (instance.btChannelOkDelegate != null)
                    instance.btChannelOkDelegate(Chok);
            }
        }
    }
}
