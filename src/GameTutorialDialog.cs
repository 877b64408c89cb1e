using UnityEngine;

public class GameTutorialDialog : ModalDialogBase
{
}
