/*
 * Detects a long press on a non-UI object by polling the mouse and messaging its parent with this
 * id. PointerHeld is sent once after holdDelay of continuous pressing over the object.
 * PointerReleased is sent when the button comes up. Both messages are skipped while Util.GetAlpha
 * on the parent returns zero, and nothing runs while disabled, which starts true.
 */
using UnityEngine;

public class PointerHeldNonGUI : MonoBehaviour
{
    public string id;
    public bool disabled = true;
    public long holdDelay = 750;
    private long lastTimeDown = 0;
    private bool mouseWasDown;
    private bool eventFired;

    public void Start()
    {
        lastTimeDown = 0;
    }


    public void Update()
    {
        if (disabled)
            return;
        bool mouse = EventUtil.mouseDown();
        if (RectUtil.ContainsWorldPoint(this.gameObject, Input.mousePosition))
        {
            if (mouse)
            {
                if (!mouseWasDown)
                {
                    mouseWasDown = true;
                    lastTimeDown = Util.now();
                    eventFired = false;
                }
                else if(!eventFired && Util.now() - lastTimeDown > holdDelay)
                {
                    if(Util.GetAlpha(this.transform.parent.gameObject) != 0)
                        this.transform.parent.gameObject.SendMessage("PointerHeld", this.id);
                    eventFired = true;
                }
            }
        }
        // mouseWasDown is refreshed every frame below, so this fires on the frame after any press
        // ends, wherever the press began or ended.
        if (mouseWasDown && !mouse)
        {
            if (Util.GetAlpha(this.transform.parent.gameObject) != 0)
                this.transform.parent.gameObject.SendMessage("PointerReleased", this.id);
        }
        mouseWasDown = mouse;
    }
}
