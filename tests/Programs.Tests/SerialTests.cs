/*
 * Runs two serial readers against a pseudo-terminal pair: Comleser as a separate dotnet process
 * whose console output is checked, and TSSRead.TSS in-process, with a callback that collects EPC
 * strings into a blocking queue. Each test opens its own PtyPair. Its Port is handed to the
 * reader, and its Send feeds bytes to that reader. Fixed sleeps and timed takes give the readers
 * time to open the port and to report, so the assertions rest on timing and not on any
 * acknowledgement.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using Xunit;

namespace Programs.Tests
{
    public class SerialTests
    {
        [Fact]
        public void Comleser_prints_length_and_hex_of_each_chunk()
        {
            using var pty = new PtyPair();
            using var comleser = new Run("dotnet", $"Comleser.dll {pty.Port}", AppContext.BaseDirectory);
            // Gives Comleser time to open the port before the first bytes are sent.
            Thread.Sleep(2000);
            pty.Send(Encoding.ASCII.GetBytes("ab\r"));
            comleser.WaitFor("61 62 0d ");
            // For the bytes 'a', 'b' and CR, the expected output is the chunk length 3 on its own
            // line, followed by each byte as two lowercase hex digits and a space.
            Assert.Contains("3" + Environment.NewLine + "61 62 0d ", comleser.Output);
        }

        static readonly byte[] Header = Convert.FromHexString("5500F10000120080");

        /// <summary>
        /// A frame is the fixed 8-byte header, then the EPC bytes, then two trailing bytes, so a
        /// 12-byte EPC gives 8 + 12 + 2 = 22 bytes.
        /// </summary>
        static byte[] Frame(string epcHex) =>
            [.. Header, .. Convert.FromHexString(epcHex), 0x12, 0x34];

        [Fact]
        public void TSS_reports_the_EPC_of_12_and_16_byte_frames_and_nothing_else()
        {
            using var pty = new PtyPair();
            var epcs = new BlockingCollection<string>();
            var tss = new TSSRead.TSS();
            tss.setPort(pty.Port);
            tss.setCallback(epcs.Add);
            tss.start();

            pty.Send(Frame("E20000172211012618104A3B"));
            Assert.True(epcs.TryTake(out var epc12, 5000));
            Assert.Equal("E20000172211012618104A3B", epc12);

            pty.Send(Frame("E2000017221101261810AABBCCDDEEFF"));
            Assert.True(epcs.TryTake(out var epc16, 5000));
            Assert.Equal("E2000017221101261810AABBCCDDEEFF", epc16);

            // A frame split across two reads is joined.
            byte[] split = Frame("E20000172211012618104A3B");
            // The first 10 bytes hold the header and only two EPC bytes, so TSS has to keep them
            // until the rest arrives after the pause.
            pty.Send(split[..10]);
            Thread.Sleep(300);
            pty.Send(split[10..]);
            Assert.True(epcs.TryTake(out var joined, 5000));
            Assert.Equal("E20000172211012618104A3B", joined);

            // Too short, a wrong length, or no frame at all: nothing is reported.
            pty.Send(Frame("E200"));
            Thread.Sleep(300);
            pty.Send(Encoding.ASCII.GetBytes("hello world, no frame"));
            // The timed take must fail; if it succeeds, other holds the unexpected EPC and becomes
            // the assertion message.
            Assert.False(epcs.TryTake(out var other, 1500), other);
        }
    }
}
