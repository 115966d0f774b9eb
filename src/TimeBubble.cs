/*
 * Shows a countdown to an end time as text and as a fill bar, refreshed on every Clocks tick while
 * the bubble is enabled.
 */
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class TimeBubble : Bubble
{
    [SerializeField] private Text timeText;
    [SerializeField] private Image progressImage;
    [SerializeField] private bool reverseFill;

    private long endTime;
    private float duration = -1f;

    public void Init(long _endTime, int _duration)
    {
        endTime = _endTime;
        duration = _duration;
        RefreshTimer();
    }

    private void RefreshTimer()
    {
        // Until Init sets a positive duration, ticks change nothing.
        if (duration <= 0) return;

        // Remaining seconds never go below zero.
        var remainingTime = Mathf.Max(0, (int) (endTime - Clocks.time));

        if (timeText != null)
        {
            timeText.text = Clocks.SecToTime(remainingTime);
        }
        
        if (progressImage != null)
        {
            // Fill is remaining time divided by duration: with 30 of 120 seconds left it is 0.25,
            // or 0.75 when reversed.
            progressImage.fillAmount = reverseFill ? 1 - Mathf.Clamp01(remainingTime / duration) : remainingTime / duration;
        }
    }

    private void OnEnable()
    {
        Clocks.OnTick += RefreshTimer;
    }
    
    private void OnDisable()
    {
        Clocks.OnTick -= RefreshTimer;
    }
}
