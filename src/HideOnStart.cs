/*
 * Deactivates its GameObject on its first LateUpdate, after that frame's Update calls have run.
 */
using UnityEngine;

public class HideOnStart : MonoBehaviour {
  bool hidden;

  void LateUpdate() {
    if (!hidden) {
      gameObject.SetActive(false);
      hidden = true;
    }
  }
}
