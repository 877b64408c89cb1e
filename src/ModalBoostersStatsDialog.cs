using UnityEngine;

public class ModalBoostersStatsDialog : ModalDialogBase
{
}
