/*
 * Holds a consumer object and a selected texture as plain fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImagePicker : MonoBehaviour {
  public GameObject imageConsumer;
  public Texture2D selectedImage;
}
