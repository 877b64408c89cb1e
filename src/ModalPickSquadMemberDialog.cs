using UnityEngine;

public class ModalPickSquadMemberDialog : ModalDialogBase
{
}
