/*
 * XORs bytes in place with a rolling key. Each block of four bytes uses the key's bytes from low
 * to high, and the key then becomes key*7+3.
 */
namespace RpgMakerSaveEdit.Vx
{
	public static class CryptoUtil
	{
		public static void XorBytes(byte[] bytes, int localKey)
		{
			var j = 0;
			for (int i = 0; i < bytes.Length; i += 1)
			{
				if (j == 4)
				{
					j = 0;
					localKey *= 7;
					localKey += 3;
				}
				bytes[i] ^= (byte)(localKey >> (j * 8));
				j += 1;
			}
		}
	}
}
