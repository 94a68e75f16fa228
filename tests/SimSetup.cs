using System;
using FTD2XX_NET;

namespace Tests
{
    /// <summary>
    /// Registers a simulated adapter with a simulated device behind it; clears the list when disposed.
    /// </summary>
    public class SimSetup : IDisposable
    {
        public SimSetup()
        {
            SimAdapter.Registered.Clear();
        }

        public SimDevice Add(string sernum, string description = "USB-NBUS Converter")
        {
            var dev = new SimDevice();
            SimAdapter.Registered.Add(new SimAdapter { SerialNumber = sernum, Description = description, Device = dev.Receive });
            return dev;
        }

        public void Dispose()
        {
            SimAdapter.Registered.Clear();
        }
    }
}
