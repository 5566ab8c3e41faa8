/*
 * Chooses which server address to contact. It keeps the last choice until that server is marked
 * bad, then picks at random among the servers not marked bad.
 */
using System;
using UnityEngine;
using System.Net.Sockets;

public class NetworkTools
  {
  public static string[] servers = new string[] {"203.0.113.66", "203.0.113.67", "203.0.113.68", "203.0.113.69", "203.0.113.70"};
  
  private static int lastServerIndexUsed = -1;
  private static bool[] badServers = new bool[servers.Length];

  public static string returnRandomServer ()
    {
    // Reuses the previous choice, so bad marks matter only once the current server fails.
    if (lastServerIndexUsed != -1)
      return servers [lastServerIndexUsed];
      
    //reset the badServers list if it is unusable
    int badServerCount = 0;
    for (int a = 0; a < badServers.Length; a++)
      {
      if (badServers [a])
        badServerCount ++;
      }
    
    // When every server is marked bad, all marks are cleared so the random pick below can end.
    if (badServerCount == badServers.Length)
      {
      for (int a = 0; a < badServers.Length; a++)
        badServers [a] = false;
      }

    int randomServerIndex;
    do
      {
      randomServerIndex = (int)(badServers.Length * CryptoUtil.random ());
      }
    while (badServers [randomServerIndex]);
    
    lastServerIndexUsed = randomServerIndex;
    return servers [randomServerIndex];
    }

  public static void markServerAsBad (string ip)
    {
    int badServerIndex = -1;
    for (int a = 0; a < servers.Length; a++)
      {
      if (ip.Equals (servers [a]))
        badServerIndex = a;
      }

    if (badServerIndex != -1)
      {
      // Clearing the kept choice makes the next call pick anew.
      if (badServerIndex == lastServerIndexUsed)
        lastServerIndexUsed = -1;
      badServers [badServerIndex] = true;
      }
    }
  }
