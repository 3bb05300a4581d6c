/// <summary>
/// Carries one text message and serializes it as a four-byte length followed by that many UTF-8
/// bytes, and StreamDecoding reads back exactly the layout StreamEncoding writes.
/// </summary>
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
		// A null message is replaced in the field itself, so it is sent with length 0.
		if(message == null)
		{
			message = string.Empty;
		}
		var v = System.Text.Encoding.UTF8.GetBytes(message);
		output.Write(v.Length);output.Write(v);
	}

	public void StreamDecoding(System.IO.BinaryReader src) {
		var remaining = src.ReadInt32();
		if(remaining < 0)
		{
			throw new System.IO.IOException("Invalid string length in packet.");
		}
		var stream = src.BaseStream;
		// The length check runs only on seekable streams; otherwise the read loop below catches
		// truncated data.
		if(stream != null && stream.CanSeek
			&& remaining > stream.Length - stream.Position)
		{
			throw new System.IO.EndOfStreamException("String length exceeds remaining packet data.");
		}
		var buf = new byte[remaining];
		var offset = 0;
		// Read may return fewer bytes than asked, so this loops until the buffer is filled.
		while(offset < remaining)
		{
			var read = src.Read(buf, offset, remaining - offset);
			if(read <= 0)
			{
				throw new System.IO.EndOfStreamException("String length exceeds remaining packet data.");
			}
			offset += read;
		}
		message = System.Text.Encoding.UTF8.GetString(buf);
	}
}
