/*
 * Describes one queued step for CustomAnimator. A step can wait some frames, run a start callback,
 * play a sound, swap sprites and apply an instant scale. It then blends local and world position,
 * scale, rotation and alpha linearly toward target values, snaps to the end values, can destroy
 * its objects and runs an end callback. The constructors record the object's current values as
 * both endpoints, so callers set only the targets they want to change, and a property is animated
 * only when its two endpoints differ. ProcessNextFrame is called once per frame until it returns
 * true.
 */
using UnityEngine;

public class CustomAnimation
  {
  public StartEndMethod startMethod;
  public StartEndMethod endMethod;
  public string startArg;
  public string endArg;
  
  /// <summary>
  /// An empty name means no sprite swap. The name is cleared after use so the swap happens once.
  /// </summary>
  public string imageName = "";
  public string imageName2 = "";
  
  public CustomAnimator animator;
  public GameObject gameObject;
  public GameObject gameObject2;
  public CanvasGroup canvasGroup;
  /// <summary>
  /// Vector3.zero means no instant rescale is pending.
  /// </summary>
  public Vector3 newScale = Vector3.zero;
  
  /// <summary>
  /// Multiplies every duration given to a constructor; at 1, durations are unchanged.
  /// </summary>
  private const float SLOW_FACTOR = 1;
  /// <summary>
  /// When set, every step skips its waits and jumps straight to its end values.
  /// </summary>
  public static bool noAnimation;
  private float elapsed;
  private bool firstSeenFrame = true;
  private float duration;
  
  public Vector3 position1;
  public Vector3 position2;
  public Vector3 worldPosition1;
  public Vector3 worldPosition2;
  public Vector3 scale1;
  public Vector3 scale2;
  public Vector3 rotation1;
  public Vector3 rotation2;
  
  public float alpha1;
  public float alpha2;
  
  public bool async;
  
  /// <summary>
  /// Frames to wait before the start callback runs. CustomAnimator.AddAnimation lowers a nonzero
  /// value by one.
  /// </summary>
  public int idleFrames;
  /// <summary>
  /// Further frames to wait after the start callback before the sound, the swaps and the blend
  /// begin.
  /// </summary>
  public int idleFramesAfterStartMethod;
  
  public bool destroyWhenDone;
  
  public string soundName;

  /// <summary>
  /// A sound-only step. Its duration stays zero, so it finishes on the frame the sound plays.
  /// </summary>
  public CustomAnimation (string soundName)
    {
    this.soundName = soundName;
    }

  /// <summary>
  /// Leaves all endpoints at their defaults and sets no objects, so the step only waits out its
  /// time and can carry callbacks.
  /// </summary>
  public CustomAnimation (float durationInSeconds)
    { //placeholder animation to use when inserting an end animation
    gameObject = null;
    duration = durationInSeconds * SLOW_FACTOR;
    elapsed = 0;
    }
  
  /// <summary>
  /// Works like the GameObject constructor, applied to the text's own object.
  /// </summary>
  public CustomAnimation (TMPro.TextMeshProUGUI text, float duration)
    {
    GameObject gameObject = text.gameObject;
    
    this.duration = duration * SLOW_FACTOR;
    
    if (gameObject != null)
      {
      this.gameObject = gameObject;
      
      position1 = position2 = gameObject.transform.localPosition;
      worldPosition1 = worldPosition2 = gameObject.transform.position;
      scale1 = scale2 = gameObject.transform.localScale;
      alpha1 = alpha2 = Util.GetAlpha (gameObject);
      rotation1 = rotation2 = gameObject.transform.localEulerAngles;
      }

    elapsed = 0;
    }
  
  public CustomAnimation (GameObject gameObject, float duration)
    {
    this.duration = duration * SLOW_FACTOR;
    
    if (gameObject != null)
      {
      this.gameObject = gameObject;
      
      position1 = position2 = gameObject.transform.localPosition;
      worldPosition1 = worldPosition2 = gameObject.transform.position;
      scale1 = scale2 = gameObject.transform.localScale;
      alpha1 = alpha2 = Util.GetAlpha (gameObject);
      rotation1 = rotation2 = gameObject.transform.localEulerAngles;
      }

    elapsed = 0;
    }
  
  /// <summary>
  /// Fades only the group's alpha; set alpha2 to the target value.
  /// </summary>
  public CustomAnimation (CanvasGroup canvasGroup, float duration)
    {
    this.duration = duration * SLOW_FACTOR;
    
    if (canvasGroup != null)
      {
      this.canvasGroup = canvasGroup;
      alpha1 = alpha2 = canvasGroup.alpha;
      }

    elapsed = 0;
    }
  
  public delegate void StartEndMethod (string arg);
  
  /// <summary>
  /// Returns true once the step has finished and can be removed. Returns false while it is waiting
  /// or still blending.
  /// </summary>
  public bool ProcessNextFrame ()
    {
    if (noAnimation)
      idleFrames = idleFramesAfterStartMethod = 0;
    
    //count down the idle time
    if (idleFrames > 0)
      idleFrames --;
    
    if (idleFrames > 0) //skip over frame if there is remaining idle time
      return false;
    
    //only run this frame if we are out of idleFrames
    if (startMethod != null)
      {
      startMethod (startArg);
      // Cleared so the callback fires only once, even though more waiting frames may follow.
      startMethod = null;
      }
    
    if (idleFramesAfterStartMethod > 0)
      idleFramesAfterStartMethod --;
    
    if (idleFramesAfterStartMethod > 0) //skip over frame if there is remaining idle time
      return false;
    
    if (soundName != null)
      {
      Sounds.PlaySound (soundName);
      soundName = null;
      }
    
    // The sprite is looked up by name in the owning animator's list. If the object has neither a
    // SpriteRenderer nor an Image, nothing changes, but the name is still cleared.
    if (gameObject != null && imageName.Length > 0)
      {
      SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer> ();
      if (sr != null)
        sr.sprite = animator.GetSprite (imageName);
      else
        { //UI Image support
        UnityEngine.UI.Image img = gameObject.GetComponent<UnityEngine.UI.Image> ();
        if (img != null)
          img.sprite = animator.GetSprite (imageName);
        }
      imageName = "";
      }
    
    if (gameObject2 != null && imageName2.Length > 0)
      {
      SpriteRenderer sr = gameObject2.GetComponent <SpriteRenderer> ();
      if (sr != null)
        sr.sprite = animator.GetSprite (imageName2);
      else
        { //UI Image support
        UnityEngine.UI.Image img = gameObject2.GetComponent<UnityEngine.UI.Image> ();
        if (img != null)
          img.sprite = animator.GetSprite (imageName2);
        }
      imageName2 = "";
      }
    
    if (gameObject != null && newScale != Vector3.zero)
      {
      gameObject.transform.localScale = newScale;
      if (gameObject2 != null)
        gameObject2.transform.localScale = newScale;
      
      newScale = Vector3.zero;
      }
    
    // Elapsed time is added after the blend, so the first active frame draws the start values
    // exactly; e.g. duration 0.5 at 0.1 s per frame gives fractions 0, 0.2, 0.4 and so on.
    float fraction = elapsed / duration;
    
    // A zero duration ends at once rather than dividing by zero.
    if (noAnimation || duration == 0)
      fraction = 1;
  
    if (canvasGroup != null)
      canvasGroup.alpha = alpha1 * (1 - fraction) + alpha2 * fraction;
    
    if (gameObject != null)
      {
      if (position1 != position2)
        {
        // The second object follows the same path, offset by -0.01 on z.
        gameObject.transform.localPosition = position1 * (1 - fraction) + position2 * fraction;
        if (gameObject2 != null)
          gameObject2.transform.localPosition = position1 * (1 - fraction) + position2 * fraction + new Vector3 (0, 0, -0.01f);
        }
      if (worldPosition1 != worldPosition2)
        {
        gameObject.transform.position = worldPosition1 * (1 - fraction) + worldPosition2 * fraction;
        if (gameObject2 != null)
          gameObject2.transform.position = worldPosition1 * (1 - fraction) + worldPosition2 * fraction + new Vector3 (0, 0, -0.01f);
        }
      if (scale1 != scale2)
        {
        gameObject.transform.localScale = scale1 * (1 - fraction) + scale2 * fraction;
        if (gameObject2 != null)
          gameObject2.transform.localScale = scale1 * (1 - fraction) + scale2 * fraction;
        }
      if (rotation1 != rotation2)
        {
        // Euler angles are blended component by component, so e.g. 0 to 270 turns through 90 and
        // 180 rather than the short way.
        gameObject.transform.localRotation = Quaternion.Euler (rotation1 * (1 - fraction) + rotation2 * fraction);
        if (gameObject2 != null)
          gameObject2.transform.localRotation = Quaternion.Euler (rotation1 * (1 - fraction) + rotation2 * fraction);
        }
      if (alpha1 != alpha2)
        {
        Util.SetAlpha (gameObject, alpha1 * (1 - fraction) + alpha2 * fraction);
        if (gameObject2 != null)
          Util.SetAlpha (gameObject2, alpha1 * (1 - fraction) + alpha2 * fraction);
        }
      }

    elapsed += Time.deltaTime;
    
    // The fraction can pass 1 on the last frame, so the end values are written again exactly.
    if (fraction >= 1)
      {
      if (gameObject != null)
        { //make sure it always ends right
        if (position1 != position2)
          {
          gameObject.transform.localPosition = position2;
          if (gameObject2 != null)
            gameObject2.transform.localPosition = position2 + new Vector3 (0, 0, -0.01f);
          }
        if (worldPosition1 != worldPosition2)
          {
          gameObject.transform.position = worldPosition2;
          if (gameObject2 != null)
            gameObject2.transform.position = worldPosition2 + new Vector3 (0, 0, -0.01f);
          }
        if (scale1 != scale2)
          {
          gameObject.transform.localScale = scale2;
          if (gameObject2 != null)
            gameObject2.transform.localScale = scale2;
          }
        if (rotation1 != rotation2)
          {
          gameObject.transform.localRotation = Quaternion.Euler (rotation2);
          if (gameObject2 != null)
            gameObject2.transform.localRotation = Quaternion.Euler (rotation2);
          }
        if (alpha1 != alpha2)
          {
          Util.SetAlpha (gameObject, alpha2);
          if (gameObject2 != null)
            Util.SetAlpha (gameObject2, alpha2);
          }
        // Destruction happens only when the main object is set; the end callback still runs
        // afterwards.
        if (destroyWhenDone)
          {
          GameObject.Destroy (gameObject);
          if (gameObject2 != null)
            GameObject.Destroy (gameObject2);
          }
        }
      
      if (endMethod != null)
        {
        endMethod (endArg);
        endMethod = null;
        }
      
      return true;
      }
    else
      return false;
    }
  }
