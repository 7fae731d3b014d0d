/*
 * Decides whether a backend request should be made to fail. A request already marked with
 * failureMark always fails again. With random mode on, a call fails when Random.Range(0, 10)
 * returns 0, about one in ten, and that call marks its request. Otherwise it fails when the
 * request's failTestIdentifier contains a key registered through FailCallback, and each forced
 * failure lowers that key's count by one until the key is removed.
 */
using UnityEngine;
using TORLAVAN.Model.Data;
using System.Collections.Generic;
using System;
using System.Linq;

public class BackendErrorCauser
{
    private const int failureMark = 99999;
    private Dictionary<string, int> toFailCallbacks = new Dictionary<string, int>();
    bool failRandomly = false;

    public bool ShouldFailThisCallback(BackendRequest request)
    {
        if (request.failureHistory.Contains(failureMark))
        {
            return true;
        }

        if (failRandomly && UnityEngine.Random.Range(0, 10) == 0)
        {
            request.failureHistory.Add(failureMark);
            return true;
        }
        else
        {
            string key = toFailCallbacks.Keys.FirstOrDefault(x => request.failTestIdentifier.Contains(x.ToString()));

            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            var failureLeft = this.toFailCallbacks[key];

            // A negative count is never decremented, so that key keeps failing requests.
            if (failureLeft >= 0)
            {
                failureLeft--;
                if (failureLeft <= 0)
                {
                    this.toFailCallbacks.Remove(key);
                }
                else
                {
                    this.toFailCallbacks[key] = failureLeft;
                }
            }
            return true;
        }
    }

    public void FailCallback(string identifier, int amoutOfFailures)
    {
        // Registering the same identifier twice throws, because Dictionary.Add rejects duplicate
        // keys.
        this.toFailCallbacks.Add(identifier, amoutOfFailures);
    }

    public void ToggleFailRandomly()
    {
        this.failRandomly = !this.failRandomly;
        Debug.Log("Webcalls failing randomly is " + (this.failRandomly ? "enabled" : "disabled"));
    }
}
