using UnityEngine;

public class FixedScale : MonoBehaviour {
  public float targetWidth = 640;
  public float targetHeight = 960;

	// Use this for initialization
	void Awake () {
		// Same factor as FixedPosition, applied once to x and y scale. Screens at or wider than
		// the target aspect keep their scale.
		float targetAspect = targetWidth / targetHeight;
		float windowAspect = (float)Screen.width / (float)Screen.height;
		float scaleFactor = windowAspect / targetAspect;

		// now compensate, bringing it back into its original shape,
		// but keeping it fixed relative to the canvas 
    
    if (scaleFactor < 1) {
      // make it wider
      transform.localScale = new Vector3(
          transform.localScale.x * scaleFactor,
          transform.localScale.y * scaleFactor, 
          transform.localScale.z);
    }
	}
}
