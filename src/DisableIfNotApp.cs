/*
 * Deactivates its GameObject at Start unless Application.identifier equals requiredAppID exactly.
 */
using UnityEngine;

public class DisableIfNotApp : MonoBehaviour
{
    public string requiredAppID;

    void Start()
    {
        if (!Application.identifier.Equals(requiredAppID))
            gameObject.SetActive(false);
    }
}
