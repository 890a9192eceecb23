/*
 * Declares an internal class that has only an empty constructor and holds no state.
 */
namespace PelreRa.Services
{
    class NORRIVANService
    {
        public NORRIVANService()
        {
        }
    }
}
