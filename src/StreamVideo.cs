/*
 * playVideo prepares the player while the object is fully transparent, then fades it in over one
 * second through the league animator and shows the player's texture in the raw image. Start and
 * Play both launch it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class StreamVideo : MonoBehaviour
{
	public RawImage image;
	public VideoPlayer videoPlayer;

	void Start ()
	{
		StartCoroutine(playVideo());
	}

	public void Play()
	{
		StartCoroutine(playVideo());
	}

	public void StopVideo()
	{
		videoPlayer.Stop ();
	}

	IEnumerator playVideo()
	{
		videoPlayer.Prepare();
		Util.SetAlpha(gameObject, 0);
		while (!videoPlayer.isPrepared)
		{
			// Yielding null resumes next frame, so polling does not block the main thread.
			yield return null;
		}

		CustomAnimation animation = new CustomAnimation(gameObject, 1f);
		animation.alpha1 = 0;
		animation.alpha2 = 1;
		animation.async = true;
		LeagueRanking.singleton.animator.AddAnimation(animation);
		
		Util.Log ("Done Preparing Video");
		//Assign the Texture from Video to RawImage to be displayed
		image.texture = videoPlayer.texture;
		
		//Play Video
		videoPlayer.Play();
		
	}

}
