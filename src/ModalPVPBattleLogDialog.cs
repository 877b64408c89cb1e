using UnityEngine;

public class ModalPVPBattleLogDialog : ModalDialogBase
{
}
