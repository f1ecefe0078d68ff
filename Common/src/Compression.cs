/*
 * GZip-compresses and decompresses whole byte arrays in memory, returning new arrays.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Common
{
	/// <summary>
	/// 文件压缩处理类
	/// Created:2008-09-01
	/// </summary>
	public class Compression
	{
		public static byte[] Compress(byte[] Data)
		{
			MemoryStream ms = new MemoryStream();
			GZipStream stream = new GZipStream(ms, CompressionMode.Compress, false);
			byte[] buffer = null;

			// Writes the whole input in one call. The GZip footer is written only when the stream
			// is closed, which is why ToArray comes after Close.
			stream.Write(Data, 0, Data.Length);

			// 当使用GZipStream 时， 需要先关闭其, 否则数据可能会出现不完整
			stream.Close();

			buffer = ms.ToArray();
			ms.Close();
			return buffer;
		}
		public static byte[] Decompress(byte[] CompressedData)
		{
			MemoryStream ms = new MemoryStream(CompressedData);
			GZipStream stream = new GZipStream(ms, CompressionMode.Decompress, false);

			MemoryStream msReader = new MemoryStream();
			// Reads 100 bytes at a time until Read returns 0, which marks the end of the
			// decompressed data.
			int bufferSize = 100;
			byte[] buffer = new byte[bufferSize];
			try
			{
				while (true)
				{
					int bytesRead = stream.Read(buffer, 0, bufferSize);
					if (bytesRead == 0)
					{
						break;
					}
					msReader.Write(buffer, 0, bytesRead);
				}
				buffer = msReader.ToArray();
			}
			catch (Exception catchException)
			{
				// Prints the message to the console and rethrows the same exception with its stack
				// intact; the finally block still closes all three streams.
				Console.WriteLine(catchException.Message);
				throw;
			}
			finally
			{
				stream.Close();
				ms.Close();
				msReader.Close();
			}
			return buffer;
		}
	}
}
