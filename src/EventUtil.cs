/*
 * Returns true while mouse button 0 is held this frame, otherwise false.
 */
using UnityEngine;

public class EventUtil
{
    public static bool mouseDown()
    {
        if(Input.GetMouseButton(0))
            return true;
        return false;
    }
}
