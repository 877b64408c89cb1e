using UnityEngine;

public class ModalNewLockedAreaDialog : ModalDialogBase
{
}
