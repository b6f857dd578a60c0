/*
 * Loads the named scene after calling unloadDelegates on the SYTENEX_EEG instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class changeSceneButton : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}

	public void changeScene(string sceneName){
		Debug.Log ("SCENE CHANGED FROM UNITY");
		SYTENEX_EEG.instance.unloadDelegates ();
		SceneManager.LoadScene (sceneName);
	}
}
