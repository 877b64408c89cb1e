using UnityEngine;

public class ModalTroopUpgradeDialog : ModalDialogBase
{
}
