// The phone stand-in: it does what the Android head and the phone do for the app and no more. It
// runs the app on one main thread, shows each page as numbered text and takes touches, the back
// key, speech and the phone's Bluetooth switch as typed commands. The phone's storage is one
// folder, made the process's home folder: an empty folder is a fresh install.
using System;
using System.IO;
using System.Threading;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = args.Length > 0
                ? Path.GetFullPath(args[0])
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pelrera-phone");
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("HOME", folder);
            // Without this folder .NET reports no Documents folder at all on Linux.
            Directory.CreateDirectory(Path.Combine(folder, "Documents"));

            var loop = new MainLoop();
            var phone = new Phone(loop);
            loop.Post(phone.Start);
            new Thread(phone.ReadInput) { IsBackground = true }.Start();
            loop.Run();
        }
    }
}
