using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One engine and one set of SDK singletons a process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A component that does something when its first frame starts.
public class OnStart : MonoBehaviour { public Action action; void Start() => action(); }

public abstract class EngineTest
{
	// The SDKs' timers need a free pool thread while a test thread waits.
	static EngineTest() { ThreadPool.SetMinThreads(16, 16); }

	/// <summary>
	/// xUnit builds a new instance for each test, so this runs before every test.
	/// </summary>
	protected EngineTest() { Player.Clear(); }

	// A component whose fields are set before it wakes, as a scene loads it.
	public static T Add<T>(string name, Action<T> setup = null, Transform parent = null) where T : Component
	{
		GameObject o = new GameObject(name);
		// Inactive until setup has run: Unity defers Awake and OnEnable on an inactive object, so
		// they see the fields that setup set.
		o.SetActive(false);
		o.transform.SetParent(parent);
		T c = o.AddComponent<T>();
		setup?.Invoke(c);
		o.SetActive(true);
		return c;
	}

	public static DrawEEGGraphEX_MentalState Graph(int type, Transform parent = null, Action<DrawEEGGraphEX_MentalState> setup = null) =>
		Add<DrawEEGGraphEX_MentalState>("Graph" + type, g =>
		{
			g.mentalStateType = type;
			g.maxValue = 1f;
			g.amplitude = 100f;
			g.baseColors = new[] { new Color(0, 1, 0), new Color(1, 0, 0) };
			g.highestRange = new GameObject("High").AddComponent<RectTransform>();
			g.averageRange = new GameObject("Average").AddComponent<RectTransform>();
			g.lowestRange = new GameObject("Low").AddComponent<RectTransform>();
			setup?.Invoke(g);
		}, parent);

	// Runs frames until the condition holds; false after 5 s.
	public static bool Until(Func<bool> condition)
	{
		DateTime end = DateTime.Now.AddSeconds(5);
		while (!condition())
		{
			if (DateTime.Now > end) return false;
			Player.RunFrames(1);
			// The pause lets other threads run between frames.
			Thread.Sleep(2);
		}
		return true;
	}

	// The list that an SDK's getDeviceList hands its callback (after 1 s).
	public static string[] DeviceList(Action<Action<string[]>> getDeviceList)
	{
		string[] list = null;
		getDeviceList(l => list = l);
		Assert.True(Until(() => list != null));
		return list;
	}

	// The list asked twice in one frame, then again from the first answer: each caller gets one answer, on the main thread.
	public static void DeviceListAskedAgainAnswersEachCaller(Action<Action<string[]>> getDeviceList)
	{
		int main = Environment.CurrentManagedThreadId;
		ConcurrentQueue<string> answered = new ConcurrentQueue<string>();
		Action<string[]> answer(string caller, Action then = null) => l =>
		{
			answered.Enqueue(caller + (Environment.CurrentManagedThreadId == main ? "" : " off the main thread"));
			then?.Invoke();
		};
		Add<OnStart>("Caller", c => c.action = () =>
		{
			// The third request is made from inside the first answer.
			getDeviceList(answer("first", () => getDeviceList(answer("third"))));
			getDeviceList(answer("second"));
		});
		Assert.True(Until(() => answered.Count >= 3));
		// Waits past the 1 s answer delay and runs one more frame, so a late repeated answer would
		// show up as a fourth entry and fail the comparison.
		Thread.Sleep(1100);
		Player.RunFrames(1);
		Assert.Equal(new[] { "first", "second", "third" }, answered);
	}

	// Runs the action where a comma is the decimal separator.
	public static void CommaDecimals(Action action)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		// Restored in finally, so a failing action leaves no de-DE culture behind for later tests.
		try { action(); } finally { CultureInfo.CurrentCulture = culture; }
	}

	[DllImport("libc")]
	static extern int setenv(string name, string value, int overwrite);

	public const string Band = "SELNEVIK-T1", Address = "AA:BB:CC:00:00:01", MCU = "MCU-0001";

	// Makes the plugin stand-ins replay this recording (one line a reading, every 5 ms).
	public static void Recording(string readings, string streaming = Address, string devices = "device " + Band + " " + Address + " " + MCU)
	{
		// A new name on each call leaves any earlier recording file as it was.
		string path = Path.Combine(Path.GetTempPath(), "headband-" + Guid.NewGuid().ToString("N") + ".txt");
		// Example: Recording("battery 77") writes the device line, "every 5", "readings
		// AA:BB:CC:00:00:01" and then "battery 77".
		File.WriteAllText(path, devices + "\nevery 5\nreadings " + streaming + "\n" + readings + "\n");
		Environment.SetEnvironmentVariable("HEADBAND_RECORDING", path);
		// Environment.SetEnvironmentVariable changes only the runtime's own copy; setenv also
		// changes the process environment that native code reads with getenv.
		setenv("HEADBAND_RECORDING", path, 1);
	}

	// The app's scene: two device buttons and the game object that carries SYTENEX_EEG.
	public static bluetoothButton[] AppScene()
	{
		bluetoothButton[] buttons = new bluetoothButton[2];
		for (int i = 0; i < buttons.Length; i++)
			buttons[i] = Add<bluetoothButton>("BluetoothButton" + i, x =>
			{
				x.deviceID = new GameObject("DeviceID").AddComponent<Text>();
				x.connectionStatus = new GameObject("Status").AddComponent<Text>();
				x.thisButton = x.gameObject.AddComponent<Button>();
				x.crossButton = new GameObject("Cross");
				x.crossButton.AddComponent<Button>();
			});
		// The buttons are set while the object is still inactive, so they are in place before
		// SYTENEX_EEG wakes.
		Add<SYTENEX_EEG>("SYTENEX_EEG", s => s.deviceButtons = buttons);
		return buttons;
	}
}
