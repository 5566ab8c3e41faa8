/*
 * Keeps one sound player alive across scenes. Static methods play click sounds and a delayed
 * scene-open sound through it, and duplicates created by later scenes disable themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/************************ PERSISTENT SOUND ************************/

public class PersistentSound : MonoBehaviour
{
    private static PersistentSound singleton;

    public AudioSource clickPress;
    public AudioSource clickRelease;
	public AudioSource openScene;

	public void Start() 
	{ 
        if (singleton != null) 
        {
            gameObject.SetActive(false);
        } 
        else 
        {
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }
	}

    public static void ClickPress()
    {
    	// A prefs_sound value of 1 mutes clicks; any other value, including the default 0, plays
    	// them.
    	if (PlayerPrefs.GetInt("prefs_sound") == 1) return;
    	if (singleton != null) singleton.clickPress.Play();
    }

    public static void ClickRelease()
    {
    	if (PlayerPrefs.GetInt("prefs_sound") == 1) return;
    	if (singleton != null) singleton.clickRelease.Play();
    }

    /// <summary>
    /// Waits 0.25 seconds, then checks Sounds.noSound rather than prefs_sound.
    /// </summary>
    public IEnumerator OpenSceneRoutine() 
    {
        yield return new WaitForSeconds(0.25f);
        if (!Sounds.noSound) singleton.openScene.Play();
    }

    public static void OpenScene()
    {
    	if (singleton == null) return;
        singleton.StartCoroutine(singleton.OpenSceneRoutine());
    	
    }


}
