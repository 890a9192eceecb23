namespace PelreRa.Classes
{
    /// <summary>
    /// The server's answer to a voice unlock code.
    /// </summary>
    public class ResponseCheckCode
    {
        public bool Error { get; set; }
    }
}
