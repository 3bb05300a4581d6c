/*
 * Defines bit flags for packet options, the default option sets per direction, and helpers that
 * each test one bit of an option value.
 */
using System;

namespace RalnoNor
{
    public class PacketConstant
    {
        public PacketConstant() { }

        /// <summary>
        /// Each flag is a distinct bit, so flags combine with OR; for 0x0003, IsDataCRC and
        /// IsCompress return true and IsEncrypt returns false.
        /// </summary>
        public static readonly UInt16 PACKET_OPTION_NONE			= 0x0000;
        public static readonly UInt16 PACKET_OPTION_DATA_CRC		= 0x0001;
        public static readonly UInt16 PACKET_OPTION_COMPRESS		= 0x0002;
        public static readonly UInt16 PACKET_OPTION_ENCRYPTION		= 0x0004;
        public static readonly UInt16 PACKET_OPTION_CRC_DEFAULT		= 0x0008;
        public static readonly UInt16 PACKET_OPTION_CRC_MD5			= 0x0010;

        /// <summary>
        /// Both direction defaults equal the compress bit, 0x0002.
        /// </summary>
        public static readonly UInt16 PACKET_OPTION_S2C = PACKET_OPTION_COMPRESS;
        public static readonly UInt16 PACKET_OPTION_C2S = PACKET_OPTION_COMPRESS;
        public static readonly UInt16 PACKET_OPTION_SERVER = PACKET_OPTION_NONE;

        public static readonly Int32 PACKET_COMPRESS_LIMIT = 1024;

        /// <summary>
        /// Other bits are ignored, so 0x0011 still reports true.
        /// </summary>
        public static bool IsDataCRC(uint option)
        {
            return ((option & PACKET_OPTION_DATA_CRC) != 0);
        }

        public static bool IsEncrypt(uint option)
        {
            return ((option & PACKET_OPTION_ENCRYPTION) != 0);
        }

        public static bool IsCompress(uint option)
        {
            return ((option & PACKET_OPTION_COMPRESS) != 0);
        }

    }
}
