/*
 * Keeps this rect at the same world x as a target rect, leaving its own y and z unchanged.
 */
using UnityEngine;

public class AlignHorizontal : MonoBehaviour
  {
  public RectTransform transformToAlignTo;
  private RectTransform rt;
  private float lastAlignedPositionX;
  
  // Use this for initialization
  private void Start ()
    {
    rt = GetComponent <RectTransform> ();
    }

  // Update is called once per frame
  private void LateUpdate ()
    {
    // Running in LateUpdate picks up any move the target made during this frame's Update.
    if (transformToAlignTo.position.x != lastAlignedPositionX)
      {
      rt.position = new Vector3 (transformToAlignTo.position.x, rt.position.y, rt.position.z);
      lastAlignedPositionX = transformToAlignTo.position.x;
      }
    }
  }
