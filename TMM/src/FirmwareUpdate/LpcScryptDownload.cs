/*
 * Drives a device that takes text commands over a bulk IN/OUT endpoint pair, to write a firmware
 * image into SPIFI flash. Connect opens the session with endpoint lookup and sends two class
 * control requests. Program then runs batchmode, print and queryFlash, which fills Base, Page,
 * Blank and Buffer from the reply's SPIFI entry, and finally DownloadImage. Every command goes out
 * through SendCommand and is answered through ReadTillNoMoreData; any reply without LPC_OK raises
 * LpcScryptException. VerifyImage repeats the staging steps with verifyPage, relying on values
 * left by an earlier queryFlash.
 */
using Android.Content;
using Android.Hardware.Usb;
using System;

namespace TMM.FirmwareUpdate
{
    class LpcScryptDownload : UsbProcess
    {
        private static String LOG_TAG = typeof(LpcScryptDownload).Name;
        private UsbOtgSession session;
        /// <summary>
        /// This is static, so one parse result is shared by all instances and replaced by each
        /// queryFlash.
        /// </summary>
        private static FlashDevices flashDevices;
        /// <summary>
        /// Base and Page are numbers parsed from hex. Blank and Buffer stay as hex strings because
        /// they are pasted into dataSet commands, and Buffer also sets the chunk size.
        /// </summary>
        private long Base;
        private string Blank;
        private string Buffer;
        private long Page;

        public LpcScryptDownload(Context context) : base(context, LOG_TAG) { }

        public void Connect(UsbDevice lpScryptDownloadDevice)
        {
            // Passing false makes the session look for an interface with both an IN and an OUT
            // endpoint, which SendData and ReadTillNoMoreData need.
            session = CreateUsbOtgSession(lpScryptDownloadDevice, false);
            if (session == null)
            {
                throw new LpcScryptException(LOG_TAG + "Coudln't find LPCScrypt device");
            }

            Log.D(LOG_TAG, "Found LPCScrypt device");

            if (!SetControlLineState())
            {
                throw new LpcScryptException(LOG_TAG + "Couldn't control line state");
            }

            if (!SetLineEncoding())
            {
                throw new LpcScryptException(LOG_TAG + "Couldn't set line encoding");
            }

       }

        private bool SetControlLineState()
        {
            // This is control request 0x22 with value 0 and no data, so success is a zero-byte
            // transfer.
            return session.UsbControlTransfer(UsbAddressing.TypeClass | UsbAddressing.RecipientInterface | UsbAddressing.DirOut, 
                                              0x22, 
                                              0, 
                                              0, null, 
                                              0, 
                                              100) == 0;

        }

        private bool SetLineEncoding()
        {
            /* 8 bits data, no parity */
            byte[] lineEncoding = { (byte)0x80, 0x20, 0x00, 0x00, 0x00, 0x00, 0x08 };

            /* set the line coding*/
            int length = 7;
            // Success requires all 7 bytes of lineEncoding to be accepted.
            return length == session.UsbControlTransfer(UsbAddressing.TypeClass | UsbAddressing.RecipientInterface | UsbAddressing.DirOut, 
                                                        0x20, 
                                                        0, 
                                                        0, 
                                                        lineEncoding, 
                                                        length, 
                                                        100);
        }

        /// <summary>
        /// queryFlash must run before DownloadImage, which reads Base, Page, Blank and Buffer.
        /// Exceptions that are not LpcScryptException, such as a missing SPIFI key, pass through
        /// unchanged.
        /// </summary>
        public void Program(byte[] firmwareImg, long[] addresses)
        {
            Log.D(LOG_TAG, "Firmware length " + firmwareImg.Length.ToString());

            try
            {
                ExecuteBatchCommand();
                ExecutePrintCommand();
                ExecuteQueryFlashCommand();

                DownloadImage(firmwareImg, addresses);
            }
            catch (LpcScryptException e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Does nothing if Connect never created a session.
        /// </summary>
        public void CloseSession()
        {
            if (session != null)
            {
                session.CloseAll();
            }

        }

    /// <summary>
    /// The reply must contain LPC_OK. A timeout returns the text Timeout, so it also throws.
    /// </summary>
    private void ExecuteBatchCommand()
        {
            SendCommand("batchmode 1");
            String response = ReadTillNoMoreData();
            if (!response.Contains("LPC_OK"))
            {
                throw new LpcScryptException("Unable get ok response for 'batchmode 1 ' command" + response);
            }
        }

        public void ExecuteResetCoreCommand()
        {
            SendCommand("resetCore");
            String response = ReadTillNoMoreData();
            if (!response.Contains("LPC_OK"))
            {
                throw new LpcScryptException("Unable get ok response for 'resetCore' command" + response);
            }
        }


        /// <summary>
        /// Sends print with a fixed number and requires LPC_OK back, a round trip over the command
        /// channel before any flash work.
        /// </summary>
        private void ExecutePrintCommand()
        {
            int x = 12321;
            String cmd = "print " + x.ToString();

            SendCommand(cmd);
            String response = ReadTillNoMoreData();
            if (!response.Contains("LPC_OK"))
            {
                throw new LpcScryptException("Unable get ok response for 'print " + x.ToString() + " ' command; response=" + response);
            }
        }

        private void ExecuteQueryFlashCommand()
        {

            SendCommand("queryFlash");
            String response = ReadTillNoMoreData();
            if (!response.Contains("LPC_OK"))
            {
                throw new LpcScryptException("Unable get ok response for 'queryFlash ' command; response=" + response);
            }

            flashDevices = new FlashDevices();
            if (!flashDevices.ParseQueryFlashResult(response))
            {
                throw new LpcScryptException("Unable to parse the 'queryFlash ' result");
            }
            // Substring(2) drops the first two characters of each value before hex parsing. A
            // reply without a SPIFI device, or without one of these keys, throws
            // KeyNotFoundException from the dictionary indexer.
            Base  = long.Parse(flashDevices.deviceList["SPIFI"].keyValuePairs["Base"].Trim().Substring(2), System.Globalization.NumberStyles.HexNumber);
            Page  = long.Parse(flashDevices.deviceList["SPIFI"].keyValuePairs["Page"].Trim().Substring(2), System.Globalization.NumberStyles.HexNumber);
            Blank  = flashDevices.deviceList["SPIFI"].keyValuePairs["Blank"].Trim().Substring(2);
            Buffer = flashDevices.deviceList["SPIFI"].keyValuePairs["Buffer"].Trim().Substring(2);
        }

        /// <summary>
        /// Sends the image in chunks of Buffer bytes (read as hex). Each chunk is staged with
        /// dataSet, then databurst, then the raw bytes, and is then programmed at every address.
        /// Example: Buffer "1000" gives 4096-byte chunks, so a 10000-byte image goes as 4096, 4096
        /// and 1808. With Page 0x100, the last chunk needs 1808/256 = 7 remainder 16, so 8 pages.
        /// </summary>
        private void DownloadImage(byte[] firmwareImg, long[] addresses)
        {
            String clfmSectorBlankOffset = Blank;

            int dataSentIndex = 0;
            while (dataSentIndex < firmwareImg.Length)
            {
                int DATA_BUFFER_SIZE = int.Parse(Buffer, System.Globalization.NumberStyles.HexNumber);
                int toSend = Math.Min(firmwareImg.Length - dataSentIndex, DATA_BUFFER_SIZE);
                Log.D(LOG_TAG, "toSend = " + toSend.ToString());

                // Every chunk uses the same dataSet arguments, Buffer and Blank, exactly as read
                // from queryFlash.
                SendCommand("dataSet " + Buffer + " " + clfmSectorBlankOffset);

                String response = ReadTillNoMoreData();
                if (!response.Contains("LPC_OK"))
                {
                    throw new LpcScryptException("Unable get ok response for 'dataSet ' command; response=" + response);
                }

                long chksum = CalculateChecksum(firmwareImg, dataSentIndex, toSend);

                // Size and checksum are sent as uppercase hex with no prefix. databurst is
                // acknowledged first; the raw chunk is then sent and acknowledged separately.
                String cmd = "databurst " + toSend.ToString("X") + " 0 " + chksum.ToString("X");
                SendCommand(cmd);
                response = ReadTillNoMoreData();
                if (!response.Contains("LPC_OK"))
                {
                    throw new LpcScryptException("Unable get ok response for 'databurst ' command; response=" + response);
                }

                if (!SendData(firmwareImg, dataSentIndex, toSend))
                {
                    throw new LpcScryptException("Unable to copy firmware image");

                }

                response = ReadTillNoMoreData();
                if (!response.Contains("LPC_OK"))
                {
                    throw new LpcScryptException("Unable get ok response for copy firmware; response=" + response);
                }

                // Each entry of addresses is an offset from Base. The same chunk is programmed at
                // every entry, and an empty array programs nothing.
                foreach (long cmdAddress in addresses)
                {
                    long programPageAddress = Base + cmdAddress + dataSentIndex;
                    // This is ceiling division. A chunk that exactly fills whole pages, such as
                    // 4096 with Page 256, gives 16 with no extra page.
                    long numPages = toSend % Page == 0 ? toSend / Page : (toSend / Page) + 1;
                    cmd = "programPage " + programPageAddress.ToString("X") + " " + numPages.ToString("X");
                    SendCommand(cmd);

                    response = ReadTillNoMoreData();

                    if (!response.Contains("LPC_OK"))
                    {
                        throw new LpcScryptException("Unable get ok response for programPage command at " + cmdAddress.ToString() + "; response=" + response);
                    }
                }
                dataSentIndex += toSend;
                Log.D(LOG_TAG, "Sent " + toSend.ToString());
            }
        }

        /// <summary>
        /// Stages each chunk exactly as DownloadImage does, but checks it with verifyPage at every
        /// address instead of programming it. Base, Page, Blank and Buffer must already be set by a
        /// queryFlash on this instance.
        /// </summary>
        public void VerifyImage(byte[] firmwareImg, long[] addresses)
        {
            String clfmSectorBlankOffset = Blank;

            int dataSentIndex = 0;
            while (dataSentIndex < firmwareImg.Length)
            {
                int DATA_BUFFER_SIZE = int.Parse(Buffer, System.Globalization.NumberStyles.HexNumber);
                int toSend = Math.Min(firmwareImg.Length - dataSentIndex, DATA_BUFFER_SIZE);
                Log.D(LOG_TAG, "toSend = " + toSend.ToString());

                SendCommand("dataSet " + Buffer + " " + clfmSectorBlankOffset);

                String response = ReadTillNoMoreData();
                if (!response.Contains("LPC_OK"))
                {
                    throw new LpcScryptException("Unable get ok response for 'dataSet ' command; response=" + response);
                }

                long chksum = CalculateChecksum(firmwareImg, dataSentIndex, toSend);

                String cmd = "databurst " + toSend.ToString("X") + " 0 " + chksum.ToString("X");
                SendCommand(cmd);
                response = ReadTillNoMoreData();
                if (!response.Contains("LPC_OK"))
                {
                    throw new LpcScryptException("Unable get ok response for 'databurst ' command; response=" + response);
                }

                if (!SendData(firmwareImg, dataSentIndex, toSend))
                {
                    throw new LpcScryptException("Unable to copy firmware image");

                }

                response = ReadTillNoMoreData();
                if (!response.Contains("LPC_OK"))
                {
                    throw new LpcScryptException("Unable get ok response for copy firmware; response=" + response);
                }

                foreach (long cmdAddress in addresses)
                {
                    long verifyAddress = Base + cmdAddress + dataSentIndex;
                    long numPages = toSend % Page == 0 ? toSend / Page : (toSend / Page) + 1;
                    cmd = "verifyPage " + verifyAddress.ToString("X") + " " + numPages.ToString("X");
                    SendCommand(cmd);

                    response = ReadTillNoMoreData();

                    if (!response.Contains("LPC_OK"))
                    {
                        throw new LpcScryptException("Unable get ok response for verify command at " + cmdAddress.ToString() + "; response=" + response);
                    }
                }
                dataSentIndex += toSend;
                Log.D(LOG_TAG, "Sent " + toSend.ToString());
            }
        }

        /// <summary>
        /// Calculates the checksum.
        /// </summary>
        /// <param name="buf">firmware sent.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        private long CalculateChecksum(byte[] buf, int offset, int length)
        {
            // Adds up the range as little-endian 32-bit words, with a tail of 1 to 3 bytes filling
            // the low bytes of a last word. Example: bytes 01 02 03 04 05 give 0x04030201 + 0x05 =
            // 0x04030206. The int sum wraps on overflow in the default unchecked context.
            int checkSum = 0;

            for (int ii = offset; ii < offset + length; ii += 4)
            {
                int word = 0;
                // Length is not a multiple of 4.
                if ((length % 4) != 0)
                {
                    // and we are at the last word.
                    if (ii > (offset + length - 4))
                    {
                        // When length is not a multiple of 4, only the last word can start past
                        // offset+length-4, so this branch packs just the leftover bytes.
                        int remaining = length % 4;
                        int mask = 0x000000FF;

                        for (int jdx = 0; jdx < remaining; jdx++)
                        {
                            word = (word | ((buf[ii + jdx] << (jdx * 8)) & mask));
                            mask <<= 8;
                        }
                    }
                    else
                    {
                        word = ((int)((buf[ii + 3] << 24) & 0xFF000000) |
                               ((buf[ii + 2] << 16) & 0x00FF0000) |
                               ((buf[ii + 1] << 8) & 0x0000FF00) |
                                (buf[ii] & 0x000000FF));
                    }
                }
                else
                {
                    // Length is a multiple of 4.
                    word = ((int)((buf[ii + 3] << 24) & 0xFF000000) |
                                ((buf[ii + 2] << 16) & 0x00FF0000) |
                                ((buf[ii + 1] << 8) & 0x0000FF00) |
                                 (buf[ii] & 0x000000FF));

                }

                checkSum += word;

            }

            // The int sum is widened with sign extension and then masked, which yields its
            // unsigned 32-bit value; for example, -1 becomes 0xFFFFFFFF.
            long lowercheckSum = (0xFFFFFFFF) & checkSum;
            return lowercheckSum;
        }

        /**
        * Waits till the LPC sends a response.
        * @return The received data if any. Else returns "Timeout". */
        private String ReadTillNoMoreData()
        {

            // Reads in 100 ms bulk attempts for up to 5 seconds, counted from the first attempt,
            // appending the data as ASCII text. It returns as soon as the text contains LPC_
            // anywhere, so an LPC_ reply other than LPC_OK also ends the wait. Callers check for
            // LPC_OK themselves.
            int bytesRead;
            byte[] buffer = new byte[4096];
            long startMs = Hardware.uptimeMillis();
            // 5 Seconds.
            long timeoutMs = 5000;

            String strRead = "";
            do
            {
                bytesRead = session.BulkTransfer(session.endpointIN, buffer, buffer.Length, 100);
                // The session also returns -1 when it has no connection, so reads then repeat
                // until the timeout. continue inside a do-while still evaluates the loop
                // condition.
                if (bytesRead == -1)
                {
                    // Timeout, just ignore.
                    continue;
                }
                else if (bytesRead < 0)
                {
                    Log.D(LOG_TAG, "read command error= " + bytesRead.ToString());
                }
                else
                {
                    // We read something.
                    strRead += System.Text.Encoding.ASCII.GetString(buffer, 0, bytesRead);
                    Log.D(LOG_TAG, "Received from device: " + strRead);
                    // Accumulating text across reads lets a token that is split between two
                    // transfers still match.
                    if (strRead.Contains("LPC_"))
                    {
                        // Received a command.
                        return strRead;
                    }
                }

            } while (((Hardware.uptimeMillis() - startMs) <= timeoutMs));

            Log.D(LOG_TAG, "TIMEOUT waiting for data");
            // Callers see this text as a reply without LPC_OK and throw.
            return "Timeout";
        }


        private bool SendCommand(String command)
        {
            // Frames the command as '=' + command + carriage return, e.g. "=queryFlash\r".
            // Failures throw, so true is the only value returned.
            String cmd = "=" + command + "\r";
            byte[] data = System.Text.Encoding.ASCII.GetBytes(cmd);
            Log.D(LOG_TAG, "Sending command " + cmd);

            if (!(SendData(data, 0, data.Length)))
            {
                throw new LpcScryptException("Error in sending the command: " + command);
            }

            return true;

        }
        /// <summary>
        /// Sends in pieces no larger than the OUT endpoint's max packet size, each with a 100 ms
        /// timeout, advancing by the count actually sent. With a 64-byte max packet size, 130 bytes
        /// go as 64, 64 and 2 when each piece is fully accepted. Any zero or negative count fails
        /// the whole send.
        /// </summary>
        private bool SendData(byte[] buf, int offset, int length)
        {
            Log.D(LOG_TAG, "Sending " + length.ToString() + " bytes");
            int actual;
            int bytesSent = 0;

            while (bytesSent < length)
            {
                actual = session.BulkTransfer(session.endpointOUT, buf,
                                          offset + bytesSent, Math.Min(session.endpointOUT.MaxPacketSize, length - bytesSent), 100);
                if (actual <= 0)
                {
                    Log.D(LOG_TAG, "Data not sent");
                    return false;
                }

                bytesSent = bytesSent + actual;
            }

            return true;
        }



    }
}
