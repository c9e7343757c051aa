/*
 * Finds the serial port a card terminal is attached to by probing each port name the system
 * reports. GetSerialPort picks a probe by terminal type. The HOST2T probe starts a terminal on
 * each port and sends a status request. The BAXI probe reuses one configured control, opening it
 * on each numbered port, waiting, then sending a cancellation administration request. The first
 * port that answers with success is returned with the number GetPortNumber takes from the trailing
 * digits of its name.
 */
namespace Rallaria.CardTerminalCommunicator.HardwareHelper
{
    using BBS.BAXI;
    using Samport.Position;
    using Samport.Position.Host2T;
    using Rallaria.CardTerminalCommunicator.CardTerminalProvider.BaxiProvider;
    using Rallaria.CardTerminalCommunicator.Constants;
    using System;
    using System.IO.Ports;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;

    public static class SerialPortHelper
    {
        /// <summary>
        /// Only BAXI uses the wait time; any type without a probe reports not found instead of
        /// throwing.
        /// </summary>
        public static FindPortReply GetSerialPort(CardTerminalType type, int waitToTestAfterOpenInMilliseconds)
        {
            switch (type)
            {
                case CardTerminalType.HOST2T:
                    return GetSerialPortHost2t();
                case CardTerminalType.BAXI:
                    return GetSerialPortBaxi(waitToTestAfterOpenInMilliseconds);
                default:
                    return new FindPortReply() { Found = false, PortNumber = null };
            }
        }

        /// <summary>
        /// Compares the trailing digits of each system port name with the given number, so "COM7"
        /// matches 7.
        /// </summary>
        public static bool PortExist(int port)
        {
            string[] ports = SerialPort.GetPortNames();
            foreach (string item in ports)
            {
                if (int.Parse(Regex.Split(item, @"\D+").Last()) == port)
                    return true;
            }
            return false;
        }

        private static FindPortReply GetSerialPortHost2t()
        {
            string[] ports = SerialPort.GetPortNames();
            T4220 terminal = null;
            StatusResult result;
            StatusArguments arguments;

            // Each port gets a fresh T4220 at 19200 baud; the first port that replies ends the
            // search.
            foreach (var port in ports)
            {
                terminal = new T4220();
                terminal.Id = "12345678";
                terminal.PortName = port;
                terminal.BaudRate = 19200;

                try
                {
                    terminal.Start();
                }
                catch (UnauthorizedAccessException)
                {
                    // A port that refuses access, for example because another process holds it, is
                    // skipped instead of ending the search.
                    continue;
                }

                result = new StatusResult();
                arguments = new StatusArguments
                {
                    StatusField = "testing statusfield"
                };

                try
                {
                    terminal.Status(result, arguments);
                    // Only response code "00" counts as found; any other code or a timeout moves
                    // on to the next port.
                    if (result.ResponseCode.Equals("00"))
                        return new FindPortReply() { Found = true, PortNumber = GetPortNumber(port) };
                }
                catch (TimeoutException)
                {
                    continue;
                }
                finally{ terminal.Stop(); }
            }

            return new FindPortReply() { Found = false, PortNumber = null };

        }

        public static FindPortReply GetSerialPortBaxi(int waitToTestAfterOpenInMilliseconds)
        {
            string[] ports = SerialPort.GetPortNames();
            // One control is configured once and reused for every port; only ComPort changes
            // between attempts.
            BaxiCtrl ctrl = new BaxiCtrl();
            ctrl.LogFilePrefix = "baxilog";
            ctrl.LogFilePath = @"C:\Rallaria\logs\";
            ctrl.TraceLevel = 4;
            ctrl.BaudRate = 9600;
            ctrl.DeviceString = "";
            ctrl.PowerCycleCheck = 0; // Option not used.
            ctrl.TidSupervision = 0;
            ctrl.HostPort = 9670;
            ctrl.HostIpAddress = "203.0.113.10";
            ctrl.VendorInfoExtended = "BBS;Retail;02.13.01;VENDOR_ID;";
            ctrl.CutterSupport = 0;
            ctrl.PrinterWidth = 24;
            ctrl.DisplayWidth = 20;
            ctrl.IndicateEotTransaction = 1;
            ctrl.AutoGetCustomerInfo = 0;
            ctrl.TerminalReady = 1;
            ctrl.UseDisplayTextID = 1;
            ctrl.UseExtendedLocalMode = 1;
            ctrl.SerialDriver = "Microsoft";

            foreach (var port in ports)
            {
                // Port names with no trailing number are skipped, since the control takes a
                // numeric port.
                var i = GetPortNumber(port);
                if (i.HasValue)
                {
                    ctrl.ComPort = i.Value;

                    ctrl.Open();

                    // Gives the terminal the caller's delay after opening before it is asked to
                    // respond.
                    Thread.Sleep(waitToTestAfterOpenInMilliseconds);

                    // The returned code, not the effect of the cancellation, decides whether a
                    // terminal is present.
                    int rv = ctrl.Administration(
                        new AdministrationArgs()
                        {
                            AdmCode = (int)Administration_AdmCode.CancellationRequest,
                            OperID = "0000"
                        });

                    if (rv == (int)Administration_Response.Success)
                    {
                        // This return leaves the loop early, so the control is disposed here as
                        // well as after the loop.
                        ctrl.Dispose();
                        return new FindPortReply() { Found = true, PortNumber = i.Value };
                    }
                    else
                    {
                        // Closing lets the same control be opened again on the next port.
                        ctrl.Close();
                    }
                }
            }

            ctrl.Dispose();
            return new FindPortReply() { Found = false, PortNumber = null };
        }

        /// <summary>
        /// Takes the last run of digits: "COM12" splits into "" and "12", giving 12, while "COM"
        /// leaves an empty last piece and gives null.
        /// </summary>
        public static int? GetPortNumber(string portName)
        {
            string num = Regex.Split(portName, @"\D+").Last();
            int i; // Needed for TryParse
            // Digits too large for an int also give null.
            if (String.IsNullOrEmpty(num) || !Int32.TryParse(num, out i))
                return null;

            return i;
        }
    }
}
