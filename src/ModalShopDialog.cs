using UnityEngine;

public class ModalShopDialog : ModalDialogBase
{
}
