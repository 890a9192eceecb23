/*
 * Lets shared code ask the phone's own code to end the app.
 */
namespace PelreRa.Interfaces
{
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
