/*
 * Sends a Clicked message with this object's index to clickDelegate whenever Click runs.
 */
using UnityEngine;

public class ClickMessenger : MonoBehaviour
{
    public GameObject clickDelegate;
    public int index;

    public void Click()
    {
        clickDelegate.SendMessage("Clicked", index);
    }
}
