/*
 * Slides groups of UI elements between an off-screen and an on-screen offset along one axis. Each
 * Item holds both end states with their delays, eases and completion actions, and advances its own
 * tween in Update. The outer helper starts or snaps all items at once and can hold back every
 * item's Update for a group delay, so one group's move can wait for another's total duration.
 * Update on the helper must run each frame for anything to move.
 */
using System;
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;

public sealed class XUIElementTransitionHelper
{
   public enum Orientation { None, Horizontal, Vertical }


   public sealed class Item
   {
      enum TransType { None, OffScreen, OnScreen }

      /// <summary>
      /// One end state: target offset, wait before moving, action run after arriving, and the
      /// easing used to get there.
      /// </summary>
      class StateData
      {
         public float offset;
         public float delay;
         public Action action;
         public EaseValue animation;
      }

      UIElement uiRoot;
      Orientation orientation;
      float duration = 1;
      StateData stateOff = new StateData();
      StateData stateOn = new StateData();
      /// <summary>
      /// Called each frame of a tween with progress where 1 means fully on screen, in both
      /// directions.
      /// </summary>
      Action<float> actionTransition;

      TransType transitionType;
      float transitionStartOffset;
      float transitionTimer;
      EaseValue transitionAnim;

      /// <summary>
      /// Completion action saved when a tween ends and run at the start of the next Update.
      /// </summary>
      Action queuedAction;


      public Item(UIElement uiRoot, Orientation orientation, float duration, float offsetOff, float delayOff, Action actionOff, float offsetOn, float delayOn, Action actionOn, Action<float> actionTransition = null)
      {
         this.uiRoot = uiRoot;
         this.orientation = orientation;
         this.duration = duration;
         this.actionTransition = actionTransition;

         this.transitionType = TransType.None;
         this.SetOffScreen( offsetOff, delayOff, actionOff );
         this.SetOnScreen( offsetOn, delayOn, actionOn );
      }


      public void SetOffScreen(float offset, float delay, Action onEnd)
      {
         this.stateOff.offset = offset;
         this.stateOff.delay = delay;
         this.stateOff.action = onEnd;
         // Leaving uses CircEaseIn, while the full SetOnScreen uses CircEaseOut for arriving.
         this.stateOff.animation = new EaseValue( EasingFunctions.EaseType.CircEaseIn );
      }


      /// <summary>
      /// Changes only the target; the delay, action and easing set earlier stay.
      /// </summary>
      public void SetOnScreen(float offset)
      {
         this.stateOn.offset = offset;
      }
      public void SetOnScreen(float offset, float delay, Action onEnd)
      {
         this.stateOn.offset = offset;
         this.stateOn.delay = delay;
         this.stateOn.action = onEnd;
         this.stateOn.animation = new EaseValue( EasingFunctions.EaseType.CircEaseOut );
      }


      /// <summary>
      /// Example: duration 1 with a 0.5 delay gives 1.5 seconds.
      /// </summary>
      public float GetDurationOffScreen()
      {
         return this.duration + this.stateOff.delay;
      }
      public float GetDurationOnScreen()
      {
         return this.duration + this.stateOn.delay;
      }
      public bool GetTransitionIsActive()
      {
         return this.transitionType != TransType.None;
      }


      /// <summary>
      /// Snaps to the end offset and cancels any running tween without queuing its action.
      /// </summary>
      public void SetOffScreen()
      {
         this.transitionType = TransType.None;
         this.SetOffset( this.stateOff.offset );
      }
      public void SetOnScreen()
      {
         this.transitionType = TransType.None;
         this.SetOffset( this.stateOn.offset );
      }


      public void TransitionOffScreen()
      {
         this.transitionAnim = this.stateOff.animation;
         // Starting the timer at minus the delay makes the item wait that long before moving; the
         // start offset is read now, so a tween begun mid-way continues from where the element is.
         this.transitionTimer = -this.stateOff.delay;
         this.transitionStartOffset = this.GetOffset();
         this.transitionType = TransType.OffScreen;
      }
      public void TransitionOnScreen()
      {
         this.transitionAnim = this.stateOn.animation;
         this.transitionTimer = -this.stateOn.delay;
         this.transitionStartOffset = this.GetOffset();
         this.transitionType = TransType.OnScreen;
      }



      public void Update()
      {
         if (this.queuedAction != null)
         {
            // Cleared before the call so the action runs once.
            Action queuedActionRef = this.queuedAction;
            this.queuedAction = null;
            queuedActionRef();
         }

         if (this.transitionType != TransType.None)
         {
            this.transitionTimer += Time.deltaTime;
            if (this.transitionTimer >= 0)
            {
               bool override_transitionTimer = false;
               // The last frame clamps to duration, giving exactly the target offset before the
               // action is queued.
               if (this.transitionTimer > this.duration)
               {
                  this.transitionTimer = this.duration;
                  override_transitionTimer = true;
               }
               

               // Eases a 0 to 1 fraction that is then lerped from the start offset to the target.
               // Example: duration 1, on-screen delay 0.5; 0.7 seconds after TransitionOnScreen
               // the timer reads 0.2, so the fraction is the ease curve at 0.2 of the duration.
               float newOffset = this.transitionAnim.Calculate( this.transitionTimer, 0, 1, this.duration );
               switch (this.transitionType)
               {
                  case TransType.OffScreen:
                     newOffset = Mathf.Lerp( this.transitionStartOffset, this.stateOff.offset, newOffset );
                     break;
                  case TransType.OnScreen:
                     newOffset = Mathf.Lerp( this.transitionStartOffset, this.stateOn.offset, newOffset );
                     break;
               }

               this.SetOffset( newOffset );

               if (this.actionTransition != null)
               {
                  float percentThrough = this.transitionTimer / this.duration;
                  switch (this.transitionType)
                  {
                     case TransType.OffScreen:
                        this.actionTransition( 1 - percentThrough );
                        break;
                     case TransType.OnScreen:
                        this.actionTransition( percentThrough );
                        break;
                  }

               }

               if (override_transitionTimer)
               {
                  // Queue OnEnd event if in time
                  switch (this.transitionType)
                  {
                     case TransType.OffScreen:
                        this.queuedAction = this.stateOff.action;
                        break;
                     case TransType.OnScreen:
                        this.queuedAction = this.stateOn.action;
                        break;
                  }

                  this.transitionType = TransType.None;
               }
            }
         }
      }


      /// <summary>
      /// With Orientation.None the offset reads as 0 and SetOffset changes nothing.
      /// </summary>
      private float GetOffset()
      {
         switch (this.orientation)
         {
            case Orientation.Horizontal:
               return this.uiRoot.Offset.x;
            case Orientation.Vertical:
               return this.uiRoot.Offset.y;
         }

         return 0;
      } 

      private void SetOffset(float value)
      {
         switch (this.orientation)
         {
            case Orientation.Horizontal:
               this.uiRoot.Offset = new Vector2( value, this.uiRoot.Offset.y );
               break;
            case Orientation.Vertical:
               this.uiRoot.Offset = new Vector2( this.uiRoot.Offset.x, value );
               break;
         }
      }
   }


   /// <summary>
   /// Group delay counted down in Update before any item updates, separate from each item's own
   /// delay.
   /// </summary>
   private float delay = 0;
   private List<Item> itemList = new List<Item>(); 


   public void Add(Item newItem)
   {
      this.itemList.Add( newItem );
   }


   /// <summary>
   /// Longest item duration including its delay, or 0 with no items.
   /// </summary>
   public float GetDurationOffScreen()
   {
      float maxDuration = 0;

      foreach (Item item in this.itemList)
      {
         maxDuration = Mathf.Max( maxDuration, item.GetDurationOffScreen() );
      }

      return maxDuration;
   }
   public float GetDurationOnScreen()
   {
      float maxDuration = 0;

      foreach (Item item in this.itemList)
      {
         maxDuration = Mathf.Max( maxDuration, item.GetDurationOnScreen() );
      }

      return maxDuration;
   }
   public bool GetTransitionIsActive()
   {
      foreach (Item item in this.itemList)
      {
         if (item.GetTransitionIsActive())
         {
            return true;
         }
      }

      return false;
   }


   /// <summary>
   /// Resets the group delay and snaps every item, cancelling tweens.
   /// </summary>
   public void SetOffScreen()
   {
      this.delay = 0;
      foreach (Item item in this.itemList)
      {
         item.SetOffScreen();
      }
   }
   public void SetOnScreen()
   {
      this.delay = 0;
      foreach (Item item in this.itemList)
      {
         item.SetOnScreen();
      }
   }


   /// <summary>
   /// Manually tween helper items off screen, can wait for a previous helper's duration before doing so.
   /// </summary>
   public void TransitionOffScreen(float delay = 0)
   {
      // Items capture their start offsets and delays now; the group delay only holds back their
      // updates.
      this.delay = delay;
      foreach (Item item in this.itemList)
      {
         item.TransitionOffScreen();
      }
   }
   public void TransitionOffScreen(XUIElementTransitionHelper waitFor)
   {
      // Waits for the other helper's on-screen duration, so this group leaves after that one has
      // arrived; TransitionOnScreen below pairs with the other's off-screen duration.
      this.TransitionOffScreen( ( waitFor != null ? waitFor.GetDurationOnScreen() : 0f ) );
   }


   /// <summary>
   /// Manually tween helper items on screen, can wait for a previous helper's duration before doing so.
   /// </summary>
   public void TransitionOnScreen(float delay = 0)
   {
      this.delay = delay;
      foreach (Item item in this.itemList)
      {
         item.TransitionOnScreen();
      }
   }
   public void TransitionOnScreen(XUIElementTransitionHelper waitFor)
   {
      this.TransitionOnScreen( ( waitFor != null ? waitFor.GetDurationOffScreen() : 0f ) );
   }


   /// <summary>
   /// Called on UIElement.Update, used to update automatic transitions (if enabled).
   /// </summary>
   public void Update()
   {
      // While the group delay runs, items neither move nor run queued actions; the frame that
      // drops it to zero or below still returns, so items start on the next frame.
      if ( this.delay > 0 )
      {
         this.delay -= Time.deltaTime;
         return;
      }

      foreach (Item item in this.itemList)
      {
         item.Update();
      }
   }
}
