/*
 * Confirmation dialog: ActivateConfirmation shows it with a localized question and remembers an
 * action, and Confirm runs that action.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseConfirmationScript : MonoBehaviour {

    public Text Message;
    private OddityDelegate.VoidFn confirmFn_;

    public void ActivateConfirmation(string message, OddityDelegate.VoidFn cfmFn)
    {
        gameObject.SetActive(true);
        // The text is the localized AreYouSure entry, then the caller's message, then a question
        // mark, all upper-cased.
        Message.text = (MainLevelScript.Instance.LoadedLanguage["AreYouSure"].str + message + "?").ToUpper();
        confirmFn_ = cfmFn;
    }

    public void Confirm()
    {
        // Requires a prior ActivateConfirmation; otherwise the delegate is null and this call
        // throws.
        confirmFn_();
    }
}
