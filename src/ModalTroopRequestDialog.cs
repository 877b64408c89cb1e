using UnityEngine;

public class ModalTroopRequestDialog : ModalDialogBase
{
}
