using UnityEngine;

public class ModalHQDefenceDialog : ModalDialogBase
{
}
