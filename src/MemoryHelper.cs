/*
 * Measures managed memory growth between paired BeginSample and EndSample calls, using a static
 * stack of labelled start readings and logging the difference when the top label is closed.
 * Samples must close in the reverse order they were opened.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary> Runtime helper class for memory monitoring </summary>
public static class MemoryHelper
{
    /// <summary>
    /// Shared by every caller, and EndSample can close only the top entry.
    /// </summary>
    private static Stack<Sample> sampleStack = new Stack<Sample>();

    private struct Sample
    {
        public string id;
        public long start;

        public Sample(string id, long start)
        {
            this.id = id;
            this.start = start;
        }
    }

    private static long TakeMemorySample()
    {
        // Passing false means no collection is forced first, so a delta can include garbage not
        // yet collected, or go negative if a collection ran in between.
        return GC.GetTotalMemory(false);
    }

    /// <summary> Starts memory sample </summary>
    /// <param name="id"> sample id </param>
    public static void BeginSample(string id)
    {
        // Only a label equal to the current top is rejected, so the same label may still appear
        // deeper in the stack.
        if ((sampleStack.Count == 0) || (sampleStack.Peek().id != id))
        {
            sampleStack.Push(new Sample(id, TakeMemorySample()));
        }
        else
        {
            Debug.LogError("Sample stack missmatch: " + id);
        }
    }

    public static void EndSample(string id)
    {
        if ((sampleStack.Count != 0) && (sampleStack.Peek().id == id))
        {
            Sample sample = sampleStack.Pop();

            // For example, a start of 1000 and an end of 1500 logs a total of 500.
            long total = TakeMemorySample() - sample.start;

            Debug.Log("Sample id: " + id + " total: " + total);
        }
        else
        {
            string topId = sampleStack.Count != 0 ? sampleStack.Peek().id : "<empty>";
            Debug.LogError("Sample stack missmatch: " + topId + " vs " + id);
        }
    }
}
