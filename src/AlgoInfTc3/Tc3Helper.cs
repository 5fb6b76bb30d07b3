using AlgoFoundation;
using DataIO.Logger;
using System;
using System.Text;
using ViperExceptions;

namespace AlgoInfTc3
{
    /// <summary>
    /// Static helpers for hex logging, packing uints in little- and big-endian order, and handling
    /// the UCB confirmation code.
    /// </summary>
    public class Tc3Helper
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Placeholder for diagnostic line output; does nothing.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void WriteDebugLine(string format, params object[] args)
        {
        }

        /// <summary>
        /// Placeholder for diagnostic text and buffer output; does nothing.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="buffer"></param>
        /// <param name="args"></param>
        public static void WriteDebugTextAndBuffer(string format, byte[] buffer, params object[] args)
        {
        }

        /// <summary>
        /// Writes the buffer to the log. headerFirst denotes if the first 4 bytes are a header and should be written seperatly from the rest
        /// </summary>
        /// <param name="startText"></param>
        /// <param name="buffer"></param>
        /// <param name="headerFirst">If true splits the first 4 bytes from the rest of the buffer</param>
        public static void WriteBufferToLogFile(string startText, byte[] buffer, bool headerFirst = false)
        {
            int index = 0;
            StringBuilder sb = new StringBuilder();
            sb.Append(startText);

            if (buffer != null)
            {
                foreach (byte b in buffer)
                {
                    sb.Append($"{b:X2} ");
                    ++index;

                    // Headers for the SSW Reads
                    if (headerFirst && index == 4)
                    {
                        // The first 4 bytes go out as their own log line and the count restarts,
                        // so the 32-byte lines that follow line up with the payload.
                        Logger.Info(sb.ToString());
                        sb = new StringBuilder();
                        headerFirst = false;
                        index = 0;
                    }
                    else if (index % 32 == 0)
                    {
                        // Ordinary lines hold 32 bytes. For example, 70 bytes without a header
                        // give lines of 32, 32 and 6.
                        Logger.Info(sb.ToString());
                        sb = new StringBuilder();
                    }

                    // Logging stops after 512 bytes counted since the header split. A 1000-byte
                    // buffer logs 512 bytes, or 516 with headerFirst.
                    if (index >= 512)
                        break;
                }
            }

            // Flushes the last partial line. With a null buffer only startText is logged.
            if (sb.Length > 0)
            {
                Logger.Info(sb.ToString());
            }
        }

        /// converts a byte[] to a string representation (for debug purposes)
        public static string ConvertByteArrayToString(byte[] buffer, string prefix = "")
        {
            // buffer must not be null, because foreach on null throws. The prefix goes before
            // every byte: "0x" with {0x1A, 0x02} gives "0x1A0x02".
            var stringRepresentation = new StringBuilder();

            foreach (byte b in buffer)
            {
                stringRepresentation.Append($"{prefix}{b:X2}");
            }
            return stringRepresentation.ToString();
        }

        /// <summary>
        /// Converts given Byte arrar to string represenattion
        /// </summary>
        /// <param name="data">byte[] to convert</param>
        /// <returns>String representation of the given byte array</returns>
        public static string ConvertByteArrayToHexString(byte[] data)
        {
            // {0x1A, 0x02} gives "1A02". BitConverter.ToString throws ArgumentNullException on
            // null.
            return BitConverter.ToString(data).Replace("-", "");
        }

        /// <summary>
        /// Extracts uint contents, LSB first.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static uint UintFromByteArray(byte[] array, uint offset)
        {
            // Needs offset + 4 <= array.Length, otherwise IndexOutOfRangeException. Bytes 78 56 34
            // 12 give 0x12345678.
            return (uint)array[offset + 0] + ((uint)array[offset + 1] << 8) + ((uint)array[offset + 2] << 16) + ((uint)array[offset + 3] << 24);
        }

        /// <summary>
        /// Extracts uint contents, MSB first.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static uint UintFromByteArrayBigEndian(byte[] array, uint offset)
        {
            // Same bounds rule as the little-endian version. Bytes 78 56 34 12 give 0x78563412.
            return (((uint)array[offset + 0]) << 24) + (((uint)array[offset + 1]) << 16) + (((uint)array[offset + 2]) << 8) + ((uint)array[offset + 3]);
        }

        /// <summary>
        /// Add uint value to a byte[] buffer at offset. The uint is writen with the LSB first
        /// </summary>
        /// <param name="uintValue">32 bit value to write</param>
        /// <param name="byteArray">Buffer to write into</param>
        /// <param name="offset">Offset in array</param>
        /// <returns></returns>
        public static byte[] ByteArrayFromUint(uint uintValue, ref byte[] byteArray, uint offset = 0)
        {
            // Ensure that buffer is big enough
            if (byteArray.Length < offset + 4)
                throw new ViperException(ErrorCodes.Algo_FactoryOverflow,
                    "Result byte array too short for uint value.");

            // The check above guarantees the 4 bytes fit. 0x12345678 is stored as 78 56 34 12. The
            // caller's array is modified in place and also returned.
            byteArray[offset] = (byte)(uintValue & 0x000000FF);
            byteArray[offset + 1] = (byte)((uintValue & 0x0000FF00) >> 8);
            byteArray[offset + 2] = (byte)((uintValue & 0x00FF0000) >> 16);
            byteArray[offset + 3] = (byte)((uintValue & 0xFF000000) >> 24);
            return byteArray;
        }

        // Check if UCB has been locked
        // Test the UCB_CONFIRMATION bytes in the UCB
        public static bool CheckUcbConfirmationState(byte[] origUcbData)
        {
            // origUcbData must hold at least UCB_CONFIRMATION_CODE_OFFSET + 4 bytes.
            uint ucbConfirm = UintFromByteArray(origUcbData, Tc3Const.UCB_CONFIRMATION_CODE_OFFSET);
            // True means the UCB already carries the unlocked or confirmed code, so no rewrite is
            // needed.
            if (ucbConfirm == Tc3Const.UCB_UNLOCKED_CODE || ucbConfirm == Tc3Const.UCB_CONFIRMED_CODE)
                return true;    // No update

            return false;   // Need an update on the UCB
        }

        /// <summary>
        /// Writes the UNLOCKED_CODE into a the modified UCB.
        /// </summary>
        /// <param name="origUcbData">The original UCB data if available - empty buffer otherwise</param>
        /// <returns>The modified UCB</returns>
        public static byte[] CreateUcbWithUnlockedCode(byte[] origUcbData)
        {
            // Create modified in a data block that is zero filled
            byte[] copyUcbData = new byte[Tc3Const.UCB_SECTOR_SIZE];
            // Copy orig data to ensure no unwanted data is in this block
            if (origUcbData != null)
                Array.Copy(origUcbData, copyUcbData, Math.Min(origUcbData.Length, Tc3Const.UCB_SECTOR_SIZE));
            else
                for (int index = 0; index < copyUcbData.Length; ++index)
                    copyUcbData[index] = 0x00;
            // Write unlocked code in the UCB_CONFIRMATION code
            ByteArrayFromUint(Tc3Const.UCB_UNLOCKED_CODE, ref copyUcbData, Tc3Const.UCB_CONFIRMATION_CODE_OFFSET);
            // The result is always UCB_SECTOR_SIZE bytes. Longer input is cut off, shorter or null
            // input leaves zeros, and only the 4 confirmation code bytes are overwritten. The
            // sector must hold offset + 4 bytes, or ByteArrayFromUint throws.
            return copyUcbData;
        }
    }
}
