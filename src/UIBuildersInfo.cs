/*
 * Drives a HUD widget that shows available builders against total builders as a fill bar and an
 * amount/capacity label. Each frame it compares the profile's card version with the last one seen
 * and re-reads both counts when the version has changed. It then animates the bar and label over
 * one second from the previous counts to the new ones. The add button opens the builders dialog,
 * and a static field holds the enabled instance so other code can reach that button.
 */
using ZALVATIA;
using UnityEngine;

public class UIBuildersInfo : MonoBehaviour 
{
    // the singleton instance
    static UIBuildersInfo instance = null;

    UIImage     imageFill;
    UITextBlock textBlockAmount;
    XUIButton   buttonAdd;
    UIButton    buttonToolTip;

    /// <summary>
    /// The counts being shown; the previous values are the start of the current blend and catch up
    /// only when that blend ends.
    /// </summary>
    int currentAmount = 0;
    int currentCapacity = 0;
    int previousAmount = 0;
    int previousCapacity = 0;
    float blendTime = 0;
    float blendDuration = 1f;

    /// <summary>
    /// The last card version read; a mismatch with ProfileManager.CardsVersion triggers a re-read
    /// of the counts.
    /// </summary>
    int cardVersion = -1;

    void Awake() 
    {
        imageFill           = Helper.FindInChildren<UIImage>(gameObject, "Image:Fill");
        textBlockAmount     = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Amount");
        buttonToolTip       = Helper.FindInChildren<UIButton>(gameObject, "Button:ToolTip");

        UIButton add = Helper.FindInChildren<UIButton>(gameObject, "Button:Add");
        if (add != null)
        {
            buttonAdd = new XUIButton();
            buttonAdd.Bind(add, OnAddBuilder);
        }

        // Starting one below the current version guarantees that the first check sees a change.
        cardVersion = ProfileManager.CardsVersion - 1;
    }

	void OnEnable() 
    {
        instance = this;

        // Forcing a refresh and then copying the counts into the previous values shows the current
        // counts at once on enable, without animating from stale values.
        cardVersion = -1;
        UpdateCommodity();
        previousAmount = currentAmount;
        previousCapacity = currentCapacity;

        if (buttonAdd != null)
        {
            buttonAdd.InstallEventHandlers();
        }

        if (buttonToolTip != null)
        {
            if (buttonToolTip)
            {
                // Removing each handler before adding it keeps one subscription per event across
                // repeated enables.
                buttonToolTip.onClickEvent -= OnClickToolTip;
                buttonToolTip.onClickEvent += OnClickToolTip;
                buttonToolTip.onLeaveEvent -= OnLeaveToolTip;
                buttonToolTip.onLeaveEvent += OnLeaveToolTip;
                buttonToolTip.onReleaseEvent -= OnReleaseToolTip;
                buttonToolTip.onReleaseEvent += OnReleaseToolTip;
            }
        }
    }

    void OnDisable()
    {
        instance = null;

        if (buttonAdd != null)
        {
            buttonAdd.RemoveEventHandlers();
        }

        if (buttonToolTip != null)
        {
            if (buttonToolTip)
                buttonToolTip.onClickEvent -= OnClickToolTip;
        }
    }

    void UpdateCommodity()
    {
        if (cardVersion != ProfileManager.CardsVersion)
        {
            currentAmount   = MonoSingletonAuto<ProfileManager>.Instance.BuildersAvailable();
            currentCapacity = MonoSingletonAuto<ProfileManager>.Instance.NumBuilders();

            // The blend restarts only when a count actually changed; a change during a blend
            // restarts from the old previous values, which update only after a blend completes.
            if (currentAmount != previousAmount || currentCapacity != previousCapacity)
            {
                blendTime = 0f;
                blendDuration = 1f;
            }

            cardVersion = ProfileManager.CardsVersion;
        }
    }

    void Update()
    {
        UpdateCommodity();

        if (blendTime < blendDuration)
        {
            blendTime = Mathf.Min(blendTime + Time.deltaTime, blendDuration);
            
            if (imageFill)
            {
                float prevValue = (previousCapacity != 0) ? (previousAmount / (float)previousCapacity) : 0f;
                float currValue = (currentCapacity != 0) ? (currentAmount / (float)currentCapacity) : 0f;
                // Example: going from 1/2 to 2/2, half a second in the bar fills to Lerp(0.5, 1,
                // 0.5) = 0.75, and the label reads 2/2 after rounding 1.5.
                float value = Mathf.Lerp(prevValue, currValue, blendTime / blendDuration);
                if (currentCapacity <= 0)
                    imageFill.FillAmount = 0f;
                else
                    imageFill.FillAmount = Mathf.Clamp01(value);
            }

            if (textBlockAmount)
            {
                int amo = Mathf.RoundToInt( Mathf.Lerp( previousAmount, currentAmount, blendTime / blendDuration ) );
                int cap = Mathf.RoundToInt( Mathf.Lerp( previousCapacity, currentCapacity, blendTime / blendDuration ) );

                textBlockAmount.Text = string.Format("{0}/{1}", amo, cap);
            }
        }
        else
        {
            // Once the blend is done, the new counts become the start point for the next change.
            previousAmount = currentAmount;
            previousCapacity = currentCapacity;
        }
    }

    void OnAddBuilder(UIControl control)
    {
        // play the sound effect
        Fabric.EventManager.Instance.PostEvent("Hud/Select", gameObject);

        // show the builder dialog
        UIBuildersDialog.Show(false, null, null);
        MenuMode_MainMenu.UpdateTutorialArrow();
    }

    void OnClickToolTip(UIControl uiControl)
    {
        // Pressing shrinks the widget to 90 percent; leaving or releasing restores it, and only a
        // release opens the tooltip.
        transform.localScale = new Vector3(0.9f, 0.9f, 1f);
    }

    void OnLeaveToolTip(UIControl uiControl)
    {
        transform.localScale = new Vector3(1f, 1f, 1f);
    }

    void OnReleaseToolTip(UIControl uiControl)
    {
        transform.localScale = new Vector3(1f, 1f, 1f);
        ModalToolTipDialog.ShowTip(buttonToolTip, TextManager.Msg("TOOLTIP_PlayerStatBar_commodityBuilder"));
    }

    public static UIButton GetAddButton()
    {
        // Returns null while no instance is enabled.
        if (instance != null)
            return instance.buttonAdd.GetUIButton();
        return null;
    }

}
