/*
 * Repeats action while a UI pointer stays held on this object. Pointer down sets the timer to zero
 * and the delay to holdDelay1, and Update fires once Util.now() passes lastTimeDown by more than
 * the delay.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class PointerHeldGUI : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public long holdDelay1 = 750;
    public long holdDelay2 = 500;
    public UnityEvent action;
    public bool buttonPressed = false;

    private long lastTimeDown;
    private long holdDelay;
    private bool triggered;

    public void OnPointerDown(PointerEventData eventData)
    {
        this.buttonPressed = true;
        lastTimeDown = 0;
        this.holdDelay = this.holdDelay1;
        triggered = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        this.buttonPressed = false;
    }

    public void Update()
    {
        // Because lastTimeDown starts at 0, the first check compares Util.now() itself with the
        // delay. Later repeats wait holdDelay1 once, then holdDelay2 each time, for example 750
        // then 500, 500.
        if (buttonPressed && Util.now() - lastTimeDown > holdDelay)
        {
            if (triggered)
            {
                holdDelay = holdDelay2;
            }
            lastTimeDown = Util.now();
            action.Invoke();
            triggered = true;
        }
    }
}
