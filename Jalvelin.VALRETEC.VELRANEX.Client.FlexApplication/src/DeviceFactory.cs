/*
 * Builds protocol adapters for DeviceManager by device type; the params ints are read only for
 * Ccsp.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.VelranexFtp;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    public class DeviceFactory
    {
        public DeviceFactory()
        {
        }

        public static IProtocalAdapter CreateDevice(DeviceManager.DeviceType deviceType, params int[] arg)
        {
            switch (deviceType)
            {
                case DeviceManager.DeviceType.Ccsp:
                    // Ccsp needs at least one int: with none, arg[0] throws
                    // IndexOutOfRangeException. ApplicationEnvironment passes 4517 here.
                    return new CcspAdapter(arg[0]);
                case DeviceManager.DeviceType.VelranexFtp:
                    return new VelranexFtpAdapter();
                default:
                    // Any type without a case here fails immediately rather than returning null.
                    throw new ArgumentException("The type " + deviceType + " is not recognized.");
            }
        }
    }
}
