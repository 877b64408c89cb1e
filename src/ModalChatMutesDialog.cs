using UnityEngine;

public class ModalChatMutesDialog : ModalDialogBase
{
}
