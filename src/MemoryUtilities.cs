using System;

/// <summary> Runtime helper to free memory </summary>
public static class MemoryUtilities
{
    /// <summary> Collects all garbage now, finalizers included, e.g. after a large download has been parsed. </summary>
    public static void ForceGarbageCollection()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }
}
