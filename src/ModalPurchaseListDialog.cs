using UnityEngine;

public class ModalPurchaseListDialog : ModalDialogBase
{
}
