/*
 * Measures frame rate over quarter-second windows and shows the latest value as a bold label.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    float frameCount = 0;
    float dt = 0.0f;
    float fps = 0.0f;
    float updateRate = 4.0f;

    void Update()
    {
        frameCount++;
        dt += Time.deltaTime;
        if (dt > 1.0f / updateRate)
        {
            fps = frameCount / dt;
            frameCount = 0;
            // The overshoot past 0.25 s carries into the next window.
            dt -= 1.0f / updateRate;
        }
    }

    void OnGUI()
    {
        GUI.color = Color.black;
        GUI.skin.label.fontStyle = FontStyle.Bold;
        GUI.Label(new Rect(10, 10, 100, 20), "FPS: " + fps.ToString());
    }
}
