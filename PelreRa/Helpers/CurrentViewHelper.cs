/*
 * Holds one process-wide string for the current view, shared by all callers.
 */
using System.Runtime.CompilerServices;

namespace PelreRa.Helpers
{
    public static class CurrentViewHelper
    {
        
        public static string CurrentView { get; set; }

       

    }
}
