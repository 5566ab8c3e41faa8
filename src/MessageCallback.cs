/// <summary>
/// Receives the server's reply to a NetworkRequest, on the main thread.
/// </summary>
public delegate void MessageCallback(Message response);
