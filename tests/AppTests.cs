/*
 * Tests the app's own Unity scripts with no headband: the mental-state graph, its panel and
 * selector, the text swap, CSV recording, the landscape lock and the scene change. Each graph
 * reads one index of the shared useEEG.mentalStateData, samples it as it is created and then every
 * FRAME_RATE frames, and writes each sample into a circular window of WINDOW_SIZE slots. The tests
 * therefore set that array, run a counted number of frames and read the result from the window,
 * taken by reflection, and from the indicators' anchored positions.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AppTests : EngineTest
{
	/// <summary>
	/// Returns the graph's own array rather than a copy, so a test can keep it and see later
	/// writes, as the NaN test does.
	/// </summary>
	static float[] Window(DrawEEGGraphEX_MentalState g) =>
		(float[])typeof(DrawEEGGraphEX_MentalState).GetField("eegWindow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g);

	static Mesh MeshOf(Component c) => c.GetComponent<MeshFilter>().mesh;

	[Fact]
	public void GraphSamplesItsMentalStateEveryFrameRateFramesAndMovesItsIndicators()
	{
		// Graph(1) reads index 1 of the shared mentalStateData, so the value is set before the
		// graph is made.
		useEEG.mentalStateData[1] = 0.5f;
		DrawEEGGraphEX_MentalState g = Graph(1);
		Player.RunFrames(1);
		// The first frame builds the mesh, whose vertex count follows from WINDOW_SIZE and steps
		// alone.
		Assert.Equal((DrawEEGGraphEX_MentalState.WINDOW_SIZE - 1) * g.steps * 4 * 2, MeshOf(g).vertices.Length);
		// The first sample is taken as the graph is made: 0.5 puts the highest indicator at 50.
		Assert.Equal(50f, g.highestRange.anchoredPosition.y, 3);

		useEEG.mentalStateData[1] = 0.8f;
		// With the first frame, FRAME_RATE − 1 frames take no new sample; the FRAME_RATE-th takes
		// 0.8, giving highest 80, average 65 = (50 + 80) / 2 and lowest 50, so window slots still
		// at 0 are not counted.
		Player.RunFrames(DrawEEGGraphEX_MentalState.FRAME_RATE - 2);
		Assert.Equal(50f, g.highestRange.anchoredPosition.y, 3);
		Player.RunFrames(1);
		Assert.Equal(80f, g.highestRange.anchoredPosition.y, 3);
		Assert.Equal(65f, g.averageRange.anchoredPosition.y, 3);
		Assert.Equal(50f, g.lowestRange.anchoredPosition.y, 3);

		// Hiding the graph empties its mesh.
		g.ShowGraph(false);
		Assert.Empty(MeshOf(g).vertices);
	}

	[Fact]
	public void IndicatorsAreClampedToTheGraphHeight()
	{
		// 2 sampled at creation puts the highest indicator at the top, 100; a later -0.5 puts the
		// lowest at 0, while the 2 still in the window keeps the highest at 100.
		useEEG.mentalStateData[0] = 2f;
		DrawEEGGraphEX_MentalState g = Graph(0);
		Assert.Equal(100f, g.highestRange.anchoredPosition.y, 3);
		useEEG.mentalStateData[0] = -0.5f;
		Player.RunFrames(DrawEEGGraphEX_MentalState.FRAME_RATE);
		Assert.Equal(0f, g.lowestRange.anchoredPosition.y, 3);
		Assert.Equal(100f, g.highestRange.anchoredPosition.y, 3);
	}

	[Fact]
	public void UpdateEEGSignalStoresNaNAsZeroAndWrapsAroundTheWindow()
	{
		useEEG.mentalStateData[0] = 0.3f;
		DrawEEGGraphEX_MentalState g = Graph(0);
		float[] window = Window(g);
		Assert.Equal(0.3f, window[0]);
		// ResetWindowStart sends the next write to slot 0, where NaN is stored as 0; after
		// WINDOW_SIZE − 1 more writes the next one wraps round to slot 0.
		g.ResetWindowStart();
		g.UpdateEEGSignal(float.NaN);
		Assert.Equal(0f, window[0]);
		for (int i = 1; i < DrawEEGGraphEX_MentalState.WINDOW_SIZE; i++) g.UpdateEEGSignal(1f);
		g.UpdateEEGSignal(7f);
		Assert.Equal(7f, window[0]);
	}

	[Fact]
	public void SamplingWrapsAroundAfterAWindowOfSamples()
	{
		useEEG.mentalStateData[0] = 0.4f;
		DrawEEGGraphEX_MentalState g = Graph(0);
		// Slot 0 was filled at creation, so FRAME_RATE × (WINDOW_SIZE − 1) frames fill slots 1 to
		// WINDOW_SIZE − 1 with 0.4, and the next sample, 0.9, wraps to slot 0.
		Player.RunFrames(DrawEEGGraphEX_MentalState.FRAME_RATE * (DrawEEGGraphEX_MentalState.WINDOW_SIZE - 1));
		useEEG.mentalStateData[0] = 0.9f;
		Player.RunFrames(DrawEEGGraphEX_MentalState.FRAME_RATE);
		Assert.Equal(0.9f, Window(g)[0]);
		Assert.Equal(0.4f, Window(g)[1]);
		Assert.Equal(0.4f, Window(g)[DrawEEGGraphEX_MentalState.WINDOW_SIZE - 1]);
	}

	[Fact]
	public void ClearGraphZeroesTheWindowAndResetWindowStartWritesFromTheStartAgain()
	{
		useEEG.mentalStateData[0] = 0.4f;
		DrawEEGGraphEX_MentalState g = Graph(0);
		// Two more samples fill slots 1 and 2.
		Player.RunFrames(DrawEEGGraphEX_MentalState.FRAME_RATE * 2);
		float[] window = Window(g);
		Assert.Equal(0.4f, window[2]);
		// ClearGraph zeroes every slot; ResetWindowStart then sends the next sample to slot 0, so
		// slot 3 stays 0.
		g.ClearGraph();
		Assert.All(window, v => Assert.Equal(0f, v));
		g.ResetWindowStart();
		Player.RunFrames(DrawEEGGraphEX_MentalState.FRAME_RATE);
		Assert.Equal(0.4f, window[0]);
		Assert.Equal(0f, window[3]);
	}

	[Fact]
	public void SimulatedSignalIgnoresTheHeadbandAndStaysWithinMaxValue()
	{
		useEEG.mentalStateData[0] = 5f;
		// simulateSignal is set before the graph runs; the creation sample and three more stay
		// within 0 to 1 although mentalStateData holds 5.
		DrawEEGGraphEX_MentalState g = Graph(0, null, x => x.simulateSignal = true);
		Player.RunFrames(DrawEEGGraphEX_MentalState.FRAME_RATE * 3);
		Assert.All(Window(g).Take(4), v => Assert.InRange(v, 0f, 1f));
	}

	[Fact]
	public void GraphPanelShowsOrHidesItsGraphsAndSizesThemForTheOrientation()
	{
		DrawEEGGraphEX_MentalState g0 = Graph(0), g1 = Graph(1);
		// A screen taller than wide counts as portrait; after switching to 1920 × 1080,
		// UpdateLayout applies the landscape height.
		Screen.SetResolution(1080, 1920, true);
		EEG_Graph_Panel panel = Add<EEG_Graph_Panel>("Panel", p =>
		{
			p.selectionList = new GameObject("SelectionList");
			p.graphs_MentalState = new[] { g0, g1 };
		});
		Player.RunFrames(1);
		Assert.Equal(panel.heightMentalStatePortrait, g0.amplitude);
		Screen.SetResolution(1920, 1080, true);
		panel.UpdateLayout();
		Assert.Equal(panel.heightMentalStateLandscape, g1.amplitude);

		panel.showGraphs(false);
		Assert.False(g1.showGraph);
		Assert.Empty(MeshOf(g1).vertices);
		panel.showGraphs(true);
		Assert.True(g0.showGraph);
		Assert.NotEmpty(MeshOf(g0).vertices);
	}

	[Fact]
	public void SelectorShowsOnlyTheChosenPanelAndItsGraphs()
	{
		GameObject[] panels = { new GameObject("Panel0"), new GameObject("Panel1") };
		foreach (GameObject p in panels) p.AddComponent<CanvasGroup>();
		DrawEEGGraphEX_MentalState g0 = Graph(0, panels[0].transform), g1 = Graph(1, panels[1].transform);
		// The same objects serve as panels and as graph holders; at the start only the first
		// panel's graph is shown.
		QEEGSelector selector = Add<QEEGSelector>("Selector", s => { s.graphPanels = panels; s.graphs = panels; });
		Assert.True(g0.showGraph);
		Assert.False(g1.showGraph);

		selector.ActivatePanel(1);
		// The chosen panel's CanvasGroup is fully visible and takes input; the other is hidden and
		// ignores it.
		CanvasGroup shown = panels[1].GetComponent<CanvasGroup>(), hidden = panels[0].GetComponent<CanvasGroup>();
		Assert.Equal((1f, true, true), (shown.alpha, shown.interactable, shown.blocksRaycasts));
		Assert.Equal((0f, false, false), (hidden.alpha, hidden.interactable, hidden.blocksRaycasts));
		Assert.True(g1.showGraph);
		Assert.False(g0.showGraph);
	}

	[Fact]
	public void TextSwapAlternatesAndResets()
	{
		GenericTextSwap swap = Add<GenericTextSwap>("Swap", s =>
		{
			s.textBox = new GameObject("Text").AddComponent<Text>();
			s.subTextBox = new GameObject("SubText").AddComponent<Text>();
			(s.text1, s.text2, s.subText1, s.subText2) = ("Relax", "Focus", "r", "f");
		});
		// Each swap switches between the two pairs; resetText goes back to text1, so the next swap
		// gives text2 again.
		swap.swapText();
		Assert.Equal(("Focus", "f"), (swap.textBox.text, swap.subTextBox.text));
		swap.swapText();
		Assert.Equal(("Relax", "r"), (swap.textBox.text, swap.subTextBox.text));
		swap.swapText();
		swap.resetText();
		Assert.Equal(("Relax", "r"), (swap.textBox.text, swap.subTextBox.text));
		swap.swapText();
		Assert.Equal("Focus", swap.textBox.text);
	}

	[Fact]
	public void GraphRecordingWritesLinesAndCommaRows()
	{
		string dir = Path.GetTempPath();
		GraphRecording recording = new GraphRecording();
		recording.initFile(dir, "graph-recording-test.csv");
		recording.writeToFile("relaxation,attention");
		// Each value is written with a comma after it, so the row ends in a trailing comma, unlike
		// the plain line from writeToFile.
		recording.writeConsecutiveToFile(new[] { "0.5", "0.25" });
		recording.closeFile();
		Assert.Equal(new[] { "relaxation,attention", "0.5,0.25," }, File.ReadAllLines(Path.Combine(dir, "graph-recording-test.csv")));
	}

	[Fact]
	public void LandScapeLockAllowsOnlyLandscapeWithAutorotation()
	{
		// No frame is run, so the orientation settings are made as the component is added.
		Add<LandScapeLock>("Lock");
		Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
		Assert.True(Screen.autorotateToLandscapeLeft && Screen.autorotateToLandscapeRight);
		Assert.False(Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown);
	}

	[Fact]
	public void ChangeSceneUnloadsTheAppsDelegatesAndLoadsTheScene()
	{
		Recording("mental 0.9 0.8 0.1");
		AppScene();
		Player.RunFrames(1);
		// Device_On shows that the app's scene has initialized the SDK.
		Assert.True(Until(() => SYTENEX_SDK_ANDROID.BLEController.getInstance().getBTStatus() == "Device_On"));
		// While the app's scene is loaded, the handler writes relaxation into mentalStateData[0].
		SYTENEX_SDK_ANDROID.EEGController.getInstance().EEG_GetMentalStateData("<mental>0.6 0.4 0.1");
		Assert.Equal(0.6f, useEEG.mentalStateData[0]);

		// After the scene change the same handler no longer reaches mentalStateData, the active
		// scene is Menu and the app's EEG object is gone.
		Add<changeSceneButton>("ChangeScene").changeScene("Menu");
		SYTENEX_SDK_ANDROID.EEGController.getInstance().EEG_GetMentalStateData("<mental>0.1 0.2 0.1");
		Assert.Equal(0.6f, useEEG.mentalStateData[0]);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.Null(GameObject.Find("SYTENEX_EEG"));
	}
}
