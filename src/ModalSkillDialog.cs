using UnityEngine;

public class ModalSkillDialog : ModalDialogBase
{
}
