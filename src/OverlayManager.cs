/*
 * Shows one shared modal window either as a text prompt or as a confirm dialog, reusing a single
 * ModalWindowManager for both. Each call activates the overlay first. It then, inside a coroutine
 * from Functions.NextFrame, replaces the modal's confirm and cancel listeners, sets the texts and
 * button visibility, and opens the window. Because listeners are cleared on every call, only the
 * callbacks of the latest call stay attached. The Escape key hides the whole overlay when
 * canCancel is set, and only Confirm assigns that flag.
 */
using Assets.Scripts.Entities.Project;
using Michsky.UI.ModernUIPack;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OverlayManager : Singleton<OverlayManager>
{

    [Header("Confirm settings")]
    public ModalWindowManager ModalWindowManager;
    public GameObject PromptGameObject;
    public TMP_InputField PromptInput;

    /// <summary>
    /// Only Confirm sets this, so a Prompt keeps whatever the last Confirm left; it starts false,
    /// so Escape does nothing before the first Confirm.
    /// </summary>
    bool canCancel = false;

    public void Update()
    {
        // Escape deactivates the overlay object itself instead of going through the modal, so
        // onCancel, cancelAction and finalAction do not run on this path.
        if (Input.GetKeyDown(KeyCode.Escape) && canCancel)
        {
            gameObject.SetActive(false);
        }
    }

    public void Prompt(string title, string description, string defaultValue, UnityAction<string> action, UnityAction cancelAction = null, UnityAction finalAction = null)
    {
        // The default text is placed before anything is shown, and the confirm listener reads
        // PromptInput.text only at confirm time, so action receives the user's edits.
        PromptInput.text = defaultValue;
        PromptGameObject.gameObject.SetActive(true);
        // The overlay must be active before StartCoroutine below, since Unity cannot start a
        // coroutine on an inactive GameObject.
        gameObject.SetActive(true);
        ModalWindowManager.gameObject.SetActive(true);
        StartCoroutine(Functions.NextFrame(() =>
        {
            // RemoveAllListeners drops the runtime listeners left on the shared modal by an
            // earlier Prompt or Confirm; listeners set in the Inspector are not affected.
            ModalWindowManager.onConfirm.RemoveAllListeners();
            ModalWindowManager.onConfirm.AddListener(() =>
            {
                ModalWindowManager.CloseWindow();
                action(PromptInput.text);
                // finalAction runs after both confirm and cancel, each time after action or
                // cancelAction.
                if (finalAction != null)
                {
                    finalAction();
                }
            });
            ModalWindowManager.onCancel.RemoveAllListeners();
            ModalWindowManager.onCancel.AddListener(() =>
            {
                ModalWindowManager.CloseWindow();
                if (cancelAction != null)
                {
                    cancelAction();
                }
                if (finalAction != null)
                {
                    finalAction();
                }
            });
            ModalWindowManager.titleText = title;
            ModalWindowManager.descriptionText = description;
            ModalWindowManager.UpdateUI();
            // Both buttons are forced visible because an earlier Confirm may have hidden one of
            // them.
            ModalWindowManager.cancelButton.gameObject.SetActive(true);
            ModalWindowManager.confirmButton.gameObject.SetActive(true);
            ModalWindowManager.OpenWindow();
            // Selecting the input gives it keyboard focus as soon as the window opens.
            PromptInput.Select();
        }));
    }

    public void Confirm(string title, string description, UnityAction action, bool showOK = true, bool showCancel = true, UnityAction cancelAction = null)
    {
        // Escape is allowed whenever at least one button is shown; with showOK and showCancel both
        // false it stays off.
        canCancel = showOK || showCancel;
        // Hides the text field that an earlier Prompt may have left active.
        PromptGameObject.gameObject.SetActive(false);
        gameObject.SetActive(true);
        ModalWindowManager.gameObject.SetActive(true);
        StartCoroutine(Functions.NextFrame(() =>
        {
            ModalWindowManager.onConfirm.RemoveAllListeners();
            ModalWindowManager.onConfirm.AddListener(() =>
            {
                ModalWindowManager.CloseWindow();
                if (action != null)
                {
                    action();
                }
            });
            ModalWindowManager.onCancel.RemoveAllListeners();
            ModalWindowManager.onCancel.AddListener(() =>
            {
                ModalWindowManager.CloseWindow();
                if (cancelAction != null)
                {
                    cancelAction();
                }
            });
            ModalWindowManager.titleText = title;
            ModalWindowManager.descriptionText = description;
            ModalWindowManager.UpdateUI();
            ModalWindowManager.cancelButton.gameObject.SetActive(showCancel);
            ModalWindowManager.confirmButton.gameObject.SetActive(showOK);
            ModalWindowManager.OpenWindow();
            // Started inside the deferred callback so the layout passes follow OpenWindow; Prompt
            // does not run them.
            StartCoroutine(FixLayout());
        }));
    }

    /// <summary>
    /// StartCoroutine runs the body up to the first yield at once, so Functions.FixLayout is called
    /// on the frame the window opens and on each of the next four frames, five calls in all.
    /// </summary>
    IEnumerator FixLayout()
    {
        for (int i = 0; i < 5; i++)
        {
            Functions.FixLayout();
            yield return null;
        }
    }
}
