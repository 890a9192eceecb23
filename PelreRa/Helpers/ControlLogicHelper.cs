/*
 * Queues Bluetooth LE characteristic reads and writes for slider, gauge and generic controls on
 * the shared BTDeviceBLEHelper lists, and applies finished reads back to a view or callback. Each
 * call builds a ParameterJobModel holding the service and characteristic UUIDs plus either encoded
 * bytes for a write or a target view or callback for a read. It appends the job to
 * ListQueueCharac, or to ListStartQueueCharac for start values, and CompleteRead handles a job
 * once its NewValue is filled in. Values pass through RefactorValueWrite before encoding and
 * RefactorValueRead after decoding, and the two mirror each other. The other methods set control
 * state and demo mode from the connection or stored settings, and scale a value by level and
 * environment readings.
 */
using PelreRa.Models;
using PelreRa.Pages;
using PelreRa.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using PelreRa.Classes;

namespace PelreRa.Helpers
{
    #region ControlLogicHelper
    public class ControlLogicHelper
    {


        /// <summary>
        /// Stores the slider's rounded value as a string setting, after the same mapping used for
        /// device writes; nothing is sent over Bluetooth.
        /// </summary>
        public static void WriteSliderValueOnSetting(SliderView sView, string characteristicUUID, string key)
        {
            // Math.Round with no mode rounds halves to the even neighbour, so 2.5 gives 2 and 3.5
            // gives 4.
            var value = (int)System.Math.Round(sView.GetSliderValue(), 0);
            value = RefactorValueWrite(characteristicUUID, value);
            AppSettingsHelper.SetStringSetting(key, value.ToString());
        }

        /// <summary>
        /// Runs a loop with no exit condition. Every 100 ms, while a device is connected and the
        /// list does not report this job as already queued, it re-reads the slider and encodes the
        /// value into lenghtPar bytes. It then appends the job again, so the device follows the
        /// slider without the job piling up. The same job object is reused, so each pass overwrites
        /// its NewValue, and callBack receives the mapped value on every enqueue. Because the
        /// method is async void, callers cannot await it or see its errors.
        /// </summary>
        public static async void WriteValueSlider(SliderView sView, string serviceUUID, string characteristicUUID, int lenghtPar, Action<int> callBack = null)
        {
            ParameterJobModel paramJob;
            paramJob = new ParameterJobModel();
            paramJob.ServiceUUID = serviceUUID;
            paramJob.CharacteristicUUID = characteristicUUID;

            while (true)
            {
                if (BTDeviceBLEHelper.BTdeviceConnected != null && !BTDeviceBLEHelper.ListQueueCharac.Contains(paramJob))
                {
                    var value = (int)System.Math.Round(sView.GetSliderValue(), 0);
                    value = RefactorValueWrite(characteristicUUID, value);                      
                    byte[] bytes = AppCommonHelper.IntToByte(value, lenghtPar);
                    paramJob.NewValue = bytes;

                    BTDeviceBLEHelper.ListQueueCharac.Add(paramJob);
                        if (callBack != null)
                            callBack(value);                                                
                }

                await System.Threading.Tasks.Task.Delay(100);
            }
        }

        /// <summary>
        /// Queues a read job that carries the slider as its target view. When MainPageApp reports
        /// no connection the slider is set to 0 at once, and the job still stays queued. Exceptions
        /// are sent to App Center Crashes instead of propagating.
        /// </summary>
        public static async void ReadValueSlider(SliderView sView, string serviceUUID, string characteristicUUID, int lenghtPar)
        {
            try
            {
                ParameterJobModel paramJob = new ParameterJobModel();
                paramJob.ServiceUUID = serviceUUID;
                paramJob.CharacteristicUUID = characteristicUUID;
                paramJob.LenghtPar = lenghtPar;
                paramJob.ContentViewObj = sView;
                BTDeviceBLEHelper.ListQueueCharac.Add(paramJob);

                if (!MainPageApp.IsConnected)
                {                    
                    sView.SetSliderValue(0);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Works like ReadValueSlider for a gauge, and CompleteRead recognises the gauge and writes
        /// the decoded value into it. The disconnected reset passes false as its second argument,
        /// the same as CompleteRead does.
        /// </summary>
        public static async void ReadValueGauge(GaugeView sView, string serviceUUID, string characteristicUUID, int lenghtPar)
        {
            try
            {
                ParameterJobModel paramJob = new ParameterJobModel();
                paramJob.ServiceUUID = serviceUUID;
                paramJob.CharacteristicUUID = characteristicUUID;
                paramJob.LenghtPar = lenghtPar;
                paramJob.ContentViewObj = sView;
                BTDeviceBLEHelper.ListQueueCharac.Add(paramJob);

                if (!MainPageApp.IsConnected)
                {
                    sView.SetSliderValue(0d,false);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Queues a read whose result CompleteRead passes to method after the read mapping. When
        /// there is no connection, method receives 0 straight away so the caller can show a
        /// default.
        /// </summary>
        public static async void ReadValueGeneric(string serviceUUID, string characteristicUUID, int lenghtPar, Action<int> method, ContentView contentViewObj)
        {
            try
            {
                ParameterJobModel paramJob = new ParameterJobModel();
                paramJob.ServiceUUID = serviceUUID;
                paramJob.CharacteristicUUID = characteristicUUID;
                paramJob.LenghtPar = lenghtPar;
                paramJob.ContentViewObj = contentViewObj;                
                paramJob.MethodObj = method;
                BTDeviceBLEHelper.ListQueueCharac.Add(paramJob);

                if (!MainPageApp.IsConnected)
                {
                    method(0);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// Applies a finished read job, and a job with no NewValue is ignored. A job with a
        /// callback gets the decoded value through it. A job without a callback only updates its
        /// view when the view's exact runtime type is GaugeView, so subclasses and other view types
        /// are left untouched.
        /// </summary>
        public static void CompleteRead(ParameterJobModel paramJob)
        {
            try
            {

                if (paramJob.NewValue != null)
                {
                    if (paramJob.MethodObj == null)
                    {

                        if (paramJob.ContentViewObj.GetType().ToString() == "PelreRa.Views.GaugeView")
                        {
                            // BitConverter.ToInt32 reads four bytes from index 0 in the platform's
                            // byte order; an array shorter than four bytes throws, which lands in
                            // the catch below.
                            var value = BitConverter.ToInt32(paramJob.NewValue, 0);
                            value = RefactorValueRead(paramJob.CharacteristicUUID, value);
                            ((GaugeView)paramJob.ContentViewObj).SetSliderValue(value, false);
                            ((GaugeView)paramJob.ContentViewObj).LockWrite = false;
                        }
                    }
                    else
                    {
                        var value = BitConverter.ToInt32(paramJob.NewValue, 0);
                        value = RefactorValueRead(paramJob.CharacteristicUUID, value);
                        paramJob.MethodObj(value);
                        //refactor == quando è 25 dava errore per ovviare ho messo che se <=0 si deve rimettere in lista
                        if (paramJob.CharacteristicUUID == AppGlobals.UUID_CHARACTERISTIC_RELEASE_32 && value <= 0)
                        {
                            BTDeviceBLEHelper.ListQueueCharac.Add(paramJob);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sends the gauge value only when its LastChange timestamp is less than 100 ms old, then
        /// clears the timestamp so that one change produces one write. Example: a change at T with
        /// a call at T+40 ms queues a write. A call at T+150 ms queues nothing and leaves
        /// LastChange set, so later calls also skip until the gauge records a new change. callBack
        /// takes no argument here, unlike the slider variant.
        /// </summary>
        public static async void WriteValueGauge(GaugeView sView, string serviceUUID, string characteristicUUID, int lenghtPar, Action callBack)
        {
            ParameterJobModel paramJob;
            try
            {
                paramJob = new ParameterJobModel();
                paramJob.ServiceUUID = serviceUUID;
                paramJob.CharacteristicUUID = characteristicUUID;
                if (sView.LastChange.HasValue == true)
                {
                    if ((DateTime.Now - sView.LastChange).Value.TotalMilliseconds < 100)
                    {
                        sView.LastChange = null;
                        var value = (int)System.Math.Round(sView.GetSliderValue(), 0);
                        value = RefactorValueWrite(characteristicUUID, value);
                        byte[] bytes = AppCommonHelper.IntToByte(value, lenghtPar);
                        paramJob.NewValue = bytes;
                        BTDeviceBLEHelper.ListQueueCharac.Add(paramJob);
                        if (callBack != null)
                            callBack();
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Queues a write of an explicit value, mapped and then encoded to lenghtPar bytes; the
        /// job's LenghtPar is left null, unlike the read jobs. isStartValues sends the job to
        /// ListStartQueueCharac instead of ListQueueCharac. callBack receives the mapped value, so
        /// 20 written to the air temperature characteristic arrives as 30.
        /// </summary>
        public static void WriteValueGeneric(string serviceUUID, string characteristicUUID, int lenghtPar, int valuePar, Action<int> callBack = null, bool isStartValues = false)
        {
            try
            {

                var paramJob = new ParameterJobModel();
                paramJob.ServiceUUID = serviceUUID;
                paramJob.CharacteristicUUID = characteristicUUID;
                valuePar = RefactorValueWrite(characteristicUUID, valuePar);
                byte[] bytes = AppCommonHelper.IntToByte(valuePar, lenghtPar);
                paramJob.NewValue = bytes;
                paramJob.LenghtPar = null;
                if (isStartValues)
                {
                    BTDeviceBLEHelper.ListStartQueueCharac.Add(paramJob);
                }
                else
                {
                    BTDeviceBLEHelper.ListQueueCharac.Add(paramJob);

                }
                if (callBack != null)
                    callBack(valuePar);

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Enables each non-null control when a Bluetooth device is connected and disables it
        /// otherwise, while images are shown or hidden instead. Types are compared by short class
        /// name, so only exact GaugeView, MappingView and Image instances take those branches;
        /// every other control just has IsEnabled set.
        /// </summary>
        public static async void EnablerControls(IList<View> lView)
        {
            foreach (var control in lView)
            {
                if (control != null)
                {
                    if (BTDeviceBLEHelper.BTdeviceConnected != null)
                    {
                        if (control.GetType().Name == typeof(GaugeView).Name)
                        {
                            ((GaugeView)control).IsEnabled = true;

                        }
                        else if (control.GetType().Name == typeof(MappingView).Name)
                        {
                            ((MappingView)control).IsEnabled = true;
                        }
                        else if (control.GetType().Name == typeof(Image).Name)
                        {
                            control.IsVisible = true;
                        }
                        else
                        {
                            control.IsEnabled = true;
                        }
                    }
                    else
                    {
                        if (control.GetType().Name == typeof(GaugeView).Name)
                        {
                            ((GaugeView)control).IsEnabled = false;
                        }
                        else if (control.GetType().Name == typeof(MappingView).Name)
                        {
                            ((MappingView)control).IsEnabled = false;
                        }
                        else if (control.GetType().Name == typeof(Image).Name)
                        {
                            control.IsVisible = false;
                        }
                        else
                        {
                            control.IsEnabled = false;

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Enables every non-null control when the setting under key holds a non-empty string and
        /// disables it otherwise; the setting is read again for each control.
        /// </summary>
        public static async void EnableFromAppSettings(IList<View> lView, String key)
        {
            foreach (var control in lView)
            {
                if (control != null)
                {
                    if (AppSettingsHelper.GetStringSetting(key) != "")
                    {
                        control.IsEnabled = true;
                    }
                    else
                    {
                        control.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Turns demo mode on, in both the switch and the page, whenever no Bluetooth device is
        /// connected, and turns it off when one is; a null switch leaves both untouched.
        /// </summary>
        public static async void ToggleDemoFromBluetooth(Switch swt, MainPageApp mainref)
        {
            if (swt != null)
            {
                if (BTDeviceBLEHelper.BTdeviceConnected == null)
                {
                    swt.IsToggled = true;
                    mainref.demoMode = true;
                }
                else
                {
                    swt.IsToggled = false;
                    mainref.demoMode = false;
                }
            }
        }

        /// <summary>
        /// Maps a value before it is sent. The air temperature characteristic is stored as 50 minus
        /// the value, so 20 becomes 30 and 60 becomes -10; every other characteristic passes
        /// through unchanged.
        /// </summary>
        private static int RefactorValueWrite(string characteristicUUID, int valuePar)
        {
            int recapValue = valuePar;
            if (characteristicUUID == AppGlobals.UUID_CHARACTERISTIC_AIR_TEMPERATURE_32)
            {
                recapValue = 50 - valuePar;
            }
            else
                recapValue = valuePar;

            return recapValue;
        }

        /// <summary>
        /// Reverses RefactorValueWrite: since 50 - (50 - x) = x, the same formula undoes it, so a
        /// device reading of 30 is shown as 20.
        /// </summary>
        public static int RefactorValueRead(string characteristicUUID, int valuePar)
        {
            int recapValue = valuePar;
            if (characteristicUUID == AppGlobals.UUID_CHARACTERISTIC_AIR_TEMPERATURE_32)
            {
                recapValue = 50 - valuePar;
            }
            else
                recapValue = valuePar;

            return recapValue;
        }

        /// <summary>
        /// Scales inputValue by the level and by three coefficients that can each remove up to 25
        /// percent. The humidity and air temperature coefficients fall from 100 at a reading of 0
        /// to 75 at a reading of 100. The fuel quality coefficient rises from 75 at 0 to 100 at
        /// 100. The level percentage is divided by 10, not 100.
        /// </summary>
        public static double RefactorVariableValues(double inputValue, MainPageApp mainApp)
        {
            double levelPerc = mainApp.GetLevelPerc();
            double airTemper = mainApp.GetValueAirTemperature();
            double hygRate = mainApp.GetValueHygRate();
            double quality = mainApp.GetValueFuelQuality();

            int tempCoefficient = 25;
            double hygrCoefficient = 100 - (hygRate * tempCoefficient / 100);
            double qualityCoefficient = 100 - tempCoefficient + (quality * tempCoefficient / 100);
            double airCoefficient = 100 - (airTemper * tempCoefficient / 100);
            // Example: input 100, level 50, air 20, humidity 40 and quality 80 give coefficients
            // of 95, 90 and 95. Evaluated left to right in double, 100 * 50 / 10 = 500, then 475,
            // then 427.5, and finally 406.125.
            return ((inputValue) * levelPerc / 10 * airCoefficient / 100 * hygrCoefficient / 100 * qualityCoefficient / 100);
        }

    }
    #endregion
}
