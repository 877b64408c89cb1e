using UnityEngine;

public class ModalPickPathDialog : ModalDialogBase
{
}
