/*
 * Drives one modal message dialog and a separate fading system notice that share the same
 * container panel. ShowMessage hides every button, then turns on the ones the chosen Type needs.
 * For Confirm, YesNo and Normal it also stores the callbacks that the yes and no buttons later
 * run. Every dialog close path ends in Hide, which turns the dialog's group off, deactivates the
 * container and lets MessageControllerNew restore the canvases it hid. Escape closes or cancels a
 * visible dialog according to its type, and otherwise hides a visible notice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MessageControllerInstance : MonoBehaviour
{
    public GameObject containerPanel;
    public CanvasGroup canvasGroup;
    /// <summary>
    /// The notice's own group, faded by StartNoticeFadeInOut separately from canvasGroup.
    /// </summary>
    public CanvasGroup NoticeCanvasGroup;
    public Button closeButton;
    public Button overlayCloseButton;
    public Button yesButton;
    public Button noButton;
    public Button downloadButton;
    public GameObject errorPanel;
    public Text label;
    public Text noticeLabel;
    /// <summary>
    /// Read by Update to choose what Escape does; it starts at 0, which matches no Type value,
    /// until ShowMessage is first called.
    /// </summary>
    private MessageControllerNew.Type msgType;

    public delegate void CallBack();

    /// <summary>
    /// Only set for Confirm, YesNo and Normal dialogs. A later one replaces both callbacks, and other types leave
    /// the old ones in place.
    /// </summary>
    protected CallBack confirmCallBackFunction = null;
    protected CallBack cancelCallBackFunction = null;
    
    // UI translations
    public Text txtYesButton;
    public Text txtNoButton;
    public Text txtDownloadButton;
    public Text txtCloseButton;
    public Text txtErrorForumButton;
    public Text txtErrorCloseButton;


    /* Show Methods */
    public void ShowMessage(string msg, MessageControllerNew.Type msgType = MessageControllerNew.Type.Close,
        CallBack confirmCallBackFunction = null, CallBack cancelCallBackFunction = null)
    {
        // A pending timed close belongs to the previous dialog and must not hide this one.
        CancelInvoke("FadeOutAndClose");

        // Hide and HideSystemNotice both deactivate the container, so each new message may need to
        // turn it back on.
        if (!containerPanel.activeInHierarchy)
        {
            containerPanel.SetActive(true);
        }

        // Hide and ShowSystemNotice leave the dialog group at alpha 0 and ignoring input, so all
        // three values are restored here.
        canvasGroup.alpha = 1;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;

        label.text = msg;
        
        // translations
        UpdateUITranslations();
        
        // Every button starts hidden so nothing from the previous type stays visible; the switch
        // then turns on only what this type uses.
        overlayCloseButton.gameObject.SetActive(false);
        closeButton.gameObject.SetActive(false);
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        downloadButton.gameObject.SetActive(false);
        errorPanel.gameObject.SetActive(false);

        this.msgType = msgType;

        switch (msgType)
        {
            case MessageControllerNew.Type.Close:
                closeButton.gameObject.SetActive(true);
                break;
            // No button is shown and Escape ignores this type, so the dialog stays until code
            // calls Hide or shows another message.
            case MessageControllerNew.Type.NoClose:
                break;
            case MessageControllerNew.Type.Normal:
                // The plain dialog with its close button; given a confirm callback it asks yes/no.
                closeButton.gameObject.SetActive(confirmCallBackFunction == null);
                yesButton.gameObject.SetActive(confirmCallBackFunction != null);
                noButton.gameObject.SetActive(confirmCallBackFunction != null);
                this.confirmCallBackFunction = confirmCallBackFunction;
                this.cancelCallBackFunction = cancelCallBackFunction;
                break;
            case MessageControllerNew.Type.YesNo:
            case MessageControllerNew.Type.Confirm:
                yesButton.gameObject.SetActive(true);
                noButton.gameObject.SetActive(true);
                this.confirmCallBackFunction = confirmCallBackFunction;
                this.cancelCallBackFunction = cancelCallBackFunction;
                break;
            case MessageControllerNew.Type.AutoClose:
                overlayCloseButton.gameObject.SetActive(true);
                // FadeOutAndClose is called by name here, so renaming that method silently stops
                // the one-second auto close.
                Invoke("FadeOutAndClose", 1f);
                break;
            case MessageControllerNew.Type.Error:
                // The error text gets a fixed English header, while the button labels are
                // translated; for example, msg "timeout" shows the header lines followed by
                // "Error: timeout".
                msg = "An error has been encountered.\nPlease try again later or visit the forum for help.\nError: " + msg;
                label.text = msg;
                errorPanel.gameObject.SetActive(true);
                break;
            case MessageControllerNew.Type.Download:
                label.text = msg;
                downloadButton.gameObject.SetActive(true);
                break;
        }
    }


    public void Confirm()
    {
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);

        // Hiding before the callback means a callback that opens a new message leaves that message
        // on screen.
        Hide();

        if (confirmCallBackFunction != null)
        {
            confirmCallBackFunction();
        }
    }
    
    /// <summary>
    /// Plays the select sound, then opens the game's store page through Application.OpenURL.
    /// </summary>
    public void DownloadNewVersionButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_menu_select");
        Application.OpenURL("market://details?id=com.calbevia.starbattleships");
    }

    /// <summary>
    /// HideButtonClick runs before the callback, the same order as in Confirm.
    /// </summary>
    public void CancelButtonClick()
    {
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        HideButtonClick();
        if (cancelCallBackFunction != null)
        {
            cancelCallBackFunction();
        }
    }

    /// <summary>
    /// Target of the timed Invoke in the AutoClose case; it hides without playing a sound, unlike
    /// HideButtonClick.
    /// </summary>
    public void FadeOutAndClose()
    {
        Hide();
    }

    //Button event handlers, calls the hide method
    public void HideButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_menu_back");
        Hide();
    }

    // Hide Methods
    public void Hide()
    {
        // The dialog group is turned off first, then its container, then MessageControllerNew
        // re-shows the hidden canvases and deactivates the message canvas.
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        containerPanel.SetActive(false);
        MessageControllerNew.Hide();
    }

    public void ConfirmButtonClick()
    {
        // Checked for null here, so a missing AudioManager only loses the click sound.
        if (AudioManager.current)
        {
            AudioManager.current.play_sfx("UI/sfx_ui_click");
        }

        Confirm();
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (containerPanel.activeInHierarchy)
            {
                // Close, AutoClose and Error hide with the back sound; NoClose and Download ignore
                // Escape; Normal, YesNo and Confirm cancel so the cancel callback runs. A msgType
                // of 0 matches no case and falls through.
                switch (msgType)
                {
                    case MessageControllerNew.Type.Close:
                    case MessageControllerNew.Type.AutoClose:
                    case MessageControllerNew.Type.Error:
                        HideButtonClick();
                        return;
                    case MessageControllerNew.Type.NoClose:
                    case MessageControllerNew.Type.Download:
                        return;
                    case MessageControllerNew.Type.Normal:
                    case MessageControllerNew.Type.YesNo:
                    case MessageControllerNew.Type.Confirm:
                        CancelButtonClick();
                        return;
                }
            }

            // Reached when the dialog container is inactive, or when msgType matches no case.
            if (NoticeCanvasGroup.gameObject.activeInHierarchy)
            {
                HideSystemNotice();
            }
        }
    }

    /* System Notice */
    public void ShowSystemNotice(string msg, float duration)
    {
        // The dialog group goes to alpha 0 and stops taking input; HideSystemNotice later reads
        // that alpha 0 to decide whether to deactivate the container.
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        noticeLabel.text = msg;

        // Each call starts another coroutine; an older one still running stops itself once it sees
        // a different alpha than the one it last wrote.
        StartCoroutine(StartNoticeFadeInOut(duration));
    }

    public void HideSystemNotice()
    {
        noticeLabel.text = string.Empty;
        NoticeCanvasGroup.alpha = 0;
        // The container is deactivated only when no dialog is showing, so hiding a notice does not
        // close an open message.
        if (canvasGroup.alpha == 0)
        {
            containerPanel.SetActive(false);
        }
    }

    /// <summary>
    /// The coroutine keeps the alpha it last wrote and quietly exits when the group's alpha
    /// differs, for example after a newer notice or HideSystemNotice has changed it. When it runs
    /// to the end, it calls HideSystemNotice itself.
    /// </summary>
    private IEnumerator StartNoticeFadeInOut(float duration)
    {
        NoticeCanvasGroup.alpha = 0;
        float currentAlpha = 0;
        float t = 0;
        // With speed 3, t rises by deltaTime times 3 per frame, so each fade takes about a third
        // of a second, roughly 20 frames at 60 frames per second.
        float speed = 3f;

        // fade in
        while (t < 1f)
        {
            if (currentAlpha != NoticeCanvasGroup.alpha)
            {
                // if alpha changed, break and let the other coroutine take control
                yield break;
            }
            else
            {
                t += Time.deltaTime * speed;
                if (t > 1) t = 1;
                NoticeCanvasGroup.alpha = Mathf.Lerp(0f, 1f, t);
                currentAlpha = NoticeCanvasGroup.alpha;
                yield return null;
            }
        }

        // wait for duration
        t = 0;
        // Alpha holds at 1 here; a duration of 0 or less skips straight to the fade out.
        while (t < duration)
        {
            if (currentAlpha != NoticeCanvasGroup.alpha)
            {
                // if alpha changed, break and let the other coroutine take control
                yield break;
            }
            else
            {
                t += Time.deltaTime;
                yield return null;
            }
        }

        // fade out
        t = 0;
        while (t < 1f)
        {
            if (currentAlpha != NoticeCanvasGroup.alpha)
            {
                // if alpha changed, break and let the other coroutine take control
                yield break;
            }
            else
            {
                t += Time.deltaTime * speed;
                if (t > 1) t = 1;
                NoticeCanvasGroup.alpha = Mathf.Lerp(1f, 0f, t);
                currentAlpha = NoticeCanvasGroup.alpha;
                yield return null;
            }
        }

        HideSystemNotice();
    }
    
    /* UI updates for translations */
    public void UpdateUITranslations()
    {
        // If one lookup throws, the exception is logged as a warning; labels set before it keep
        // their new text and the later ones keep their old text.
        try
        {
            txtYesButton.text = LocalizationPackage.Language.Get("YES", "General");
            txtNoButton.text = LocalizationPackage.Language.Get("NO", "General");
            txtDownloadButton.text = LocalizationPackage.Language.Get("DOWNLOAD", "General");
            txtCloseButton.text = LocalizationPackage.Language.Get("CLOSE", "General");
            txtErrorForumButton.text = LocalizationPackage.Language.Get("FORUM", "General");
            txtErrorCloseButton.text = LocalizationPackage.Language.Get("CLOSE", "General");
        }  
        catch (System.Exception ex)
        {
            // errors with loading translations packages
            Debug.LogWarning(ex);
        }
    }
}
