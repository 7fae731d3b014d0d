/*
 * Registers a requester object as an input blocker on a loader and removes it again on unblock or
 * dispose, so a using block ends the block. A null loader makes every call do nothing.
 */
using System;
using UnityEngine;

public class RCFInputBlocker : IDisposable
{
    private TORLAVAN.RCF.RCFLoader rcfLoader;
    private object requester;

    public RCFInputBlocker(TORLAVAN.RCF.RCFLoader rcfLoader, object requester)
    {
        this.rcfLoader = rcfLoader;
        this.requester = requester;
    }

    public void BlockInput()
    {
        if (rcfLoader != null)
        {
            rcfLoader.AddInputBlocker(requester);
        }
    }

    public void UnblockInput()
    {
        if (rcfLoader != null)
        {
            rcfLoader.RemoveInputBlocker(requester);
        }
    }

    public void Dispose()
    {
        if (rcfLoader == null)
            return;
        rcfLoader.RemoveInputBlocker(requester);
    }
}
