using UnityEngine;

public class ModalBaseEvoDialog : ModalDialogBase
{
}
