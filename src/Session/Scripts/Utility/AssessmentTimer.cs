using UnityEngine;
using UnityEngine.UI;

public class AssessmentTimer : MonoBehaviour
{
    public delegate void TimerElapsed();

    [SerializeField]
    protected Text timerText;
    protected float remainingTime = 0;
    protected int lastSecondCount;

    protected TimerElapsed elapsedCallbacks;

    /// <summary>
    /// The timer text stays hidden from Awake until StartTimer shows it.
    /// </summary>
    private void Awake()
    {
        SetTimerVisible(false);
    }

    private void Update()
    {
        // A timer started with zero or negative seconds never counts down, so its callback never
        // fires.
        if (remainingTime > 0)
        {
            remainingTime -= Time.deltaTime;
            // For example, 125.4 seconds left floors to 125 and shows "02:05".
            int timeInSeconds = Mathf.FloorToInt(remainingTime);

            // Update only on seconds change
            if (timeInSeconds != lastSecondCount)
            {
                lastSecondCount = timeInSeconds;
                timerText.text = (lastSecondCount / 60).ToString("D2") + ":" + (lastSecondCount % 60).ToString("D2");
            }

            // Hit the end of the timer
            if (remainingTime <= 0)
            {
                // On the last frame the floored value can be negative, so the display is forced
                // back to "00:00".
                timerText.text = "00:00";
                SetTimerVisible(false);

                // inform the subscribers
                if (elapsedCallbacks != null)
                {
                    // The callback is cleared before it is invoked, so it fires only once, and a
                    // callback that calls StartTimer keeps its newly registered callback.
                    TimerElapsed tempElapsedCallbacks = elapsedCallbacks;
                    elapsedCallbacks = null;
                    tempElapsedCallbacks();
                }
            }
        }
    }

    /// <summary>
    /// Controls if timer object should be visible
    /// </summary>
    public void SetTimerVisible(bool visible)
    {
        timerText.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Starts timer and subscribers of ellapsedCallback will be notified when the timer reaches zero.
    /// </summary>
    public void StartTimer(float seconds, TimerElapsed elapsedCallback)
    {
        remainingTime = seconds;
        elapsedCallbacks = elapsedCallback;
        SetTimerVisible(true);
    }

    /// <summary>
    /// Ends timer and empties subscribers. Effectivly nothing will happen as without any subscribers no reaction is caused.
    /// </summary>
    public void KillTimer()
    {
        remainingTime = 0;
        elapsedCallbacks = null;
        timerText.text = "00:00";
        SetTimerVisible(false);
    }

    /// <summary>
    /// Returns the remaining time in seconds.
    /// </summary>
    public float GetRemainingTime()
    {
        return remainingTime;
    }
}
