/// <summary>
/// Called on the main thread when a NetworkRequest could not reach any server.
/// </summary>
public delegate void ErrorCallback();
