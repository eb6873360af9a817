namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// Kinds of activity log entries (the "Type" item of an entry's data).
    /// </summary>
    public enum LogActivityType
    {
        Install,
    }
}
