using UnityEngine;

public class ModalOfferDialog : ModalDialogBase
{
}
