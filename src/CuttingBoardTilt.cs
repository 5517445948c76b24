/*
 * Tilts the attached object to a fixed angle when the smoothed accelerometer reading moves far
 * enough from a remembered reference reading. Once the reading stays still for a while, it eases
 * the object back to level. Each frame, Update passes the raw x and y acceleration through two
 * separate moving-average filters and compares the averages with the reference. It then either
 * picks a new target rotation and moves the reference, or keeps easing toward the last target or
 * toward zero. All rotation changes go through Slerp with a frame-scaled factor, so the object
 * approaches its target gradually instead of snapping.
 */
using UnityEngine;

public class CuttingBoardTilt : MonoBehaviour
{
    private float currentLevelValueX;
    
    private float currentLevelValueY;
    
    public int maxSideTiltInAngles = 20;
    
    public int maxFrontTiltInAngles = 20;
    
    private bool shouldReset;

    private float resetCounter;
    
    private Quaternion currentTilt;

    //Filter variable used to smooth out the accelerometer values
    private float[] filterX;
    private float filterSumX;
    private int filterPositionX;
    /// <summary>
    /// Number of filled slots in filterX, growing up to filterSize; it is the divisor of the
    /// average and is 0 only before the first sample.
    /// </summary>
    private int qSamplesX;
    private float[] filterY;
    private float filterSumY;
    private int filterPositionY;
    private int qSamplesY;
    private int filterSize = 15;

    //The value from the accelerometer that has to be changed before triggering
    //the tilt of the board
    public float accDifferenceTriggerValue = 0.25f;
    
    public float tiltDuration = 1f;

    void Start ()
    {
        currentLevelValueX = Input.acceleration.x;
        currentLevelValueY = Input.acceleration.y;
    }
    
    void Update()
    {
        // A reference of exactly 0 is treated as unset and replaced with the live sensor reading.
        if (currentLevelValueX == 0)
        {
            currentLevelValueX = Input.acceleration.x;
        }
        if (currentLevelValueY == 0)
        {
            currentLevelValueY = Input.acceleration.y;
        }
        
        float currentValueX = MovingAverageX(Input.acceleration.x);
        float currentValueY = MovingAverageY(Input.acceleration.y);
        float resultX, resultY;

        resultX = Mathf.Abs(currentLevelValueX - currentValueX);
        resultY = Mathf.Abs(currentLevelValueY - currentValueY);
        // Both axes within the threshold count as still; resetCounter measures how long, and after
        // tiltDuration seconds the target becomes level instead of the last tilt.
        if (resultX < accDifferenceTriggerValue && resultY < accDifferenceTriggerValue)
        {
            resetCounter += Time.deltaTime;
            if (resetCounter >= tiltDuration)
            {
                // Slerp by deltaTime * 1.5 closes a fraction of the remaining angle each frame,
                // about 2.5% at 60 fps, so the motion slows as it nears the target.
                this.transform.rotation = Quaternion.Slerp(this.transform.rotation, Quaternion.Euler(Vector3.zero), Time.deltaTime * 1.5f);
            }
            else
            {
                this.transform.rotation = Quaternion.Slerp(this.transform.rotation, currentTilt, Time.deltaTime * 1.5f);
            }
            return;
        }

        Vector3 newTilt = new Vector3(0, 0, 0);

        // A difference exactly equal to the threshold passes neither test, so that axis stays at
        // 0. Acceleration x drives rotation about x with the front limit, and acceleration y
        // drives rotation about z with the side limit.
        if (resultX > accDifferenceTriggerValue)
        {
            if (currentValueX > currentLevelValueX)
            {
                newTilt.x = maxFrontTiltInAngles;
            }
            else
            {
                newTilt.x = -maxFrontTiltInAngles;
            }
        }
        
        if (resultY > accDifferenceTriggerValue)
        {
            if (currentValueY > currentLevelValueY)
            {
                newTilt.z = maxSideTiltInAngles;
            }
            else
            {
                newTilt.z = -maxSideTiltInAngles;
            }
        }

        currentTilt = Quaternion.Euler(newTilt);
        this.transform.rotation = Quaternion.Slerp(this.transform.rotation, currentTilt, Time.deltaTime * 1.5f);
        resetCounter = 0f;
        // Moving the reference to the current average means a further tilt needs another change of
        // more than the threshold from here, and the stillness timer starts over.
        currentLevelValueX = currentValueX;
        currentLevelValueY = currentValueY;
    }
    
    float MovingAverageX(float  newSample)
    {
        // The buffer is allocated on the first call only, because qSamplesX stays above 0
        // afterwards.
        if (qSamplesX == 0)
        {
            filterX = new float[filterSize];
        }
        
        //Substract the Oldest Sample
        filterSumX -= filterX[filterPositionX];
        
        //Add the New Sample
        filterSumX += newSample;
        
        //Add the new Sample to the Filter
        filterX[filterPositionX++] = newSample;
        // qSamplesX counts valid samples: after 3 calls the sum is divided by 3, and from the 15th
        // call on by filterSize, when the write index wraps to 0 and each new sample takes the
        // place of the oldest one in both the buffer and the sum.
        if (filterPositionX > qSamplesX)
            qSamplesX = filterPositionX;

        //Reset 
        filterPositionX = filterPositionX % filterSize;
        
        //Return the Average value of the Samples
        return filterSumX / qSamplesX;
    }

    float MovingAverageY(float  newSample)
    {
        // Same filter as MovingAverageX, with its own buffer, sum, index and count for the y axis.
        if (qSamplesY == 0)
        {
            filterY = new float[filterSize];
        }
        
        //Substract the Oldest Sample
        filterSumY -= filterY[filterPositionY];
        
        //Add the New Sample
        filterSumY += newSample;
        
        //Add the new Sample to the Filter
        filterY[filterPositionY++] = newSample;
        if (filterPositionY > qSamplesY)
            qSamplesY = filterPositionY;
            
        //Reset 
        filterPositionY = filterPositionY % filterSize;
        
        //Return the Average value of the Samples
        return filterSumY / qSamplesY;
    }
}
