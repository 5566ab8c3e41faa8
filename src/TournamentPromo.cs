/*
 * Places a promotion banner once, in the screen strip above a main rect. It hides the banner after
 * the player has used it and opens a stored link when the banner is tapped.
 */
using UnityEngine;

public class TournamentPromo : MonoBehaviour
  {
  private bool updated;
  public RectTransform mainRT;
  
  private void Start ()
    {
    if (PlayerPrefs.GetInt ("NO_PROMO") == 1)
      gameObject.SetActive (false);
    }

  // Update is called once per frame
  private void LateUpdate ()
    {
    if (updated)
      return;

    Vector3 v1 = mainRT.TransformPoint (new Vector3 (mainRT.rect.x + mainRT.rect.width, mainRT.rect.y + mainRT.rect.height, 0));
    // This is the gap between the main rect's top-right corner and the screen top; e.g. a screen
    // height of 960 and a corner at 860 give 100, so the banner is centered at 910.
    float height = Screen.height - v1.y;

    RectTransform rt = gameObject.GetComponent <RectTransform> ();
    rt.position = new Vector3 (rt.position.x, Screen.height - height / 2, rt.position.z);
    
    if (Util.UsingWideDeviceLikeTablet ())
      {
      rt.localScale = new Vector3 (0.9f, 0.9f, 1);
      rt.position = new Vector3 (rt.position.x, Screen.height - height / 2 + 8f, rt.position.z);
      }
    else
      rt.localScale = new Vector3 (1.25f, 1.25f, 1);

    updated = true;
    }

  public void GoToPromo ()
    {
    string promoURL = PlayerPrefs.GetString ("promoURL", "");
    Util.Log ("PROMO URL: #" + promoURL + "#");
    
    PlayerPrefs.SetInt ("NO_PROMO", 1);
    PlayerPrefs.Save ();
    
    // A link shorter than 5 characters is treated as absent.
    if (promoURL.Length < 5)
      {
      Iris.reloadSceneOnNextAlertClose = true;
      Iris.ShowMessageWithoutTitle ("No tournament app available at this time");
      return;
      }

    Application.OpenURL (promoURL);
    SceneStack.ReloadScene ();
    }
  }
