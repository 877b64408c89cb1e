using UnityEngine;

public class ModalNotifOptionsDialog : ModalDialogBase
{
}
