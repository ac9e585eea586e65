/*
 * Pairs an exclusive event with the month, day and optional time span, stored together as a
 * MonthDay.
 */
namespace JalroRen.EvleZa
{
    public struct ExclusiveDateEvent
    {
        public MonthDay monthDay;
        public Enums.ExclusiveEvent exclusiveEvent;

        public ExclusiveDateEvent(Enums.ExclusiveEvent @event, Enums.Month month, uint day, uint timeSpan = 0)
        {
            monthDay = new MonthDay(month, day, timeSpan: timeSpan);
            exclusiveEvent = @event;
        }
    }
}
