using UnityEngine;

public class ModalFullCardDialog : ModalDialogBase
{
}
