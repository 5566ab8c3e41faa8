/*
 * Sends one Message to a server over TCP on a background thread and hands the reply to a callback
 * on the main thread. SendMessage creates a host object, fills its fields and starts
 * SendAndReceive, which tries up to three servers and stores either a response Message or a
 * failure flag. Update, run each frame, polls those fields, calls the matching callback and
 * destroys the host object. The request goes out as a 4-byte big-endian length followed by the
 * payload. The reply is the byte 'c', a 4-byte big-endian size, then that many bytes.
 */
using System;
using System.IO;
using UnityEngine;
using System.Threading;
using System.Net.Sockets;

public class NetworkRequest : MonoBehaviour
  {
  private ErrorCallback errorCallbackOnNoConnected;
  private PostCallback postCallback;
  private string server;
  private string args;
  private string postResponse;
  
  private MessageCallback messageCallback;
  private int port;
  private Message messageArgs;
  private Message messageResponse;
  
  private string url;
  
  /// <summary>
  /// Set by the worker thread after every attempt fails, and read in Update.
  /// </summary>
  private bool connectionFailed;
  
  private void Update ()
    {
    if (connectionFailed)
      {
      Util.Log ("CONNECTION FAILED");
      if (errorCallbackOnNoConnected != null)
        errorCallbackOnNoConnected ();
      Destroy (gameObject);
      }
    else if (postResponse != null)
      {
      // The callback runs only while the host object is active, but the object is destroyed either
      // way.
      if (gameObject.active)
        postCallback (postResponse);
      Destroy (gameObject);
      }
    else if (messageResponse != null)
      {
      if (gameObject.active)
        messageCallback (messageResponse);
      Destroy (gameObject);
      }
    }
  
  public void SendAndReceive ()
    {
    connectionFailed = false;
    messageResponse = null;
    
    // Each failed attempt marks its server bad and switches to another server chosen by
    // NetworkTools before the next try.
    for (int i = 0; i < 3; i++)
      {
      Util.Log ("NETWORK REQUEST: #" + server + "#");
      
      TcpClient client = null;
      NetworkStream stream = null;
      
      try
        {
        client = new TcpClient (server, port);
        byte [] array = messageArgs.returnBytes ();
        
        stream = client.GetStream ();
        
        byte[] messageSizeBytes = new byte [4];
        messageSizeBytes [0] = (byte)((array.Length >> 24) & 0xFF);
        messageSizeBytes [1] = (byte)((array.Length >> 16) & 0xFF);
        messageSizeBytes [2] = (byte)((array.Length >> 8) & 0xFF);
        messageSizeBytes [3] = (byte)(array.Length & 0xFF);
        
        stream.Write (messageSizeBytes, 0, messageSizeBytes.Length);
        stream.Write (array, 0, array.Length);
        
        Byte[] statusBytes = new Byte[5]; 
        int bytesRead = 0; 
        // Read may return fewer bytes than asked for, so this loops until all 5 header bytes
        // arrive. A result of 0 or less means the peer closed the connection.
        while (bytesRead < 5) 
          {
          int read = stream.Read (statusBytes, bytesRead, 5 - bytesRead);
          if (read <= 0)
            throw new Exception ("CONNECTION CLOSED");
          bytesRead += read;
          }
        // read header indicating size of message to follow
        
        if (statusBytes [0] != 'c')
          throw new Exception ("INVALID STATUS RECEIVED");
        
        int value3 = statusBytes [1];
        if (value3 < 0)
          value3 += 256;
        
        int value2 = statusBytes [2];
        if (value2 < 0)
          value2 += 256;
        
        int value1 = statusBytes [3];
        if (value1 < 0)
          value1 += 256;
        
        int value0 = statusBytes [4];
        if (value0 < 0)
          value0 += 256;
        
        // E.g. header bytes 'c', 0, 0, 1, 0 give a size of 256. A first size byte of 128 or more
        // makes the sum negative.
        int size = (value3 << 24) + (value2 << 16) + (value1 << 8) + value0;
        
        if (size < 0)
          throw new Exception ("INVALID MESSAGE SIZE");
        
        // grow the message as data actually arrives instead of trusting the header up front
        MemoryStream messageStream = new MemoryStream ();
        // Each chunk is at most 64 KiB, and the body grows only as bytes actually arrive.
        Byte[] chunk = new Byte [Math.Min (size, 65536)];
        bytesRead = 0; 
        while (bytesRead < size) 
          {
          int read = stream.Read (chunk, 0, Math.Min (chunk.Length, size - bytesRead));
          if (read <= 0)
            throw new Exception ("CONNECTION CLOSED");
          messageStream.Write (chunk, 0, read);
          bytesRead += read;
          }
        messageResponse = new Message (messageStream.ToArray ());
        }
      catch (Exception e)
        {
        Util.Log ("SEND MESSAGE EXCEPTION: " + e);
        NetworkTools.markServerAsBad (server);
        Util.Log ("SendMessage0 1");
        }
      
      try
        {
        if (stream != null)
          stream.Close ();
        }
      catch (Exception e)
        {
        Util.Log ("ERROR CLOSING STREAM: " + e);
        }
      Util.Log ("SendMessage0 2");
      
      try
        {
        if (client != null)
          client.Close ();
        }
      catch (Exception e)
        {
        Util.Log ("ERROR CLOSING CLIENT: " + e);
        }

      Util.Log ("SendMessage0 3");
      
      // Any response ends the retries; the stream and client for this attempt are already closed.
      if (messageResponse != null)
        return;

      Util.Log ("SendMessage0 4");
      
      server = NetworkTools.returnRandomServer ();

      Util.Log ("SendMessage0 5");
      }
    
    connectionFailed = true;
    }
  
  public static void SendMessage (MessageCallback messageCallback, ErrorCallback errorCallbackOnNoConnected, Message args, int port)
    {
    Util.Log ("NetworkRequest.SendMessage");

    string server = NetworkTools.returnRandomServer ();    
    // The host object is named after the first server picked.
    NetworkRequest networkRequest = (NetworkRequest)new GameObject (server).AddComponent (typeof(NetworkRequest));
    networkRequest.messageCallback = messageCallback;
    networkRequest.errorCallbackOnNoConnected = errorCallbackOnNoConnected;
    networkRequest.server = server;
    networkRequest.messageArgs = args;
    networkRequest.port = port;
    // The worker thread writes the result fields that Update reads on the main thread.
    Thread messageRunner = new Thread (networkRequest.SendAndReceive);
    messageRunner.Start ();
    }
  }
