/*
 * Eases an input toward its target over successive frames with an accelerating ramp. Between calls
 * it keeps the last output and separate rise and fall rates. Because it steps by Time.deltaTime,
 * it is meant to be called once per frame for a single input stream.
 */
using UnityEngine;

public class InputSmoother
{
    private float prevValue = 0f;
    /// <summary>
    /// Both rates start at 0, so after construction the first smoothed frame holds the previous
    /// value and only the rate grows.
    /// </summary>
    private float currentRampUpRate = 0;
    private float currentRampDownRate = 0;
    private float smoothingMaster = 0;

    public float Update(float targetVal,
        float smoothingMaster,
        Vector2 rampChangeRate,
        Vector2 rampRangeMin,
        Vector2 rampRangeMax,
        Vector2 clampRange)
    {
        // A smoothingMaster of 0 or below turns smoothing off: the target is returned and stored
        // so a later smoothed call starts from it.
        if (smoothingMaster > 0f)
        {
            float result = prevValue;
            if (result < targetVal)
            {
                result += currentRampUpRate * Time.deltaTime;
                if (result > targetVal)
                {
                    result = targetVal;
                }
                // Higher smoothingMaster means slower acceleration and a lower cap. With the
                // input-system constants and smoothingMaster 0.5, the rate grows by lerp(3, 125,
                // 0.5) = 64 per second up to lerp(1, 50, 0.5) = 25.5.
                currentRampUpRate += Mathf.Lerp(rampChangeRate.x, rampChangeRate.y, (1f - smoothingMaster)) * Time.deltaTime;
                if (currentRampUpRate > Mathf.Lerp(rampRangeMax.x, rampRangeMax.y, (1f - smoothingMaster)))
                {
                    currentRampUpRate = Mathf.Lerp(rampRangeMax.x, rampRangeMax.y, (1f - smoothingMaster));
                }

                // Moving up resets the fall rate to its minimum, for example lerp(0.02, 10, 0.5) =
                // 5.01, so a reversal starts slowly and builds up again.
                currentRampDownRate = Mathf.Lerp(rampRangeMin.x, rampRangeMin.y, (1f - smoothingMaster));
            }
            else if (result > targetVal)
            {
                result -= currentRampDownRate * Time.deltaTime;
                if (result < targetVal)
                {
                    result = targetVal;
                }
                currentRampDownRate += Mathf.Lerp(rampChangeRate.x, rampChangeRate.y, (1f - smoothingMaster)) * Time.deltaTime;
                if (currentRampDownRate > Mathf.Lerp(rampRangeMax.x, rampRangeMax.y, (1f - smoothingMaster)))
                {
                    currentRampDownRate = Mathf.Lerp(rampRangeMax.x, rampRangeMax.y, (1f - smoothingMaster));
                }

                currentRampUpRate = Mathf.Lerp(rampRangeMin.x, rampRangeMin.y, (1f - smoothingMaster));
            }
            // The clamp applies to the stored value, so the next frame starts from the clamped
            // output. It also applies when the value already equals its target.
            prevValue = Mathf.Clamp(result, clampRange.x, clampRange.y);

            return prevValue;
        }
        else
        {
            prevValue = targetVal;
            return targetVal;
        }
    }
}
