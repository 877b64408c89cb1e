/*
 * Listens to Prime31 TwitterManager events while enabled and writes their results into
 * ZALVATIATwitterManager's static flags. isInitialized is set on init, and isLoggingIn is cleared
 * on login success or failure. After a post request, it shows a localized success or failure
 * dialog. Most events also close the invite wait spinner, but only when MenuMode_Invite has asked
 * for that.
 */
using UnityEngine;


public class ZALVATIATwitterEventListener : MonoBehaviour
{
    private void DismissSpinner()
    {
        // The flag is cleared after dismissing, so only the first event that arrives here closes
        // the wait dialog. Later calls do nothing until the flag is set again.
        if (MenuMode_Invite.dismissInviteSpinnerOnTimeout)
        {
            UIHelper.DismissServerWaitDialog();

            MenuMode_Invite.dismissInviteSpinnerOnTimeout = false;
        }
    }

    /// <summary>
    /// Each subscription here is removed in OnDisable with the same method, so a disabled listener
    /// stops receiving plugin events.
    /// </summary>
    private void OnEnable()
    {
        Prime31.TwitterManager.twitterInitializedEvent += twitterInitializedEvent;
        Prime31.TwitterManager.loginSucceededEvent += loginSucceeded;
        Prime31.TwitterManager.loginFailedEvent += loginFailed;

        Prime31.TwitterManager.requestDidFinishEvent += requestDidFinishEvent;
        Prime31.TwitterManager.requestDidFailEvent += requestDidFailEvent;

        Prime31.TwitterManager.tweetSheetCompletedEvent += tweetSheetCompletedEvent;
    }

    private void OnDisable()
    {
        Prime31.TwitterManager.twitterInitializedEvent -= twitterInitializedEvent;
        Prime31.TwitterManager.loginSucceededEvent -= loginSucceeded;
        Prime31.TwitterManager.loginFailedEvent -= loginFailed;

        Prime31.TwitterManager.requestDidFinishEvent -= requestDidFinishEvent;
        Prime31.TwitterManager.requestDidFailEvent -= requestDidFailEvent;

        Prime31.TwitterManager.tweetSheetCompletedEvent -= tweetSheetCompletedEvent;
    }


    void twitterInitializedEvent()
    {
        Debug.Log("twitterInitializedEvent");
        ZALVATIATwitterManager.isInitialized = true;
    }


    /// <summary>
    /// Clearing isLoggingIn is what releases the wait loop in ZALVATIATwitterManager.Login().
    /// </summary>
    void loginSucceeded( string username )
    {
        DismissSpinner();

        ZALVATIATwitterManager.isLoggingIn = false;
    }


    void loginFailed( string error )
    {
        DismissSpinner();

        // Failure also clears the flag, so the login wait ends either way. Login then reads the
        // real state from the plugin.
        ZALVATIATwitterManager.isLoggingIn = false;
    }


    void requestDidFailEvent( string error )
    {
        ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
        if (dialog != null)
        {
            dialog.SetActionHandler(null, true);
            dialog.SetCloseHandler(null, true);

            dialog.InvokeDialog(TextManager.Msg("INVITE_Send_Twitter_PostFailure_Title"), TextManager.Msg("INVITE_Send_Twitter_PostFailure_Desc"),
                                TextManager.Msg("INVITE_Send_Twitter_PostFailure_ButtonText"), null, Layers.User_UIBluescreen);
        }

        // Here the spinner is dismissed after the failure dialog is raised. On success it is
        // dismissed before the dialog.
        DismissSpinner();
    }


    void requestDidFinishEvent( object result )
    {
        // A null result does nothing at all: no dialog appears and the spinner is not dismissed by
        // this event.
        if (result != null)
        {
            Prime31.Utils.logObject(result);

            DismissSpinner();

            ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
            if (dialog != null)
            {
                dialog.SetActionHandler(null, true);
                dialog.SetCloseHandler(null, true);

                dialog.InvokeDialog(TextManager.Msg("INVITE_Send_Twitter_PostSuccess_Title"), TextManager.Msg("INVITE_Send_Twitter_PostSuccess_Desc"),
                                    TextManager.Msg("INVITE_Send_Twitter_PostSuccess_ButtonText"), null, Layers.User_UIBluescreen);
            }
        }
    }


    void tweetSheetCompletedEvent( bool didSucceed )
    {
        // Whether the sheet succeeded or not, only the spinner is dismissed. No dialog is shown.
        DismissSpinner();
    }
}
