/*
 * Forces landscape-right on Awake, then turns auto-rotation back on with only the two landscape
 * orientations allowed, so the device can flip between them.
 */
using UnityEngine;

public class LandScapeLock : MonoBehaviour {


	void Awake () {
		Screen.orientation = ScreenOrientation.LandscapeRight;
		Screen.autorotateToLandscapeRight = true;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		Screen.orientation = ScreenOrientation.AutoRotation;
	}

}
