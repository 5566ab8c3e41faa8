using UnityEngine;

/// <summary>
/// A spinner shown while requests are outstanding. Each AddWaiter shows it and counts up, each
/// RemoveWaiter counts down, and it hides when the count reaches zero. Setting removeAllWaiters
/// makes every visible indicator drop its count and hide on the next frame; the next AddWaiter
/// clears the flag.
/// </summary>
public class WaitIndicator : MonoBehaviour {
	public static bool removeAllWaiters = false;

	private int waiters = 0;

	public void AddWaiter() {
		removeAllWaiters = false;
		waiters++;
		gameObject.SetActive(true);
	}

	public void RemoveWaiter() {
		waiters--;
		if (waiters <= 0) {
			waiters = 0;
			gameObject.SetActive(false);
		}
	}

	void Update() {
		if (removeAllWaiters) {
			waiters = 0;
			gameObject.SetActive(false);
		}
	}
}
