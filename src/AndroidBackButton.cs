/*
 * Holds inspector-set back-button options: a quit flag, an event flag, and a UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class AndroidBackButton : MonoBehaviour
{
    public bool quitApplicationOnBack;
    public bool hasBackEvent;
    public UnityEvent backEvent;
}
