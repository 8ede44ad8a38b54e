/*
 * Tracks per-frame delta time and an FPS figure averaged over windows of at least one second, and
 * offers interval checks against Unity game time.
 */
using UnityEngine;

public class Timer
{
    public float DeltaTime { get; private set; }
    public float ElapsedTime => Time.time;
    public float FPS => _currentFps;

    private int _frameCounter = 0;
    private float _fpsTimer = 0f, _currentFps = 0f;

    public void Update()
    {
        DeltaTime = Time.deltaTime;
        _frameCounter++;
        _fpsTimer += DeltaTime;

        if (_fpsTimer >= 1f)
        {
            // For example, 61 frames over 1.016 s gives about 60.04, which is held until the next
            // window closes.
            _currentFps = _frameCounter / _fpsTimer;
            _frameCounter = 0;
            _fpsTimer = 0f;
        }
    }

    public void Start()
    {
    }

    public void Stop()
    {
    }

    public bool HasElapsed(float interval, ref float lastTriggerTime)
    {
        if (Time.time - lastTriggerTime >= interval)
        {
            // Resets to the current time, not last plus interval, so any lateness is carried into
            // the next wait.
            lastTriggerTime = Time.time;
            return true;
        }
        return false;
    }
}
