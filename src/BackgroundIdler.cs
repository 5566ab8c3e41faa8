/*
 * Sets the frame rate to 60 while the app has focus and drops it to 5 when focus is lost. The
 * first instance is kept alive across scene loads.
 */
using UnityEngine;

public class BackgroundIdler : MonoBehaviour
  {
  private static BackgroundIdler singleton;

  public void Start ()
    {
    Application.targetFrameRate = 60;
    Util.Log ("FRAME RATE: " + Application.targetFrameRate);
    
    if (singleton == null)
      {
      singleton = this;
      DontDestroyOnLoad (gameObject);
      }
    }
  
  void OnApplicationFocus (bool inFocus)
    {
    if (inFocus)
      {
      Application.targetFrameRate = 60;
      Util.Log ("FRAME RATE: " + Application.targetFrameRate);
      }
    else
      {
      Application.targetFrameRate = 5;
      Util.Log ("FRAME RATE: 5");
      }
    }
  }
