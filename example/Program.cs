using System;
using System.Collections.Generic;
using System.Linq;

namespace XnlXcmpDevice.Example
{
    /// <summary>
    /// Plays the application's part: the radio's frames come from standard input, one frame a
    /// line as hex bytes, and every frame the device queues for the radio is printed.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                xnl_device device = new xnl_device(true);
                device.xnl_init_component();

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }

                    byte[] rx_bytes = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
                    device.xnl_xcmp_data_parser(rx_bytes, (ushort)rx_bytes.Length);

                    lock (xnl_device.device.hw_tx_buffer)
                    {
                        foreach (Queue<byte> tx_frame in xnl_device.device.hw_tx_buffer)
                        {
                            Console.WriteLine("TX " + string.Join(" ", tx_frame.Select(b => b.ToString("X2"))));
                        }
                        xnl_device.device.hw_tx_buffer.Clear();
                    }
                    Console.WriteLine(xnl_device.device.state + " " + xnl_device.device.xcmp_state);
                }
            }
            catch (Exception ex)
            {
                xnl_device.writeLog(ex.Message + Environment.NewLine + Environment.NewLine + "Stack Trace:" + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
