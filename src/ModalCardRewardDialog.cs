using UnityEngine;

public class ModalCardRewardDialog : ModalDialogBase
{
}
