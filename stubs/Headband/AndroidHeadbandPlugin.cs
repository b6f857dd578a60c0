// Stand-in for the headband's Android plugins (a device's driver): what the two plugin versions share.
// Like the plugin's handler thread, one worker thread answers every call in turn, and while EEG is on it
// sends the recording's readings, one each `every` ms.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Headband
{
	public abstract class AndroidHeadbandPlugin
	{
		readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		protected readonly List<string[]> found = new List<string[]>();
		protected HeadbandRecording recording;
		protected string connected;
		protected bool bluetooth, scanning, streaming;
		int next;
		DateTime due;

		protected AndroidHeadbandPlugin()
		{
			new Thread(Run) { IsBackground = true, Name = GetType().FullName }.Start();
		}

		protected void Post(Action action) => work.Add(action);

		// A new recording is a new session: its Bluetooth starts on.
		protected void Load()
		{
			HeadbandRecording current = HeadbandRecording.Current;
			if (current != recording) bluetooth = current != null;
			recording = current;
		}

		// A reading is due `every` ms after the last one (or after EEG started), whatever calls come in between.
		void Run()
		{
			while (true)
			{
				if (work.TryTake(out Action action, streaming ? Math.Max(0, (int)(due - DateTime.UtcNow).TotalMilliseconds) : Timeout.Infinite)) action();
				else if (next < recording.readings.Count) { due = DateTime.UtcNow.AddMilliseconds(recording.every); Reading(recording.readings[next++]); }
				else streaming = false;
			}
		}

		// Scanning reports each recorded headband once, until the found list is cleared.
		protected void Scan(bool on)
		{
			Load();
			scanning = on && bluetooth;
			if (!scanning) return;
			foreach (string[] device in recording.devices)
			{
				if (found.Exists(d => d[1] == device[1])) continue;
				found.Add(device);
				Found(device);
			}
		}

		protected void ClearFound()
		{
			found.Clear();
			Scan(scanning);
		}

		// Only the headband whose readings the recording holds answers, after the link's handshake (100 ms).
		protected void Connect(string address)
		{
			Thread.Sleep(100);
			Load();
			if (!bluetooth || recording == null || recording.Device(address) == null || recording.streaming != address)
			{
				Failed(address);
				return;
			}
			connected = address;
			next = 0;
			Connected(address);
		}

		protected void Disconnect()
		{
			streaming = false;
			if (connected == null) return;
			string address = connected;
			connected = null;
			Disconnected(address);
		}

		protected void StartStop(bool on)
		{
			if (!streaming && on && connected != null) due = DateTime.UtcNow.AddMilliseconds(recording.every);
			streaming = on && connected != null;
		}

		protected string MCUID(string address) => HeadbandRecording.Current?.Device(address)?[2] ?? string.Empty;

		void Reading(string[] r)
		{
			if (r[0] == "disconnect")
			{
				streaming = false;
				string address = connected;
				connected = null;
				Broken(address);
			}
			else
			{
				if (r[0] == "bluetooth") bluetooth = r[1] == "on";
				if (!bluetooth) { streaming = false; connected = null; }
				Send(r[0], r[1..]);
			}
		}

		protected abstract void Found(string[] device);
		protected abstract void Connected(string address);
		protected abstract void Failed(string address);
		protected abstract void Disconnected(string address);
		protected abstract void Broken(string address);
		protected abstract void Send(string kind, string[] values);
	}
}
