/*
 * Wraps shared menu UI. It hands out a pool of fader overlays by slot index, attaches or detaches
 * button handlers and sets text by control ID, and shows or hides the server wait dialog and
 * spinner. Fader slots index the menu controller's fader image list. ShowFader reserves a slot and
 * HideFader releases it only when its fade-out finishes, so activeFaderSlots is the state the two
 * share. Missing controls or dialogs make most calls do nothing.
 */
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;

public class UIHelper
{
   /// <summary>
   /// Indices into the fader image list that are checked out, including ones still fading out.
   /// </summary>
   private List<int> activeFaderSlots = new List<int>();
   private static readonly float defaultFaderDuration = 0.5f;

   /// <summary>
   /// Both colours share the same RGB; the dark one has alpha 222 instead of 150, so it is more
   /// opaque.
   /// </summary>
   private static readonly Color colourDefaultFaderImage = new Color32( 22, 12, 4, 150 );

   private static readonly Color colourDarkFaderImage = new Color32( 22, 12, 4, 222 );


   /// <summary>
   /// Returns the first slot whose darkness matches and that is not checked out, or -1 when none is
   /// free or the fader list is missing.
   /// </summary>
   private int FindFreeFaderSlot(bool useDarkFader)
   {
      if (MonoSingleton<MenuController>.Instance.uiCommonElements != null && MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImages != null)
      {
         for (int i = 0; i < MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImages.Count; ++i)
         {
            UIElementContainer.FaderImage faderImage = MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImages[i];
            if (faderImage.isDark == useDarkFader && !activeFaderSlots.Contains( i ))
            {
               return i;
            }
         }
      }

      return -1;
   }


   /// <summary>
   /// Try to 'check out' a fader so that we can use it. Returns the fader slot, or -1 if no fader was found.
   /// Dismiss the fader with HideFader().
   /// </summary>
   public int ShowFader(Layers onLayer, int newFaderZIndex, bool useDarkFader = false)
   {
      int faderSlot = this.FindFreeFaderSlot( useDarkFader );

      if (faderSlot >= 0)
      {
         // The slot is reserved before any fade starts, so a second call in the same frame gets a
         // different slot.
         activeFaderSlots.Add( faderSlot );
         UIElementContainer.FaderImage faderImage = MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImages[faderSlot];
         faderImage.uiBorder.ZIndex = newFaderZIndex;
         faderImage.uiBorder.gameObject.layer = (int)onLayer;
         faderImage.uiBorder.VertexColour = useDarkFader ? colourDarkFaderImage : colourDefaultFaderImage; 
         faderImage.uiBorder.gameObject.SetActive( true );
         // Replaces any completion callback left by an earlier HideFader on this slot, which would
         // otherwise hide the image and free the slot during the fade-in.
         faderImage.fader.OnComplete( null );
         faderImage.fader.BeginFade( EasingFunctions.EaseType.CubicEaseOut, 0f, 1f, defaultFaderDuration );

         ModalBottomStripDialog.DemoteToBehindFader();
      }

      return faderSlot;
   }


   public bool FaderActive()
   {
      return this.activeFaderSlots.Count > 0;
   }


   /// <summary>
   /// Negative slots are ignored, so ShowFader's -1 can be passed straight back. The slot stays in
   /// activeFaderSlots, keeping FaderActive true, until the 0.5 second fade-out completes.
   /// </summary>
   public void HideFader(int faderSlot)
   {
      if (faderSlot >= 0)
      {
         UIElementContainer.FaderImage faderImage = MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImages[faderSlot];
         faderImage.fader.OnComplete( () => {
            faderImage.uiBorder.gameObject.SetActive( false );
            faderImage.fader.RestoreOriginalMaterialColours();
            this.activeFaderSlots.Remove( faderSlot );
         } );
         faderImage.fader.BeginFade( EasingFunctions.EaseType.CubicEaseOut, 1f, 0f, defaultFaderDuration );
      }
   }


   /// <summary>
   /// Does nothing when no UIButton with that ID is found under root; the Remove variants detach
   /// only a delegate equal to the one added.
   /// </summary>
   public static void AddButtonReleaseHandler(GameObject root, string controlID, System.Action<UIControl> buttonHandler)
   {
      UIButton control = Helper.FindInChildren( root, controlID, typeof( UIButton ) ) as UIButton;
      if (control != null)
      {
         control.onReleaseEvent += buttonHandler;
      }
   }

   public static void RemoveButtonReleaseHandler(GameObject root, string controlID, System.Action<UIControl> buttonHandler)
   {
      UIButton control = Helper.FindInChildren( root, controlID, typeof( UIButton ) ) as UIButton;
      if (control != null)
      {
         control.onReleaseEvent -= buttonHandler;
      }
   }


   public static void AddButtonClickHandler(GameObject root, string controlID, System.Action<UIControl> buttonHandler)
   {
      UIButton control = Helper.FindInChildren( root, controlID, typeof( UIButton ) ) as UIButton;
      if (control != null)
      {
         control.onClickEvent += buttonHandler;
      }
   }

   public static void RemoveButtonClickHandler(GameObject root, string controlID, System.Action<UIControl> buttonHandler)
   {
      UIButton control = Helper.FindInChildren( root, controlID, typeof( UIButton ) ) as UIButton;
      if (control != null)
      {
         control.onClickEvent -= buttonHandler;
      }
   }


   public static void AddButtonLeaveHandler(GameObject root, string controlID, System.Action<UIControl> buttonHandler)
   {
      UIButton control = Helper.FindInChildren( root, controlID, typeof( UIButton ) ) as UIButton;
      if (control != null)
      {
         control.onLeaveEvent += buttonHandler;
      }
   }

   public static void RemoveButtonLeaveHandler(GameObject root, string controlID, System.Action<UIControl> buttonHandler)
   {
      UIButton control = Helper.FindInChildren( root, controlID, typeof( UIButton ) ) as UIButton;
      if (control != null)
      {
         control.onLeaveEvent -= buttonHandler;
      }
   }

   public static void ResetButtonEventsAll(GameObject root, string controlID)
   {
      UIButton control = Helper.FindInChildren( root, controlID, typeof( UIButton ) ) as UIButton;
      if (control != null)
      {
         control.ResetAllEvents();
      }
   }


   public static void SetTextBlockText(GameObject root, string controlID, string text)
   {
      UITextBlock control = Helper.FindInChildren( root, controlID, typeof( UITextBlock ) ) as UITextBlock;
      if (control != null)
      {
         control.Text = text;
      }
   }

   private static GameObject GetWaitDialogGo()
   {
      if (MonoSingleton<MenuController>.Instance != null &&
          MonoSingleton<MenuController>.Instance.uiCommonElements != null &&
          MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_waitDialog != null &&
          MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_waitDialog.gameObject != null)
      {
         return MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_waitDialog.gameObject;
      }

      return null;
   }

   public static void SetWaitDialogBoxVisibility(bool makeVisible)
   {
      GameObject go = GetWaitDialogGo();
      // Unity's object test is also false for a destroyed object.
      if (go)
      {
         // Toggles only the Border:Wait child; the dialog root stays as Show or Dismiss left it.
         GameObject gx = Helper.FindInChildren( go, "Border:Wait" );
         if (gx)
         {
            gx.SetActive( makeVisible );
         }
      }
   }

   // Returns true if the wait box is displayed in the scene.
   public static bool WaitDialogIsActive()
   {
      GameObject go = GetWaitDialogGo();
      if (go)
      {
         GameObject gx = Helper.FindInChildren( go, "Border:Wait" );
         // activeInHierarchy is false whenever the dialog root is inactive, so this is true only
         // if both root and border are on.
         return gx.activeInHierarchy;
      }

      return false;
   }

   /// <summary>
   /// The dialog root is activated before ForceUpdate and ShowSpinner are called; the delay, -1 by
   /// default, is passed through to ShowSpinner unchanged.
   /// </summary>
   public static void ShowServerWaitDialog(float visibilityDelaySecs = -1.0f)
   {
      GameObject go = GetWaitDialogGo();
      if (go)
      {
         go.SetActive( true );

         MenuMode_Helpers.ForceUpdate( go );

         MonoSingleton<MenuController>.Instance.ShowSpinner( true, visibilityDelaySecs );
      }
   }

   public static void DismissServerWaitDialog()
   {
      GameObject go = GetWaitDialogGo();
      if (go)
      {
         go.SetActive( false );

         MonoSingleton<MenuController>.Instance.ShowSpinner( false );
      }
   }
}
