using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The stack of open scenes. It sits in the first scene, whose name becomes the bottom of the
/// stack when it wakes; scenes are loaded through SceneManager.
/// </summary>
public class SceneStack : MonoBehaviour {
	public static bool initialSceneSet = false;

	private static List<string> sceneNames = new List<string>();

	void Awake() {
		if (initialSceneSet) {
			return;
		}
		sceneNames.Add(SceneManager.GetActiveScene().name);
		initialSceneSet = true;
	}

	public static void PushScene(string sceneName) {
		sceneNames.Add(sceneName);
		SceneManager.LoadScene(sceneName);
	}

	/// <summary>
	/// Goes back to the scene below the top one; the bottom scene is never popped.
	/// </summary>
	public static void PopTopScene() {
		if (sceneNames.Count > 1) {
			sceneNames.RemoveAt(sceneNames.Count - 1);
		}
		SceneManager.LoadScene(sceneNames[sceneNames.Count - 1]);
	}

	public static void ReloadScene() {
		SceneManager.LoadScene(sceneNames[sceneNames.Count - 1]);
	}
}
