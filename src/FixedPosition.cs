using UnityEngine;

public class FixedPosition : MonoBehaviour {
  public float targetWidth = 640;
  public float targetHeight = 960;

	// Use this for initialization
	void Awake () {
		// Example: a 640x960 target is 0.667. On 1080x1920 (0.5625) the factor is about 0.84.
		// Wider screens are left unchanged.
		float targetAspect = targetWidth / targetHeight;
		float windowAspect = (float)Screen.width / (float)Screen.height;
		float scaleFactor = windowAspect / targetAspect;

		// now compensate, bringing it back into its original shape,
		// but keeping it fixed relative to the canvas 
    
    if (scaleFactor < 1) {
      // make it wider
      transform.localPosition = new Vector3(
          transform.localPosition.x * scaleFactor,
          transform.localPosition.y * scaleFactor, 
          transform.localPosition.z);
    }
	}
}
