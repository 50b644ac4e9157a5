namespace QuaraNo.Common.Schedular;

/// <summary>
/// Gainup is the default enum value, but a null Catchup is treated as Latest.
/// </summary>
public enum SchedularCatchup
{
    /// <summary>
    /// Indicates that the scheduler should run all missed instances incrementally, ensuring that each missed occurrence is processed in sequence from the last run.
    /// </summary>
    Gainup = 0,
    /// <summary>
    /// Indicates that the scheduler should run only the most recent missed instance (the last moment), skipping the earlier ones.
    /// </summary>
    Latest = 1
}
