using UnityEngine;

public class HUDFPS : MonoBehaviour
{
    public float updateInterval = 0.5f;
    private float accum; // FPS accumulated over the interval
    private int frames; // Frames drawn over the interval
    private float timeleft;
    // Left time for current interval

    void Start()
    {
        timeleft = updateInterval;
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        // Each frame adds instant FPS scaled by timeScale, so slow motion shows a lower figure;
        // the average is the sum divided by the frame count.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            float fps = accum / frames;
            string format = System.String.Format("FPS {0:F2}", fps);
            DebugCanvas.line1 = format;

            // Under 10 is red, under 30 yellow, otherwise green.
            if (fps < 10)
                DebugCanvas.color1 = Color.red;
            else
                if (fps < 30)
                DebugCanvas.color1 = Color.yellow;
            else
                DebugCanvas.color1 = Color.green;
            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }
}
