/*
 * Drives a single Bluetooth LE connection through shared static state: the BLE and adapter
 * objects, the connected device and two job lists. Scanning, connecting and disconnecting are
 * one-shot calls that log exceptions to App Center and return false. UseCharacteristicValue runs
 * as an endless loop that takes one ParameterJobModel at a time, reads or writes its
 * characteristic via GetCharacteristic, then removes it. BluetoothLe, BleAdapter and
 * ListQueueCharac have no initial value here and must be assigned before the methods using them
 * run.
 */
using Microsoft.AppCenter.Crashes;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using PelreRa.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelreRa.Classes;

namespace PelreRa.Helpers
{
    public static class BTDeviceBLEHelper
    {
        public static IDevice BTdeviceConnected;
        public static IBluetoothLE BluetoothLe;
        public static IAdapter BleAdapter;
        /// <summary>
        /// Jobs added here move to the front of ListQueueCharac on the loop's next pass, so they
        /// run before jobs already waiting.
        /// </summary>
        public static List<ParameterJobModel> ListStartQueueCharac = new List<ParameterJobModel>();
        public static List<ParameterJobModel> ListQueueCharac;

        /// <summary>
        /// Only BluetoothState.On returns true; every state, including unlisted ones, sets a
        /// readable message.
        /// </summary>
        public static bool IsReadyToScanState(ref string message)
        {
            bool isValid = false;
            switch (BluetoothLe.State)
            {
                case BluetoothState.Unknown:
                    message = "Unknown bluetooth state";
                    isValid = false;
                    break;
                case BluetoothState.Unavailable:
                    message = "Bluetooth is not available";
                    isValid = false;
                    break;
                case BluetoothState.Unauthorized:
                    message = "Not allowed to use bluetooth";
                    isValid = false;
                    break;
                case BluetoothState.TurningOn:
                    message = "Bluetooth is warming up";
                    isValid = false;
                    break;
                case BluetoothState.On:
                    message = "Bluetooth is on";
                    isValid = true;
                    break;
                case BluetoothState.TurningOff:
                    message = "Bluetooth is turning off";
                    isValid = false;
                    break;
                case BluetoothState.Off:
                    message = "Bluetooth is off";
                    isValid = false;
                    break;
                default:
                    message = "Unknown bluetooth state";
                    isValid = false;
                    break;
            }
            return isValid;
        }

        /// <summary>
        /// Returns true when no scan starts because Bluetooth is unavailable or off, and false only
        /// when starting the scan throws.
        /// </summary>
        public static async Task<bool> StartScanBLE()
        {
            bool returnValue = true;
            try
            {              
                if (BluetoothLe.IsAvailable && BluetoothLe.IsOn)
                {
                    await BleAdapter.StartScanningForDevicesAsync();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                returnValue = false;
            }

            return returnValue;
        }
     

        public static async Task<bool> ConnectDevice(IDevice dev)
        {
            bool returnValue = false;
            try
            {
                // Both ConnectParameters flags (auto-connect and forced BLE transport) are off.
                // BTdeviceConnected is not assigned here, so the queue loop discards jobs until
                // that field is set separately.
                await BleAdapter.ConnectToDeviceAsync(dev, new ConnectParameters(false, false));
                returnValue = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                returnValue = false;
            }

            return returnValue;
        }

        public static async Task<bool> DisconnectDevice(IDevice dev)
        {
            bool returnValue = false;
            try
            {
                // A null device counts as success. BTdeviceConnected is cleared whatever device
                // was passed, but only after a disconnect without exception.
                if (dev != null)
                {
                    await BleAdapter.DisconnectDeviceAsync(dev);
                    dev.Dispose();
                    BTdeviceConnected = null;
                }
                returnValue = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Keeps the last eight characters of idString and puts them in place of every "00000000"
        /// run in baseString. For example, id "00ABCD1234" with base
        /// "00000000-1111-2222-3333-444444444444" gives "ABCD1234-1111-2222-3333-444444444444".
        /// Shorter ids throw ArgumentOutOfRangeException, and non-hex ids make Guid.Parse throw.
        /// </summary>
        public static Guid CreatedUUID(string baseString, string idString)
        {
            idString = idString.Substring(idString.Length - 8);
            return Guid.Parse(baseString.Replace("00000000", idString));
        }

        public async static Task UseCharacteristicValue()
        {
            // Never returns; one job is handled per pass, and the 2 ms delay at the end of each
            // pass yields between jobs.
            while (true)
            {
                try
                {
                    if (BTdeviceConnected != null)
                    {
                        // Start-list jobs are prepended and then cleared, giving them priority
                        // over queued work.
                        ListQueueCharac.InsertRange(0, ListStartQueueCharac);
                        ListStartQueueCharac.Clear();
                        if (ListQueueCharac.Count() > 0)
                        {
                            var paramJob = ListQueueCharac.First();

                            var Characteristic = await GetCharacteristic(paramJob.ServiceUUID, paramJob.CharacteristicUUID);
                            if (Characteristic != null)
                            {
                                // A set LenghtPar marks a read job; null marks a write job.
                                if (paramJob.LenghtPar != null)
                                {
                                    // READ
                                    var result = await Characteristic.ReadAsync();
                                    // Short reads are zero-padded to LenghtPar: with LenghtPar 4,
                                    // a read of {1, 2} becomes {1, 2, 0, 0}. Longer reads pass on
                                    // unchanged.
                                    if (result.Length < paramJob.LenghtPar.Value)
                                    {
                                        var refactorResult = new byte[paramJob.LenghtPar.Value];
                                        result.CopyTo(refactorResult, 0);
                                        result = refactorResult;
                                    }
                                    paramJob.NewValue = result;
                                    ControlLogicHelper.CompleteRead(paramJob);
                                }
                                else
                                {
                                    //WRITE
                                    if (Characteristic.CanWrite == true)
                                    {
                                        // A write job on a characteristic that cannot be written
                                        // is dropped without error.
                                        await Characteristic.WriteAsync(paramJob.NewValue);
                                    }
                                }

                                ListQueueCharac.Remove(paramJob);
                            }
                            else
                            {
                                // Jobs whose characteristic cannot be found are discarded, not
                                // retried.
                                ListQueueCharac.Remove(paramJob);
                            }


                            paramJob = null;
                        }
                    }
                    else
                    {
                        // While disconnected, queued jobs are discarded on each pass, but the
                        // start list is kept until a device is connected again.
                        ListQueueCharac.Clear();
                    }
                }
                catch (Exception ex)
                {
                    // Logs the head job's characteristic id and drops that job, so a job that
                    // keeps failing cannot block the queue.
                    var properties = new Dictionary<string, string>();
                    if (ListQueueCharac.Count() > 0)
                    {
                        properties.Add("CharacteristicUUID", ListQueueCharac.First().CharacteristicUUID);
                    }
                    Crashes.TrackError(ex, properties);
                    if (ListQueueCharac.Count() > 0)
                    {
                        ListQueueCharac.Remove(ListQueueCharac.First());
                    }
                }
                await Task.Delay(2);
            }
        }

        /// <summary>
        /// Service and characteristic UUIDs are both built from AppGlobals.UUID_BASE_SERVICE.
        /// Returns null when no device is connected, when the service or characteristic is missing,
        /// or when a lookup throws, which is logged to App Center.
        /// </summary>
        public static async Task<ICharacteristic> GetCharacteristic(string serviceUUID, string characteristicUUID)
        {
            ICharacteristic returnValue = null;
            try
            {
                if (BTdeviceConnected != null)
                {
                    Guid uuidService = CreatedUUID(AppGlobals.UUID_BASE_SERVICE, serviceUUID);
                    var service = await BTdeviceConnected.GetServiceAsync(uuidService);
                    if (service != null)
                    {
                        Guid uuidCharacteristics = CreatedUUID(AppGlobals.UUID_BASE_SERVICE, characteristicUUID);
                        var characteristic = await service.GetCharacteristicAsync(uuidCharacteristics);
                        if (characteristic != null)
                        {
                            returnValue = characteristic;
                        }
                    }
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return returnValue;
            }
        }



    }
}
