public class TGPacketS2CSystemMessage
{
    public string message;

    public TGPacketS2CSystemMessage()
    { }

    public TGPacketS2CSystemMessage(string p_message)
    {
        message = p_message;
    }

    public TGPacketS2CSystemMessage(TGPacketS2CSystemMessage p_TGPacketS2CSystemMessage)
    {
        message = p_TGPacketS2CSystemMessage.message;
    }

    public object Clone()
    {
        return base.MemberwiseClone();
    }

	public void StreamEncoding(System.IO.BinaryWriter output) {
		// Null is sent as an empty string, which leaves the field empty after encoding.
		if(message == null)
		{
			message = string.Empty;
		}
		var v = System.Text.Encoding.UTF8.GetBytes(message);
		// The prefix is a 4-byte little-endian count of UTF-8 bytes, not characters, so "é" gives
		// 2.
		output.Write(v.Length);output.Write(v);
	}

	public void StreamDecoding(System.IO.BinaryReader src) {
		var remaining_8f779eee_438f_4314_b8f9_8377f2f008e2 = src.ReadInt32();
		if(remaining_8f779eee_438f_4314_b8f9_8377f2f008e2 < 0)
		{
			throw new System.IO.IOException("Invalid string length in packet.");
		}
		var stream_8f779eee_438f_4314_b8f9_8377f2f008e2 = src.BaseStream;
		// Only a seekable stream can be checked here, so a corrupt length fails before a large
		// buffer is allocated.
		if(stream_8f779eee_438f_4314_b8f9_8377f2f008e2 != null && stream_8f779eee_438f_4314_b8f9_8377f2f008e2.CanSeek
			&& remaining_8f779eee_438f_4314_b8f9_8377f2f008e2 > stream_8f779eee_438f_4314_b8f9_8377f2f008e2.Length - stream_8f779eee_438f_4314_b8f9_8377f2f008e2.Position)
		{
			throw new System.IO.EndOfStreamException("String length exceeds remaining packet data.");
		}
		var buf_8f779eee_438f_4314_b8f9_8377f2f008e2 = new byte[remaining_8f779eee_438f_4314_b8f9_8377f2f008e2];
		var offset_8f779eee_438f_4314_b8f9_8377f2f008e2 = 0;
		while(offset_8f779eee_438f_4314_b8f9_8377f2f008e2 < remaining_8f779eee_438f_4314_b8f9_8377f2f008e2)
		{
			var read_8f779eee_438f_4314_b8f9_8377f2f008e2 = src.Read(buf_8f779eee_438f_4314_b8f9_8377f2f008e2, offset_8f779eee_438f_4314_b8f9_8377f2f008e2, remaining_8f779eee_438f_4314_b8f9_8377f2f008e2 - offset_8f779eee_438f_4314_b8f9_8377f2f008e2);
			if(read_8f779eee_438f_4314_b8f9_8377f2f008e2 <= 0)
			{
				throw new System.IO.EndOfStreamException("String length exceeds remaining packet data.");
			}
			offset_8f779eee_438f_4314_b8f9_8377f2f008e2 += read_8f779eee_438f_4314_b8f9_8377f2f008e2;
		}
		message = System.Text.Encoding.UTF8.GetString(buf_8f779eee_438f_4314_b8f9_8377f2f008e2);
	}
}
