using UnityEngine;

public class ModalFreeGemsDialog : ModalDialogBase
{
}
