using UnityEngine;
using UnityEngine.UI;

public class InputAbsorber : MonoBehaviour
{
    public static bool inputAbsorbed = false;

    // clicks do not propagate to objects behind it
    void Update() 
    {
        if (EventUtil.mouseDown())
        {
            // OR-ed so any absorber can set it; OneFingerGestures clears it.
            inputAbsorbed |= RectUtil.ContainsWorldPoint(gameObject, Input.mousePosition);
        }
    }
}
