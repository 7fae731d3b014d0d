/*
 * Records a stream of positions and keeps the deltas between successive captures in a bounded log,
 * so callers can ask how far the input moved over the last few captures. Capture is the only
 * writer, and the Sample methods sum the newest deltas, clamped to both the log size and its cap.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputBuffer {
    public Vector3 current { get; private set; }
    public Vector3 last { get; private set; }

    private int _logMax;
    private List<Vector3> _log;

    public InputBuffer(int logMax = 8)
    {
        _logMax = logMax;
        _log = new List<Vector3>();
    }

    public void Clear()
    {
        // current and last are kept, but the next Capture sees an empty log and so logs a zero
        // delta.
        _log = new List<Vector3>();
    }

    public void Capture(Vector3 pos)
    {
        // The first capture after construction or Clear logs a zero delta, because last is set to
        // the position itself.
        last = _log.Count == 0 ? pos : current;
        current = pos;

        _log.Add(pos - last);

        // Drops the oldest delta so the log holds at most _logMax entries; with the default 8, the
        // ninth capture evicts the first.
        if(_log.Count > _logMax)
        {
            _log.RemoveAt(0);
        }
    }

    /// <summary>
    /// Returns the sum of the most recent logged deltas, up to frames of them; an empty log gives zero.
    /// </summary>
    public Vector3 Sample(int frames)
    {
        Vector3 v = new Vector3(0f, 0f, 0f);

        if(_log.Count == 0)
        {
            return v;
        }

        // E.g. 5 logged entries with frames 10 gives 5, so the loop reads indices 4 down to 0; a
        // negative frames runs no iterations and gives zero.
        frames = Mathf.Min(new int[]{frames, _logMax, _log.Count});

        for(int i = _log.Count - 1; i >= _log.Count - frames; i--)
        {
            v += _log[i];
        }

        return v;
    }

    /// <summary>
    /// Same clamping and summation as Sample, on the x component only; SampleY does the same for y.
    /// </summary>
    public float SampleX(int frames)
    {
        if(_log.Count == 0)
        {
            return 0f;
        }

        frames = Mathf.Min(new int[] { frames, _logMax, _log.Count });

        float xTotal = 0f;

        for(int i = _log.Count - 1; i >= _log.Count - frames; i--)
        {
            xTotal += _log[i].x;
        }

        return xTotal;
    }

    public float SampleY(int frames)
    {
        if(_log.Count == 0)
        {
            return 0f;
        }

        frames = Mathf.Min(new int[] { frames, _logMax, _log.Count });

        float yTotal = 0f;

        for(int i = _log.Count - 1; i >= _log.Count - frames; i--)
        {
            yTotal += _log[i].y;
        }

        return yTotal;
    }
}
