/*
 * Invokes action on every frame the object sits more than one unit, on either axis, from its Start
 * position; the reference point is set only in Start.
 */
using UnityEngine;
using UnityEngine.Events;

public class ScrollListener : MonoBehaviour
{
    private float lastX;
    private float lastY;
    public UnityEvent action;

    void Start()
    {
        lastX = transform.position.x;
        lastY = transform.position.y;
    }

    void Update()
    {
        float changeX = Mathf.Abs(transform.position.x - lastX);
        float changeY = Mathf.Abs(transform.position.y - lastY);

        if (changeX > 1 || changeY > 1)
            action.Invoke();
    }
}
