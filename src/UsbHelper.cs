/*
 * Finds the connected HID devices that match the two fixed identifiers passed to
 * HidDevices.Enumerate. The static method returns them as a list and the instance method as an
 * array.
 */
using System.Collections.Generic;
using System.Linq;
using HidLibrary;

namespace iTor11QALibrary
{
    public class UsbHelper
    {
        public static List<HidDevice> GetListOfConnectedRotimatics()
        {
            return HidDevices.Enumerate(0x04D8, 0x003F).ToList<HidDevice>();
        }

        public HidDevice[] GetArrayOfConnectedRotimatics()
        {
            var list = HidDevices.Enumerate(0x04D8, 0x003F).ToList<HidDevice>().ToArray();
            return list;
        }
        
    }
}
