/*
 * Turns the assigned object on as soon as this component wakes.
 */
using UnityEngine;

public class ActivateOnAwake : MonoBehaviour
  {
  public GameObject objectToActivate;
  
  private void Awake ()
    {
    objectToActivate.SetActive (true);
    }
  }
