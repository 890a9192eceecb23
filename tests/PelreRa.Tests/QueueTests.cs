using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Host;
using PelreRa.Helpers;
using PelreRa.Models;
using PelreRa.Views;
using Plugin.BLE;
using Xamarin.Forms;
using Xunit;

namespace PelreRa.Tests
{
    /// <summary>
    /// The Bluetooth job queue and the reads built on it, in this process: the app's worker loop
    /// runs on the phone's main thread (the host's) against the board stand-in.
    /// </summary>
    public class QueueTests
    {
        static readonly StringWriter Printed = new StringWriter();
        static readonly MainLoop Loop = Start();

        static MainLoop Start()
        {
            Console.SetOut(TextWriter.Synchronized(Printed));
            Console.SetError(TextWriter.Synchronized(Printed));
            var loop = new MainLoop();
            new Thread(loop.Run) { IsBackground = true }.Start();
            loop.Send(async _ =>
            {
                Platform.Init(loop);
                BTDeviceBLEHelper.ListQueueCharac = new List<ParameterJobModel>();
                _ = BTDeviceBLEHelper.UseCharacteristicValue();
                await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(Simulator.Board);
                BTDeviceBLEHelper.BTdeviceConnected = Simulator.Board;
            }, null);
            return loop;
        }

        static void OnPhone(Action action) => Loop.Send(_ => action(), null);

        static string Output { get { lock (Printed) return Printed.ToString(); } }

        static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "gave up waiting; printed:\n" + Output);
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void StartJobsGoFirstAndAFailingJobIsDropped()
        {
            WaitUntil(() => BTDeviceBLEHelper.BTdeviceConnected != null);
            int from = Output.Length;
            OnPhone(() =>
            {
                BTDeviceBLEHelper.ListQueueCharac.Add(new ParameterJobModel { ServiceUUID = "0x27836ab2", CharacteristicUUID = "0x76a63823" });
                ControlLogicHelper.WriteValueGeneric("0x27836ab2", "0x24cb188d", 1, 3);
                ControlLogicHelper.WriteValueGeneric("0x27836ab2", "0x5277d092", 1, 7, null, true);
            });
            WaitUntil(() => Output.Contains("board <- 0x24cb188d 03"));
            string printed = Output.Substring(from);
            Assert.True(printed.IndexOf("board <- 0x5277d092 07") < printed.IndexOf("board <- 0x24cb188d 03"), printed);
            Assert.Contains("CharacteristicUUID=0x76a63823", printed);
            Assert.DoesNotContain("board <- 0x76a63823", printed);
        }

        [Fact]
        public void JobsAreDroppedWhileNoBoardIsConnected()
        {
            WaitUntil(() => BTDeviceBLEHelper.BTdeviceConnected != null);
            OnPhone(() =>
            {
                BTDeviceBLEHelper.BTdeviceConnected = null;
                ControlLogicHelper.WriteValueGeneric("0x27836ab2", "0xe21ee887", 4, 77);
            });
            Thread.Sleep(100);
            OnPhone(() =>
            {
                Assert.Empty(BTDeviceBLEHelper.ListQueueCharac);
                BTDeviceBLEHelper.BTdeviceConnected = Simulator.Board;
            });
            Thread.Sleep(100);
            Assert.DoesNotContain("board <- 0xe21ee887 4d000000", Output);
        }

        [Fact]
        public void FirmwareIsReadAgainWhileItReadsZeroOrLess()
        {
            WaitUntil(() => BTDeviceBLEHelper.BTdeviceConnected != null);
            var firmware = new List<int>();
            var mode = new List<int>();
            OnPhone(() =>
            {
                ControlLogicHelper.CompleteRead(new ParameterJobModel { ServiceUUID = "0x27836ab2", CharacteristicUUID = "0xcd2f12b3",
                    LenghtPar = 4, NewValue = new byte[4], MethodObj = firmware.Add });
                ControlLogicHelper.CompleteRead(new ParameterJobModel { ServiceUUID = "0x27836ab2", CharacteristicUUID = "0x24cb188d",
                    LenghtPar = 4, NewValue = new byte[4], MethodObj = mode.Add });
            });
            WaitUntil(() => { lock (firmware) return firmware.Count == 2; });
            Assert.Equal(new[] { 0, 0x0203 }, firmware);
            Thread.Sleep(100);
            Assert.Equal(new[] { 0 }, mode);
        }

        [Fact]
        public void AGaugeShowsTheValueReadFromTheBoardAndWritesBackWhatIsPanned()
        {
            WaitUntil(() => BTDeviceBLEHelper.BTdeviceConnected != null);
            GaugeView gauge = null;
            bool written = false;
            OnPhone(() =>
            {
                gauge = new GaugeView("Fuel quality", 0, 100, 0, 100, 10, true, false);
                ControlLogicHelper.WriteValueGeneric("0x27836ab2", "0xcd2f12b2", 4, 60);
                ControlLogicHelper.ReadValueGauge(gauge, "0x27836ab2", "0xcd2f12b2", 4);
            });
            WaitUntil(() => Math.Abs(gauge.ArrowRotation - 106.4) < 0.01);

            OnPhone(() =>
            {
                gauge.PanUpdatedWorker(new PanUpdatedEventArgs(GestureStatus.Started, 1));
                gauge.PanUpdatedWorker(new PanUpdatedEventArgs(GestureStatus.Running, 1, 50, 0));
                gauge.PanUpdatedWorker(new PanUpdatedEventArgs(GestureStatus.Completed, 1));
                ControlLogicHelper.WriteValueGauge(gauge, "0x27836ab2", "0xcd2f12b2", 4, () => written = true);
            });
            Assert.True(written);
            Assert.Equal(84.39, gauge.GetSliderValue(), 2);
            WaitUntil(() => Output.Contains("board <- 0xcd2f12b2 54000000"));
        }
    }
}
