/*
 * Forwards Prime31's Android alert button and cancel events to NativeDialog while this component
 * is enabled, subscribing in OnEnable and unsubscribing in OnDisable. The mail and SMS results are
 * only logged.
 */
using UnityEngine;

public class EtceteraEventListener : MonoBehaviour
{
    #region events

    void mailComposerFinished(string result)
    {
        Debug.Log("mailComposerFinished : " + result);
    }
    
    
    void smsComposerFinished(string result)
    {
        Debug.Log("smsComposerFinished : " + result);
    }
    
    /// <summary>
    /// The text is the clicked button's caption, which NativeDialog matches against the stored
    /// captions.
    /// </summary>
    void alertButtonClicked(string text )
    {
		 NativeDialog.OnMessageBoxButton(text);
    }


    void alertCancelled()
    {      
		NativeDialog.OnMessageBoxCancel();
    }

    #endregion
	
	
	void OnEnable()
	{	    			
		Prime31.EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;		
		Prime31.EtceteraAndroidManager.alertCancelledEvent += alertCancelled;		
	}
	
	
	void OnDisable()
	{				
		Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
		Prime31.EtceteraAndroidManager.alertCancelledEvent -= alertCancelled;
	}	
}
