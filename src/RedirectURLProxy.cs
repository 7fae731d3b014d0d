using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using static TORLAVAN.Model.BackendProxy;
using TORLAVAN.Model.Data;
using UnityEngine.UI;

/// <summary>
/// Represents the proxy for the Ace Service
/// </summary>
public class RedirectURLProxy : AbstractProxy
{

    public static RedirectURLProxy instance
    {
        get { return GetOrCreateProxy<RedirectURLProxy>(); }
    }

    public delegate void RedirectCallbackHandler(bool success, string error, string redirectURL);

    /// <summary>
    /// Redirect ACE User to respective ACE pages
    /// </summary>
    /// <param name="pageType"> Ace pagetype to redirect </param>
    /// <param name="callback">callback with parameters </param>
    public void RedirectACEUser(RedirectUserPageType pageType, Button button, RedirectCallbackHandler callback)
    {
        // Same as the full overload with no class id and isHybridSubscription false.
        RedirectACEUser(pageType, null, false, button, callback);
    }

    /// <summary>
    /// Redirect ACE User to respective ACE pages
    /// </summary>
    /// <param name="pageType"> pagetype to redirect </param>
    /// <param name="classId"> classId which used in 'class' page type to specify class </param>
    /// <param name="isHybridSubscription"> show side nav?</param>
    /// <param name="callback">callback with parameters </param>
    public void RedirectACEUser(RedirectUserPageType pageType, string classId, bool isHybridSubscription, Button button, RedirectCallbackHandler callback)
    {
        // Disable the button to stop multi clicks iOS OPTIC-265
        if (button != null)
        {
            // The button stays non-interactable until the response handler below runs.
            button.interactable = false;
        }
        var responseHandler = new BackendProxy.BackendProxyJSONHandler(
                                    (frontEndAction, response, data) =>
                                    {
                                        // Enable the button again.
                                        if (button != null)
                                        {
                                            button.interactable = true;
                                        }
                                        // Success means only that a response URI came back; on
                                        // failure the URL passed is null and the error is
                                        // exceptionCode.
                                        callback(response.ResponseUri != null, response.exceptionCode, response.ResponseUri != null ? response.ResponseUri.AbsoluteUri : null);
                                        return;
                                    });
        // Runs as a coroutine on this proxy, so this method returns before the redirect completes.
        StartCoroutine(AceProxy.instance.RedirectUser(pageType, classId, responseHandler, isHybridSubscription));
    }
}
