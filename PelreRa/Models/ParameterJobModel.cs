/*
 * Describes one characteristic job for the BLE queue: a non-null LenghtPar marks a read padded to
 * that length, and null marks a write of NewValue.
 */
using System;
using Xamarin.Forms;

namespace PelreRa.Models
{
    public class ParameterJobModel
    {
        public ParameterJobModel()
        {
            // Each job gets a fresh Guid.
            IdJob = System.Guid.NewGuid();
        }
        public Guid IdJob { get; set; }
        public string ServiceUUID { get; set; }
        public string CharacteristicUUID { get; set; }

        public byte[] NewValue { get; set; }
        public int? LenghtPar { get; set; }
        public ContentView ContentViewObj { get; set; }
        public Action<Int32> MethodObj { get; set; }
    }
}
