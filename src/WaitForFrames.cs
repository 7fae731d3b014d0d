using UnityEngine;

/// <summary>
/// Suspends a coroutine for the given number of frames.
/// </summary>
public class WaitForFrames : CustomYieldInstruction
{
    private readonly int endFrame;

    public WaitForFrames(int frames)
    {
        endFrame = Time.frameCount + frames;
    }

    public override bool keepWaiting
    {
        get { return Time.frameCount < endFrame; }
    }
}
