/*
 * Tracks progress from start to end as an integer percentage, recomputed whenever Update receives
 * a new time.
 */
using System;

public class TimePercent : ITime
{
    public ObservableValue<int> Percent { get; private set; } = new ObservableValue<int>(0);

    private DateTime start;
    private DateTime current;
    private int total;

    public TimePercent(DateTime start, DateTime current, DateTime end)
    {
        this.start = start;
        this.current = current;
        total = (int)(end - start).TotalSeconds;
        CalculatePercent();
    }

    public void Update(DateTime dateTime)
    {
        current = dateTime;
        CalculatePercent();
    }

    private void CalculatePercent()
    {
        // The int cast applies to the seconds before the multiply, so the result is truncated.
        // Example: 30 s into a 120 s span gives 3000 / 120 = 25. Times past the end give more than
        // 100, and an end equal to start divides by zero.
        Percent.Value = (int)(current - start).TotalSeconds * 100 / total;
    }
}
