using UnityEngine;
using UnityEngine.Events;

public class BasicButton : MonoBehaviour
{
    private bool wasPressed = false;
    private Vector3 initialMouseLoc;
    public UnityEvent action;

    /// <summary>
    /// Fires on release only when the press and release both happen over this object and the
    /// pointer moved less than 15 pixels.
    /// </summary>
    public void LateUpdate()
    {
        if (Iris.alertVisible)
            return;
        
        // A press that is let go away from the button ends there.
        if (!RectUtil.ContainsWorldPoint(gameObject, Input.mousePosition)) {
            if (!EventUtil.mouseDown())
                wasPressed = false;
            return;
        }
        if (EventUtil.mouseDown())
        {
            if (!wasPressed)
                initialMouseLoc = Input.mousePosition;
            wasPressed = true;
        } else {
            if (wasPressed) {
                if ((Input.mousePosition - initialMouseLoc).magnitude < 15)   // if they haven't dragged too far, trigger the event
                    action.Invoke();
                wasPressed = false;
            }
        }
    }
}
