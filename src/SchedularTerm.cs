/*
 * Schedule interval units; values start at 1, so zero names none.
 */
namespace QuaraNo.Common.Schedular;

public enum SchedularTerm
{
    Annual = 1,
    Monthly = 2,
    Weekly = 3,
    Daily = 4,
    Hourly = 5,
    Minute = 6,
    Seconds = 7,
    Milliseconds = 8
}
