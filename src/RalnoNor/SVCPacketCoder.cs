/*
 * Encodes and decodes the server-client packet header, which holds a code and then a body length.
 * BinaryWriter writes the two fields, and BinaryReader reads them back as two little-endian 16-bit
 * integers, 4 bytes in all.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;

namespace RalnoNor
{
    public sealed class SVCPacketCoder
    {
        public SVCPacketCoder()
        {

        }

        // 서버-클라이언트간 통신을 위한 패킷 헤더를 바이트열로 변환
        static public byte[] EncodeHeader(SVCPacketHeader pktHeader)
        {
            byte[] byteBuffer;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(memoryStream);
                writer.Write(pktHeader.code);
                writer.Write(pktHeader.bodyLength);
                writer.Flush();
                byteBuffer = memoryStream.ToArray();
            }

            return byteBuffer;
        }

        // 바이트열로 부터 서버-클라이언트간 통신을 위한 패킷 헤더로 변환
        static public SVCPacketHeader DecodeHeader(byte[] headerBuffer)
        {
            // Throws EndOfStreamException if the buffer holds fewer than 4 bytes. EncodeHeader
            // produces this layout only when code and bodyLength are declared as short.
            Stream inputStream = new MemoryStream(headerBuffer, 0, headerBuffer.Length, false);
            BinaryReader inputReader = new BinaryReader(inputStream);
            short iCode = inputReader.ReadInt16();
            short iBodyLength = inputReader.ReadInt16();
            SVCPacketHeader pktHeader = new SVCPacketHeader(iCode, iBodyLength);

            return pktHeader;
        }
    }
}
