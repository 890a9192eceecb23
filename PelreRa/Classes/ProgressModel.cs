namespace PelreRa.Classes
{
    /// <summary>
    /// Progress of a long task on the main page.
    /// </summary>
    public class ProgressModel
    {
    }
}
