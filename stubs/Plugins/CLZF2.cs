// Stands in for the CLZF2 plug-in: LZF compression (the liblzf block format) of byte arrays,
// as src/RalnoNor/CompressManager.cs calls it. Both calls return the number of bytes written
// to output, or 0 when output is too small (the caller then retries with a larger buffer).
using System;
using System.IO;

public static class CLZF2
{
	const int HashLog = 14;
	const int MaxLiteral = 32;
	const int MaxOffset = 1 << 13;
	const int MaxMatch = (1 << 8) + 8;

	/// <summary>
	/// LZF stream: a control byte below 32 is followed by that many plus one literal bytes; any
	/// other gives a back reference: length - 2 in its top 3 bits (7 = one more length byte
	/// follows), the high 5 bits of the distance - 1 in its low bits, then the low distance byte.
	/// </summary>
	public static int lzf_compress(byte[] input, ref byte[] output)
	{
		int inLen = input.Length;
		int outLen = output.Length;
		int[] table = new int[1 << HashLog];
		for (int i = 0; i < table.Length; i++)
		{
			table[i] = -1;
		}

		int ip = 0;
		int lit = 0;
		int litStart = 0;
		int op = 1;
		if (op > outLen)
		{
			return 0;
		}
		while (ip < inLen)
		{
			if (ip + 2 < inLen)
			{
				int h = Hash(input, ip);
				int r = table[h];
				table[h] = ip;
				int off = ip - r - 1;
				if (r >= 0 && off < MaxOffset && input[r] == input[ip] && input[r + 1] == input[ip + 1] && input[r + 2] == input[ip + 2])
				{
					int maxLen = Math.Min(MaxMatch, inLen - ip);
					int len = 3;
					while (len < maxLen && input[r + len] == input[ip + len])
					{
						len++;
					}

					// Close the literal run before the reference (drop its control byte if empty).
					if (lit > 0)
					{
						output[litStart] = (byte)(lit - 1);
					}
					else
					{
						op--;
					}
					int l = len - 2;
					if (op + (l < 7 ? 2 : 3) > outLen)
					{
						return 0;
					}
					if (l < 7)
					{
						output[op++] = (byte)((l << 5) | (off >> 8));
					}
					else
					{
						output[op++] = (byte)((7 << 5) | (off >> 8));
						output[op++] = (byte)(l - 7);
					}
					output[op++] = (byte)off;

					for (int k = 1; k < len && ip + k + 2 < inLen; k++)
					{
						table[Hash(input, ip + k)] = ip + k;
					}
					ip += len;

					lit = 0;
					litStart = op++;
					if (op > outLen && ip < inLen)
					{
						return 0;
					}
					continue;
				}
			}

			if (op >= outLen)
			{
				return 0;
			}
			output[op++] = input[ip++];
			lit++;
			if (lit == MaxLiteral)
			{
				output[litStart] = (byte)(lit - 1);
				lit = 0;
				litStart = op++;
				if (op > outLen && ip < inLen)
				{
					return 0;
				}
			}
		}
		if (lit > 0)
		{
			output[litStart] = (byte)(lit - 1);
		}
		else
		{
			op--;
		}
		return op;
	}

	public static int lzf_decompress(byte[] input, ref byte[] output)
	{
		int inLen = input.Length;
		int outLen = output.Length;
		int ip = 0;
		int op = 0;
		while (ip < inLen)
		{
			int ctrl = input[ip++];
			if (ctrl < MaxLiteral)
			{
				int len = ctrl + 1;
				if (ip + len > inLen)
				{
					throw new InvalidDataException("LZF literal run past the end of the input");
				}
				if (op + len > outLen)
				{
					return 0;
				}
				Buffer.BlockCopy(input, ip, output, op, len);
				ip += len;
				op += len;
			}
			else
			{
				int len = ctrl >> 5;
				if (len == 7)
				{
					if (ip >= inLen)
					{
						throw new InvalidDataException("LZF reference past the end of the input");
					}
					len += input[ip++];
				}
				if (ip >= inLen)
				{
					throw new InvalidDataException("LZF reference past the end of the input");
				}
				int r = op - ((ctrl & 0x1f) << 8) - input[ip++] - 1;
				len += 2;
				if (r < 0)
				{
					throw new InvalidDataException("LZF reference before the start of the output");
				}
				if (op + len > outLen)
				{
					return 0;
				}
				// Byte by byte: a reference may overlap the bytes it produces.
				for (int k = 0; k < len; k++)
				{
					output[op++] = output[r++];
				}
			}
		}
		return op;
	}

	static int Hash(byte[] data, int i)
	{
		int v = (data[i] << 16) | (data[i + 1] << 8) | data[i + 2];
		return (int)(((uint)v * 2654435761u) >> (32 - HashLog));
	}
}
