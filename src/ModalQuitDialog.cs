using UnityEngine;

public class ModalQuitDialog : ModalDialogBase
{
}
