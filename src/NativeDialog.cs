/*
 * Shows one Android alert at a time through Prime31's EtceteraAndroid and routes the user's answer
 * back to a caller-supplied handler. MessageBox1 and MessageBox2 fill in empty captions and null
 * handlers, then call MessageBox3. MessageBox3 replaces all stored handlers before the alert is
 * shown. When the listener reports a press, the pressed text is matched against the remembered
 * captions to pick the handler. A cancel falls back to one of the captions. Handlers are cleared
 * before they run, so each dialog is answered at most once.
 */
using System.Collections.Generic;

public static class NativeDialog
{
    public enum IconType
    {
        Alert = 0,
        Info,
        Email,
        Dialer,
        Map,
        Star,
    }

    // The button a message box's caller is told was pressed.
    public enum ButtonID
    {
        No = 1,
        Yes = 2,
    }

	/// <summary>
	/// These are the captions of the most recent dialog and are not cleared after a press.
	/// OnMessageBoxButton compares pressed text against them, and OnMessageBoxCancel chooses a
	/// handler by which of them are non-empty.
	/// </summary>
	private static string m_negCaption;
    private static string m_posCaption = null;
    private static string m_ntlCaption;


    /// <summary>
    /// Each event holds at most one handler, because MessageBox3 resets all three before adding new
    /// ones.
    /// </summary>
    private static event System.Action<string> msgBox_positiveButtonHandler;
    private static event System.Action<string> msgBox_neutralButtonHandler;
    private static event System.Action<string> msgBox_negativeButtonHandler;

    public static void MessageBox1(string id, string title, string msg,
                                   IconType icon,
                                   string posCaption,
                                   System.Action<string> posHandler)
    {
        // The neutral and negative captions are empty, so only one button is shown, and a cancel
        // falls through to the positive handler.
        MessageBox3(id, title, msg, icon, posCaption, string.Empty, string.Empty, posHandler, null, null);
    }

    public static void MessageBox2(string id, string title, string msg,
                                   IconType icon,
                                   string posCaption, string negCaption,
                                   System.Action<string> posHandler, System.Action<string> negHandler)
    {
        // Example: with "OK" and "Cancel", a press reported as "Cancel" runs negHandler("Cancel").
        // A cancel also runs negHandler, because the neutral caption is empty.
        MessageBox3(id, title, msg, icon, posCaption, string.Empty, negCaption, posHandler, null, negHandler);
    }

    public static void MessageBox3(string id, string title, string msg,
                                   IconType icon,
                                   string posCaption,
                                   string ntlCaption,
                                   string negCaption,
                                   System.Action<string> posHandler,
                                   System.Action<string> ntlHandler,
                                   System.Action<string> negHandler)
    {
        // temp: adding these handlers to the list for later call
        ResetMessageBoxButtonHandlers();
        // Resetting first drops any unanswered handlers from an earlier dialog. Adding a null
        // handler leaves the event null, so that button runs nothing.
        msgBox_positiveButtonHandler += posHandler;
        msgBox_neutralButtonHandler += ntlHandler;
        msgBox_negativeButtonHandler += negHandler;

        // call before handlers are called
        CreateMessageBox(id, title, msg, icon, posCaption, ntlCaption, negCaption);
    }

    private static void ResetMessageBoxButtonHandlers()
    {
        msgBox_positiveButtonHandler = null;
        msgBox_neutralButtonHandler = null;
        msgBox_negativeButtonHandler = null;
    }

    /// <summary>
    /// message box button.
    /// </summary>
    /// <param name="id"> button identifier. See also MessageBox3().</param>
    public static void OnMessageBoxButtonPositive(string id)
    {
        // The handler is copied before the reset nulls the field. Because it is invoked after the
        // reset, the handler can open a new dialog through MessageBox3 without its new handlers
        // being wiped.
        System.Action<string> handler = msgBox_positiveButtonHandler;

        // Handlers run at most once; they are cleared on any button, so a second event does
        // nothing.
        ResetMessageBoxButtonHandlers();

        if (handler != null)
        {
            handler(id);
        }
    }

    /// <summary>
    /// message box button.
    /// </summary>
    /// <param name="id"> button identifier. See also MessageBox3().</param>
    public static void OnMessageBoxButtonNeutral(string id)
    {
        // This follows the same copy, reset and invoke order as the positive path.
        System.Action<string> handler = msgBox_neutralButtonHandler;

        ResetMessageBoxButtonHandlers();

        if (handler != null)
        {
            handler(id);
        }
    }

    /// <summary>
    /// message box button.
    /// </summary>
    /// <param name="id"> button identifier. See also MessageBox3().</param>
    public static void OnMessageBoxButtonNegative(string id)
    {
        System.Action<string> handler = msgBox_negativeButtonHandler;

        ResetMessageBoxButtonHandlers();

        if (handler != null)
        {
            handler(id);
        }
    }

    private static void CreateMessageBox(string id, string title, string msg,
                                         IconType icon,
                                         string posCaption,
                                         string ntlCaption,
                                         string negCaption)
    {
        Prime31_CreateMessageBox(id, title, msg, icon, posCaption, ntlCaption, negCaption);
    }

    private static void Prime31_CreateMessageBox(string id, string title, string msg,
                                                 IconType icon,
                                                 string posCaption,
                                                 string ntlCaption,
                                                 string negCaption)
    {
        List<string> captionList = new List<string>();

        // The test is against string.Empty, so a null caption is still added here, while the
        // string.IsNullOrEmpty check below treats null as absent.
        if (posCaption != string.Empty)
        {
            captionList.Add(posCaption);
        }
        m_posCaption = posCaption;

        if (ntlCaption != string.Empty)
        {
            captionList.Add(ntlCaption);
        }
        m_ntlCaption = ntlCaption;

        if (negCaption != string.Empty)
        {
            captionList.Add(negCaption);
        }
        m_negCaption = negCaption;

        string[] btnToDraw = captionList.ToArray();

        // The alert has two buttons when a negative caption exists, and otherwise only the
        // positive one. ntlCaption is not passed to showAlert.
        if (!string.IsNullOrEmpty(negCaption))
        {
            Prime31.EtceteraAndroid.showAlert(title, msg, posCaption, negCaption);
        }
        else
        {
            Prime31.EtceteraAndroid.showAlert(title, msg, posCaption);
        }
    }


    /// <summary>
    /// If the text matches none of the stored captions, nothing runs.
    /// </summary>
    public static void OnMessageBoxButton(string id)
    {
        // Only the first caption that matches is run, so a dialog opened by its handler is not
        // answered by the same press.
        if (id == m_posCaption)
        {
            OnMessageBoxButtonPositive(id);
        }
        else if (id == m_ntlCaption)
        {
            OnMessageBoxButtonNeutral(id);
        }
        else if (id == m_negCaption)
        {
            OnMessageBoxButtonNegative(id);
        }
    }
    public static void OnMessageBoxCancel()
    {
        UnityEngine.Debug.Log("OnMessageBoxCancel");
        // Captions are tried in the order neutral, negative, positive, and the first non-empty one
        // is passed as id. For MessageBox1 with "OK", the positive handler runs with "OK".
        if (!string.IsNullOrEmpty(m_ntlCaption))
        {
            OnMessageBoxButtonNeutral(m_ntlCaption);
            UnityEngine.Debug.Log("OnMessageBoxCancel: m_ntlCaption");
        }
        else if (!string.IsNullOrEmpty(m_negCaption))
        {
            OnMessageBoxButtonNegative(m_negCaption);
            UnityEngine.Debug.Log("OnMessageBoxCancel: m_negCaption");
        }
        else if (!string.IsNullOrEmpty(m_posCaption))
        {
            OnMessageBoxButtonPositive(m_posCaption);
            UnityEngine.Debug.Log("OnMessageBoxCancel: m_posCaption");
        }
        else
        {
            // This is reached when every caption is null or empty, for example before any dialog
            // has been created.
            UnityEngine.Debug.Log("OnMessageBoxCancel: no path");
        }
    }
}
