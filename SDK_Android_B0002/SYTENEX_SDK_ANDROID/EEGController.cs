/*
 * Receives plugin data as strings of '<'-wrapped, '>'-separated numbers, parses them into
 * fixed-size buffers, and passes results to single-listener delegates. initializeEEG only works
 * once BLEController.initializeBT has created BLEConstants.blePlugin. The second accelerometer
 * value (accbuffer[1]) gates the other streams: mental-state, wave and frequency values are zeroed
 * unless it is above zero, and channels are marked bad while it is negative. Because of this, the
 * order in which accelerometer and other messages arrive affects the results. Mental-state data is
 * handled only between EEG_StartReceiving and EEG_StopReceiving.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;
namespace SYTENEX_SDK_ANDROID
{		
	public class EEGController : ScriptableObject
	{
		public delegate void btFloat2DArrayCallback (float[,] btValues);
		public delegate void btFloatArrayCallback (float[] btValues);
		public delegate void btBoolArrayCallback (bool[] btValues);
		public delegate void btFloatCallback(float btValues);
		public delegate void btBoolCallback(bool btValues);
		public delegate void EEGStringCallBack(string btValues);
		
		private static EEGController instance;
		private btFloatArrayCallback btAccValueDelegate;
		private btFloatCallback btAttentionValueDelegate;
		private btFloatCallback btRelaxationValueDelegate;
		private btBoolArrayCallback btChannelOkDelegate;
		private btBoolCallback btConnectionStatusDelegate;
		private bool alreadyInitialized = false;
		private bool b_startReceiving = false;

		/// <summary>
		/// These buffers are reused. Delegates get the controller's own arrays, so the next message
		/// overwrites what a listener holds.
		/// </summary>
		private float[] wavebuffer = new float[EEGConstants.HW_BUFFER_SIZE];
		private float[] freqbuffer = new float[EEGConstants.NUM_FREQBUFFER_SIZE];
		private float[] accbuffer = new float[3];
		private float[]	EEG_MentalStateBuffer = new float[EEGConstants.NUM_MENTALSTATES];
		private bool [] chok = new bool[EEGConstants.NUM_CHANNELS];
			
		public EEGController()
		{
		}
		//Singleton
		public static EEGController getInstance()
		{			
			if(instance == null)
			{
				instance = CreateInstance<EEGController>();
			}
			return instance;
		}
		/// <summary>
		/// The flag is set only when the plugin exists. Calling this before BLE set-up does nothing
		/// and can be repeated later.
		/// </summary>
		public void initializeEEG(string gameObjectName)
		{			
			if(alreadyInitialized == true)
				return;
			if( BLEConstants.blePlugin != null )
			{		
				BLEConstants.blePlugin.Call( "setEEGGameObject", gameObjectName );
				alreadyInitialized = true;
			}
		}
		public void EEG_StartReceiving ()
		{
			b_startReceiving = true;
		}
		public void EEG_StopReceiving ()
		{
			b_startReceiving = false;
		}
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
		public void EEG_ChangeColorCode (string mess)
		{
		}
		/// <summary>
		/// Splitting "&lt;1.5&gt;&lt;2.0&gt;&lt;-0.3&gt;" on '&gt;' gives "&lt;1.5", "&lt;2.0",
		/// "&lt;-0.3" and a trailing empty piece. The first character of each piece is dropped, and
		/// empty pieces are skipped, which gives [1.5, 2.0, -0.3]. Fewer than three pieces zero the
		/// buffer without calling the delegate. Each value at index k is written to accbuffer[k],
		/// so a message may carry at most three non-empty values.
		/// </summary>
		public void EEG_GetAccXYZ(string tmpdata )
		{
			String[] slist = tmpdata.Split( new Char[] {'>'});
			if( slist.Length < 3)
			{
				int i;
				for( i=0; i<3; i++ )
				{
					accbuffer[i]=0.0f;
				}
				return;
			}
			int k;
			for( k=0; k<slist.Length; k++ )
			{
				if(slist[k].Contains("<"))
				{
					slist[k]=slist[k].Remove(0,1);
				}
				if(slist[k].Contains(">"))
				{
					slist[k]=slist[k].Remove(slist[k].Length-1,1);
				}
				if(slist[k] == "")
				{
					continue;
				}

				// InvariantCulture makes "1.5" parse with a dot on any device locale. Text that is
				// not a number throws FormatException.
				float tmpFloat = (float)System.Convert.ToDouble(slist[k], CultureInfo.InvariantCulture);
				accbuffer[k]= tmpFloat;
				
			}			
			if(btAccValueDelegate != null)
			{
				btAccValueDelegate(accbuffer);
			}

		}
		/// <summary>
		/// Index 0 goes to relaxation and index 1 to attention, each capped at 1.0, so 1.3 is
		/// reported as 1.0. With fewer than two pieces the buffer is zeroed and no delegate is
		/// called.
		/// </summary>
		public void EEG_GetMentalStateData(string tmpdata )
        {
            Debug.Log("Inside EEG_GetMentalStateData " + b_startReceiving);
            if (b_startReceiving)
            {
                string[] slist = tmpdata.Split(new Char[] { '>' });
                if (slist.Length < EEGConstants.NUM_MENTALSTATES)
                {
                    int i;
                    for (i = 0; i < EEGConstants.NUM_MENTALSTATES; i++)
                    {
                        EEG_MentalStateBuffer[i] = 0.0f;
                    }
                    return;
                }
                int k;
                for (k = 0; k < slist.Length; k++)
                {
                    if (slist[k].Contains("<"))
                    {
                        slist[k] = slist[k].Remove(0, 1);
                    }
                    if (slist[k].Contains(">"))
                    {
                        slist[k] = slist[k].Remove(slist[k].Length - 1, 1);
                    }
                    if (slist[k] == "")
                    {
                        continue;
                    }

                    float tmpFloat = (float)System.Convert.ToDouble(slist[k], CultureInfo.InvariantCulture);


                    // While accbuffer[1] is zero or less, every mental-state value becomes 0.
                    if (accbuffer[1] > 0)
                    {
                        EEG_MentalStateBuffer[k] = tmpFloat;
                    }
                    else
                    {
                        EEG_MentalStateBuffer[k] = 0.0f;
                    }
                }
                if (btRelaxationValueDelegate != null)
                {
                    btRelaxationValueDelegate(Mathf.Min(1.0f, EEG_MentalStateBuffer[0]));
                }

                if (btAttentionValueDelegate != null)
                {
                    btAttentionValueDelegate(Mathf.Min(1.0f, EEG_MentalStateBuffer[1]));
                }
            }
        }
		/// <summary>
		/// Only the exact text "true" gives true. Nothing happens when no delegate is assigned.
		/// </summary>
		public void EEG_GetConnectionStatus(string tmpData)
		{
			if(btConnectionStatusDelegate != null)
			{
				if(String.Equals(tmpData,"true"))
				{
					btConnectionStatusDelegate(true);
				}
				else
				{
					btConnectionStatusDelegate(false);
				}
			}
		}
		/// <summary>
		/// Reads one character per channel: "1011" gives [true, false, true, true]. A negative
		/// accbuffer[1] marks every channel false. A shorter string leaves the remaining channels
		/// at their previous values, and the string may have at most NUM_CHANNELS characters.
		/// </summary>
		public void EEG_GetChannelStatus(string tmpData)
		{
			int k;
			for( k=0; k<tmpData.Length; k++ )
			{
				if( tmpData[k] == '0' || accbuffer[1] < 0 )
				{
					chok[k] = false;
				}
				else
				{
					chok[k] = true;
				}
			}
			if(btChannelOkDelegate != null)
			{
				btChannelOkDelegate(chok);
			}
		}
		private float GetBrainScore()
		{
			return 0.0f;
		}
		/// <summary>
		/// Needs at least HW_BUFFER_SIZE pieces, or the whole wave buffer is zeroed. Parsing and
		/// gating match EEG_GetMentalStateData, and no delegate is called.
		/// </summary>
		private void EEG_GetWaveData( string tmpdata )
		{
			String[] slist = tmpdata.Split( new Char[] {'>'});
			if( slist.Length < EEGConstants.HW_BUFFER_SIZE )
			{
				int i;
				for( i=0; i<EEGConstants.HW_BUFFER_SIZE; i++ )
				{
					wavebuffer[i]=0.0f;
				}
				return;
			}
			int k;
			for( k=0; k<slist.Length; k++ )
			{
				if(slist[k].Contains("<"))
				{
					slist[k]=slist[k].Remove(0,1);
				}
				if(slist[k].Contains(">"))
				{
					slist[k]=slist[k].Remove(slist[k].Length-1,1);
				}
				if(slist[k] == "")
				{
					continue;
				}

				float tmpFloat = (float)System.Convert.ToDouble(slist[k], CultureInfo.InvariantCulture);
				if( accbuffer[1] > 0 )
				{
					wavebuffer[k]= tmpFloat;
				}
				else
				{
					wavebuffer[k]=0.0f;
				}
				
			}			
		}
		/// <summary>
		/// Same as EEG_GetWaveData, but with the NUM_FREQBUFFER_SIZE (400) threshold and
		/// freqbuffer.
		/// </summary>
		private void EEG_GetFreqData( string tmpdata )
		{
			String[] slist = tmpdata.Split( new Char[] { '>' });
			if( slist.Length < EEGConstants.NUM_FREQBUFFER_SIZE )
			{
				int i;
				for( i=0; i<EEGConstants.NUM_FREQBUFFER_SIZE; i++ )
				{
					freqbuffer[i]=0.0f;
				}
				return;
			}
			int k;
			for( k=0; k<slist.Length; k++ )
			{
				if(slist[k].Contains("<"))
				{
					slist[k]=slist[k].Remove(0,1);
				}
				if(slist[k].Contains(">"))
				{
					slist[k]=slist[k].Remove(slist[k].Length-1,1);
				}
				if(slist[k] == "")
				{
					continue;
				}
				float tmpFloat = (float)System.Convert.ToDouble(slist[k], CultureInfo.InvariantCulture);
				if( accbuffer[1] > 0 )
				{
					freqbuffer[k]= tmpFloat;
				}
				else
				{
					freqbuffer[k]=0.0f;
				}
				
			}			
		}
	}
}
