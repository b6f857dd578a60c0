// Plays the engine's part for the mobile-QEEG app: builds its scene in code, runs frames (60 a second) while the
// headband recording lasts, taps the found headband's button as a user would, and prints what the app shows.
// Usage: dotnet run --project examples/QEEGExample -- <headband recording>
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
	static GameObject Inactive(string name, Transform parent = null)
	{
		GameObject o = new GameObject(name);
		o.SetActive(false);
		o.transform.SetParent(parent);
		return o;
	}

	static RectTransform Indicator(string name, Transform parent) => Inactive(name, parent).AddComponent<RectTransform>();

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

	static int Main(string[] args)
	{
		if (args.Length < 1) { Console.WriteLine("usage: QEEGExample <headband recording>"); return 2; }
		Environment.SetEnvironmentVariable("HEADBAND_RECORDING", System.IO.Path.GetFullPath(args[0]));
		Headband.HeadbandRecording recording = Headband.HeadbandRecording.Read(args[0]);

		// The bluetooth button
		bluetoothButton device = Inactive("BluetoothButton").AddComponent<bluetoothButton>();
		device.deviceID = Inactive("DeviceID", device.transform).AddComponent<Text>();
		device.connectionStatus = Inactive("ConnectionStatus", device.transform).AddComponent<Text>();
		device.thisButton = device.gameObject.AddComponent<Button>();
		device.crossButton = Inactive("Cross", device.transform);
		device.crossButton.AddComponent<Button>();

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
		app.deviceButton = device;
		foreach (GameObject o in new[] { device.gameObject, device.deviceID.gameObject, device.connectionStatus.gameObject, panel, graphs,
			relaxation.gameObject, attention.gameObject, graphPanel.selectionList, app.gameObject })
			o.SetActive(true);
		foreach (DrawEEGGraphEX_MentalState g in graphPanel.graphs_MentalState)
			foreach (Transform indicator in g.transform) indicator.gameObject.SetActive(true);

		int frames = (recording.readings.Count * recording.every + 2000) * 60 / 1000;
		string shown = null;
		bool tapped = false;
		for (int frame = 0; frame < frames; frame++)
		{
			Player.RunFrames(1);
			string now = "device: " + device.deviceID.text + " (" + device.actualID + ")  status: " + device.connectionStatus.text;
			if (now != shown) Console.WriteLine("frame " + frame + "  " + (shown = now));
			if (!tapped && !string.IsNullOrEmpty(device.actualID))
			{
				Console.WriteLine("frame " + frame + "  tap " + device.deviceID.text);
				device.thisButton.onClick.Invoke();
				tapped = true;
			}
			if (frame % DrawEEGGraphEX_MentalState.FRAME_RATE == 1 && device.connectionStatus.text == "Connected")
			{
				string line = "frame " + frame;
				foreach (DrawEEGGraphEX_MentalState g in graphPanel.graphs_MentalState)
					line += string.Format("  {0} {1:0.00} (high {2:0} avg {3:0} low {4:0})", g.name, useEEG.mentalStateData[g.mentalStateType],
						g.highestRange.anchoredPosition.y, g.averageRange.anchoredPosition.y, g.lowestRange.anchoredPosition.y);
				Console.WriteLine(line);
			}
			Thread.Sleep(1000 / 60);
		}
		if (device.crossButton.activeSelf)
		{
			Console.WriteLine("tap the cross");
			device.crossButton.GetComponent<Button>().onClick.Invoke();
			Player.RunFrames(1);
			Console.WriteLine("status: " + device.connectionStatus.text);
		}
		return 0;
	}
}
