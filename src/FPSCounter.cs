using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    float updateInterval = 0.5F;
    
    private float accum;
    
    private int frames;
    
    private float timeleft;

    void Start()
    {
        this.timeleft = this.updateInterval;
    }
    
    void Update()
    {
        this.timeleft -= Time.deltaTime;
        // This sums per-frame fps scaled by timeScale, so a paused frame, whose deltaTime is 0,
        // adds 0. Frames of 0.02 s add 50 each.
        this.accum += Time.deltaTime > 0f ? Time.timeScale / Time.deltaTime : 0f;
        this.frames++;
        if (this.timeleft <= 0f)
        {
            base.print("fps: " + this.accum / this.frames);
            this.timeleft = this.updateInterval;
            this.accum = 0f;
            this.frames = 0;
        }
    }
}
