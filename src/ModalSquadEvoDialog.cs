using UnityEngine;

public class ModalSquadEvoDialog : ModalDialogBase
{
}
