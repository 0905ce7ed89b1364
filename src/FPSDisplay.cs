/*
 * Shows a smoothed frame time and frame rate in a UI text each frame. Once a recording has been
 * started, it also appends the average frame rate since the recording began.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
    public Text fpsText;

    private string recordLabel;
    private float deltaTime = 0.0f;
    private int recordStartFrames = 0;
    private float recordStartTime = 0.0f;

    //----------------------------------------------------------------------------------------------------------------------
    private void Update()
    {
        // Exponential smoothing with factor 0.1. Example: a stored 0.016 s and a 0.026 s frame
        // give 0.017 s, shown as 17.0 ms (59 fps).
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        float ms = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        fpsText.text = string.Format("{0:0.0} ms ({1:0.} fps)", ms, fps);

        // recordLabel stays null until a recording starts, so nothing is appended before then.
        if (recordLabel != null)
        {
            float recordElapsed = Time.time - recordStartTime;
            // Average is frames counted since the start divided by seconds elapsed since the
            // start.
            float recordAvgFps = (Time.frameCount - recordStartFrames) / recordElapsed;
            fpsText.text += string.Format (", {0}: avg fps {1:0.0} after {2:0.0}s", recordLabel, recordAvgFps, recordElapsed);
        }
    }

    //----------------------------------------------------------------------------------------------------------------------
    public void StartRecordingFPS(string label)
    {
        recordLabel = label;
        recordStartFrames = Time.frameCount;
        recordStartTime = Time.time;
    }

    //----------------------------------------------------------------------------------------------------------------------
    public void StartDelayedRecordingFPS(string label)
    {
        // The label appears at once, but the start frame and time are set one second later. During
        // that second, the average uses whatever start values were stored before.
        recordLabel = label;

	    Invoke("DoStartDelayedRecordingFPS", 1.0f);
    }

    //----------------------------------------------------------------------------------------------------------------------
    private void DoStartDelayedRecordingFPS()
    {
        recordStartFrames = Time.frameCount;
        recordStartTime = Time.time;
    }
}
