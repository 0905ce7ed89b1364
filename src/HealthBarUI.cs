/*
 * Sets a text label and scales a fill bar along x by value times barFillWidth, so 0.5 with the
 * default 4 gives scale 2.
 */
using UnityEngine;

public class HealthBarUI : MonoBehaviour
{
    public TextMesh progressText;
    public Transform barFill;
    public float barFillWidth = 4.0f;

    public void SetProgressText(string text)
    {
        progressText.text = text;
    }

    public void SetProgressValue(float val)
    {
        barFill.localScale = new Vector3(val * barFillWidth, 1.0f, 1.0f);
    }
}
