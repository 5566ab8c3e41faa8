/// <summary>
/// Receives a text reply (NetworkRequest.postResponse) on the main thread.
/// </summary>
public delegate void PostCallback(string response);
