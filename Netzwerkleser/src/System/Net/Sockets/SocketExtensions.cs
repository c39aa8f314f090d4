/*
 * Turns on TCP keep-alive for a socket and sets its idle time and probe interval through the
 * KeepAliveValues I/O control. Returns false if the socket raises a SocketException.
 */
using System;
using System.Net.Sockets;

namespace System.Net.Sockets
{
    public static class SocketExtensions
    {
        private const int BytesPerLong = 4;
        private const int BitsPerByte = 8;

        public static bool SetKeepAlive(this Socket socket, ulong time, ulong interval)
        {
            try
            {
                // Pack input into byte struct
                ulong[] inValue = new ulong[]
                { (time == 0 || interval == 0) ? 0ul : 1ul, time, interval };
                byte[] inArray = new byte[3 * BytesPerLong];
                for (int i = 0; i < inValue.Length; i++)
                {
                    // Each value is written little-endian and only its low 32 bits are kept; for
                    // example, time 10000 (0x2710) becomes the hex bytes 10 27 00 00.
                    inArray[i * BytesPerLong + 3] = (byte)(inValue[i] >> ((BytesPerLong - 1) * BitsPerByte) & 0xff);
                    inArray[i * BytesPerLong + 2] = (byte)(inValue[i] >> ((BytesPerLong - 2) * BitsPerByte) & 0xff);
                    inArray[i * BytesPerLong + 1] = (byte)(inValue[i] >> ((BytesPerLong - 3) * BitsPerByte) & 0xff);
                    inArray[i * BytesPerLong + 0] = (byte)(inValue[i] >> ((BytesPerLong - 4) * BitsPerByte) & 0xff);
                }
                byte[] outArray = BitConverter.GetBytes(0);

                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                socket.IOControl(IOControlCode.KeepAliveValues, inArray, outArray);
            }
            catch (SocketException e)
            {
                Console.WriteLine("Failed to set keep-alive: {0} {1}", e.ErrorCode, e);
                return false;
            }

            return true;
        }
    }
}
