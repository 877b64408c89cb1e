using UnityEngine;

public class ModalPopupMenuDialog : ModalDialogBase
{
}
