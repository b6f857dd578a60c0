// Plays the engine's part for the mobile-QEEG app: builds its scene in code, runs frames (60 a second) while the
// headband recording lasts, taps the found headbands' buttons in turn until one connects, as a user would, and
// prints what the app shows.
// Usage: dotnet run --project examples/QEEGExample -- <headband recording>
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
	/// <summary>
	/// Objects start inactive so that their fields can be wired up before activation, which in
	/// Unity is when Awake and OnEnable run; Main activates them all together later.
	/// </summary>
	static GameObject Inactive(string name, Transform parent = null)
	{
		GameObject o = new GameObject(name);
		o.SetActive(false);
		o.transform.SetParent(parent);
		return o;
	}

	/// <summary>
	/// Range indicators are left inactive here and switched on in Main, after the graphs themselves
	/// are active.
	/// </summary>
	static RectTransform Indicator(string name, Transform parent) => Inactive(name, parent).AddComponent<RectTransform>();

	/// <summary>
	/// The type is the index that Main uses to read useEEG.mentalStateData for this graph; 0 is
	/// used for relaxation and 1 for attention.
	/// </summary>
	static DrawEEGGraphEX_MentalState Graph(string name, int type, Transform parent)
	{
		GameObject o = Inactive(name, parent);
		DrawEEGGraphEX_MentalState g = o.AddComponent<DrawEEGGraphEX_MentalState>();
		g.mentalStateType = type;
		g.maxValue = 1f;
		g.amplitude = 100f;
		g.myMaterial = new Material();
		g.baseColors = new[] { new Color(0, 1, 0), new Color(1, 0, 0) };
		g.highestRange = Indicator("Highest", o.transform);
		g.averageRange = Indicator("Average", o.transform);
		g.lowestRange = Indicator("Lowest", o.transform);
		return g;
	}

	/// <summary>
	/// Returns 2 when no recording path is given and 0 after a full run.
	/// </summary>
	static int Main(string[] args)
	{
		if (args.Length < 1) { Console.WriteLine("usage: QEEGExample <headband recording>"); return 2; }
		// The recording is also read here only to work out how many frames to run.
		Environment.SetEnvironmentVariable("HEADBAND_RECORDING", System.IO.Path.GetFullPath(args[0]));
		Headband.HeadbandRecording recording = Headband.HeadbandRecording.Read(args[0]);

		// The device buttons, one a headband found
		bluetoothButton[] devices = new bluetoothButton[3];
		for (int i = 0; i < devices.Length; i++)
		{
			bluetoothButton device = devices[i] = Inactive("BluetoothButton" + i).AddComponent<bluetoothButton>();
			device.deviceID = Inactive("DeviceID", device.transform).AddComponent<Text>();
			device.connectionStatus = Inactive("ConnectionStatus", device.transform).AddComponent<Text>();
			device.thisButton = device.gameObject.AddComponent<Button>();
			// The cross stays inactive; at the end, Main taps it only if the app has made it
			// active.
			device.crossButton = Inactive("Cross", device.transform);
			device.crossButton.AddComponent<Button>();
		}

		// The graph panel with its two mental state graphs
		GameObject panel = Inactive("GraphPanel");
		panel.AddComponent<CanvasGroup>();
		GameObject graphs = Inactive("Graphs", panel.transform);
		DrawEEGGraphEX_MentalState relaxation = Graph("Relaxation", 0, graphs.transform);
		DrawEEGGraphEX_MentalState attention = Graph("Attention", 1, graphs.transform);
		EEG_Graph_Panel graphPanel = panel.AddComponent<EEG_Graph_Panel>();
		graphPanel.selectionList = Inactive("SelectionList", panel.transform);
		graphPanel.graphs_MentalState = new[] { relaxation, attention };
		QEEGSelector selector = panel.AddComponent<QEEGSelector>();
		selector.graphPanels = new[] { panel };
		selector.graphs = new[] { graphs };

		// The game object whose name the SDK hands the plugin
		SYTENEX_EEG app = Inactive("SYTENEX_EEG").AddComponent<SYTENEX_EEG>();
		app.deviceButtons = devices;
		// Only these objects are switched on, so the cross buttons stay as the app leaves them.
		foreach (GameObject o in devices.SelectMany(d => new[] { d.gameObject, d.deviceID.gameObject, d.connectionStatus.gameObject })
			.Concat(new[] { panel, graphs, relaxation.gameObject, attention.gameObject, graphPanel.selectionList, app.gameObject }))
			o.SetActive(true);
		foreach (DrawEEGGraphEX_MentalState g in graphPanel.graphs_MentalState)
			foreach (Transform indicator in g.transform) indicator.gameObject.SetActive(true);

		// A reading lasts `every` milliseconds, and two seconds are added, then the total is
		// turned into frames at 60 a second; for example, 300 readings every 100 ms give (30000 +
		// 2000) * 60 / 1000 = 1920 frames.
		int frames = (recording.readings.Count * recording.every + 2000) * 60 / 1000;
		// A device with no actualID shows as "-", meaning it has not been found yet.
		Func<string> buttons = () => string.Join("  |  ", devices.Select(d => string.IsNullOrEmpty(d.actualID) ? "-" : d.deviceID.text + " " + d.connectionStatus.text));
		string shown = null;
		bluetoothButton tapped = null;
		int next = 0;
		for (int frame = 0; frame < frames; frame++)
		{
			Player.RunFrames(1);
			// The buttons line is printed only when it changes, not on every frame.
			if (buttons() != shown) Console.WriteLine("frame " + frame + "  buttons: " + (shown = buttons()));
			// The next device is tapped only once it has an actualID, and only if nothing has been
			// tapped yet or the last tap ended in "Not Connected"; `next` only grows, so each
			// device is tapped at most once.
			if ((tapped == null || tapped.connectionStatus.text == "Not Connected") && next < devices.Length && !string.IsNullOrEmpty(devices[next].actualID))
			{
				tapped = devices[next++];
				Console.WriteLine("frame " + frame + "  tap " + tapped.deviceID.text);
				tapped.thisButton.onClick.Invoke();
			}
			// While connected, graph values are printed once every FRAME_RATE frames, at frames 1,
			// FRAME_RATE + 1 and so on.
			if (frame % DrawEEGGraphEX_MentalState.FRAME_RATE == 1 && tapped?.connectionStatus.text == "Connected")
			{
				string line = "frame " + frame;
				foreach (DrawEEGGraphEX_MentalState g in graphPanel.graphs_MentalState)
					line += string.Format("  {0} {1:0.00} (high {2:0} avg {3:0} low {4:0})", g.name, useEEG.mentalStateData[g.mentalStateType],
						g.highestRange.anchoredPosition.y, g.averageRange.anchoredPosition.y, g.lowestRange.anchoredPosition.y);
				Console.WriteLine(line);
			}
			// Integer division gives 16 ms, so the frames run at about real speed.
			Thread.Sleep(1000 / 60);
		}
		// One extra frame lets the app react to the cross tap before the buttons are printed.
		if (tapped != null && tapped.crossButton.activeSelf)
		{
			Console.WriteLine("tap the cross of " + tapped.deviceID.text);
			tapped.crossButton.GetComponent<Button>().onClick.Invoke();
			Player.RunFrames(1);
			Console.WriteLine("buttons: " + buttons());
		}
		return 0;
	}
}
