/*
 * Runs a queue of CustomAnimation steps one frame at a time and holds the sprites those steps swap
 * in by name. Each frame the front step advances. While the step just processed is async, the next
 * step also advances, so an async step runs alongside the steps after it. A step is removed once
 * ProcessNextFrame reports it done, and a lock guards the queue.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CustomAnimator : MonoBehaviour
  {
  public List <Sprite> spriteBox = new List <Sprite> ();
  public Sprite GetSprite (int index)
    {
    if (index >= 0 && index < spriteBox.Count)
      return spriteBox [index];
    return null;
    }
  
  /// <summary>
  /// Returns the first sprite with exactly that name, or null if none matches.
  /// </summary>
  public Sprite GetSprite (string spriteName)
    {
    for (int a = 0; a < spriteBox.Count; a++)
      {
      Sprite sprite = spriteBox [a];
      if (sprite.name == spriteName)
        return sprite;
      }
    return null;
    }

  private object animationsLock = new object ();
  private List <CustomAnimation> animations = new List<CustomAnimation> ();

  public void AddAnimation (CustomAnimation animation)
    {
    animation.animator = this;
    // Pairs with the count-down in ProcessNextFrame: e.g. 3 becomes 2, so the step is skipped once
    // and runs on the second Update.
    if (animation.idleFrames != 0)
      animation.idleFrames --;
    lock (animationsLock)
      animations.Add (animation);
    }
  
  private void Update ()
    {
    lock (animationsLock)
      {
      if (animations.Count > 0)
        {
        bool loopAndProcessNextAnimation = true;
        int animationIndex = 0;
        while (loopAndProcessNextAnimation)
          {
          loopAndProcessNextAnimation = false;
        
          if (animationIndex < animations.Count)
            {
            CustomAnimation animation = animations [animationIndex];
          
            if (animation.ProcessNextFrame ())
              {
              animations.RemoveAt (animationIndex);
              // Stepping back keeps the index on the next step, which moves into this slot, once
              // the async check moves the index forward.
              animationIndex --;
              }
            
            // A finished step that is not async still stops the loop, so the next step begins on
            // the following frame.
            if (animation.async)
              {
              loopAndProcessNextAnimation = true;
              animationIndex ++;
              }
            }
          }
        }
      }
    }

  public void AddEndMethod (CustomAnimation.StartEndMethod endMethod)
    {
    CustomAnimation newCustomAnimation = new CustomAnimation (0);
    newCustomAnimation.endMethod = endMethod;
    AddAnimation (newCustomAnimation);
    }
  
  public void AddEndMethod (CustomAnimation.StartEndMethod endMethod, string endArg)
    {
    CustomAnimation newCustomAnimation = new CustomAnimation (0);
    newCustomAnimation.endMethod = endMethod;
    newCustomAnimation.endArg = endArg;
    AddAnimation (newCustomAnimation);
    }
  
  public void AddSound (string soundName)
    {
    CustomAnimation newCustomAnimation = new CustomAnimation (soundName);
    AddAnimation (newCustomAnimation);
    }

  public void AddSound (string soundName, int idleFrames)
    {
    if (idleFrames < 0)
      idleFrames = 0;
    CustomAnimation newCustomAnimation = new CustomAnimation (soundName);
    newCustomAnimation.idleFrames = idleFrames;
    newCustomAnimation.async = true;
    AddAnimation (newCustomAnimation);
    }

  public void AddDelay (float durationInSeconds)
    {
    if (durationInSeconds == 0)
      return;
    
    CustomAnimation newCustomAnimation = new CustomAnimation (durationInSeconds);
    AddAnimation (newCustomAnimation);
    }
  }
