using System;
using PelreRa.Interfaces;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;

namespace Host
{
    /// <summary>
    /// The Android head's DependencyService parts, as this phone does them.
    /// </summary>
    public static class HeadServices
    {
        public static void Register()
        {
            DependencyService.Register<IMessage, Toast>();
            DependencyService.Register<ICloseApplication, CloseApplication>();
            DependencyService.Register<IBTDevice, BTDevice>();
            DependencyService.Register<IAudioRecognizer, AudioRecognizer>();
        }
    }

    sealed class Toast : IMessage
    {
        public void ShortAlert(string message) => Console.WriteLine("toast: " + message);
    }

    sealed class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            Console.WriteLine("app closed");
            Environment.Exit(0);
        }
    }

    sealed class BTDevice : IBTDevice
    {
        public void GetDeviceByPlugin(IDevice device) => Console.WriteLine("bt device: " + device.Name + " " + device.Id);
    }

    /// <summary>
    /// The speech recognizer: while started, a word said to the phone (the say command) is handed
    /// to MainPageApp.keyword.
    /// </summary>
    sealed class AudioRecognizer : IAudioRecognizer
    {
        public static bool Listening { get; private set; }

        public void StartAudioRecognizer()
        {
            Listening = true;
            Console.WriteLine("voice: listening");
        }

        public void StopAudioRecognizer()
        {
            Listening = false;
            Console.WriteLine("voice: stopped");
        }
    }
}
