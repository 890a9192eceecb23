namespace PelreRa.Interfaces
{
    /// <summary>
    /// A short notice shown by the phone (a toast).
    /// </summary>
    public interface IMessage
    {
        void ShortAlert(string message);
    }
}
