// Stand-in for the headband (a device): a plain-text recording that the plugin stand-ins replay.
// The file is named by the environment variable HEADBAND_RECORDING. One entry a line; '#' starts a comment.
//   device <name> <address> <mcuid>   a headband in range: scanning finds it (any number of these)
//   every <ms>                        time between two readings (default 100)
//   readings <address>                the headband that is switched on: only it connects, and it sends
//                                     the readings below, in turn, while EEG is on
// Readings:
//   mental <relaxation> <attention> <workload>     acc <x> <y> <z>     channels <c1> <c2> <c3> <c4> (1 good, 0 not)
//   contact <true|false>    battery <level>    disconnect (the link breaks)
//   bluetooth off    Bluetooth is switched off: the link drops and the rest of the recording is not played
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Headband
{
	public class HeadbandRecording
	{
		public readonly List<string[]> devices = new List<string[]>();
		public readonly List<string[]> readings = new List<string[]>();
		public string streaming;
		public int every = 100;

		static string loadedPath;
		static HeadbandRecording loaded;

		// The recording that HEADBAND_RECORDING names now (read again when it names another file).
		public static HeadbandRecording Current
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("HEADBAND_RECORDING");
				if (path != loadedPath) { loaded = path != null && File.Exists(path) ? Read(path) : null; loadedPath = path; }
				return loaded;
			}
		}

		public static HeadbandRecording Read(string path)
		{
			HeadbandRecording r = new HeadbandRecording();
			foreach (string line in File.ReadAllLines(path))
			{
				string[] t = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (t.Length == 0) continue;
				switch (t[0])
				{
					case "device": r.devices.Add(t.Skip(1).ToArray()); break;
					case "every": r.every = int.Parse(t[1]); break;
					case "readings": r.streaming = t[1]; break;
					default: r.readings.Add(t); break;
				}
			}
			return r;
		}

		// "name|address", as the plugins report a headband found
		public static string Found(string[] device) => device[0] + "|" + device[1];

		public string[] Device(string address) => devices.FirstOrDefault(d => d[1] == address);
	}
}
