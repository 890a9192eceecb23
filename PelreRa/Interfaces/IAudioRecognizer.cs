namespace PelreRa.Interfaces
{
    /// <summary>
    /// The phone's speech recognizer; while started, each recognized word goes to
    /// MainPageApp.keyword.
    /// </summary>
    public interface IAudioRecognizer
    {
        void StartAudioRecognizer();
        void StopAudioRecognizer();
    }
}
