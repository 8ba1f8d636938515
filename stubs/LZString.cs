// Stand-in for the lz-string library, which no NuGet registry here serves: a working replacement of
// the two members that MvSavedGame calls, written from the format. RPG Maker MV writes its saves
// with lz-string's base64 form, and these read and write that form.
using System.Collections.Generic;
using System.Text;

public static class LZString
{
    private const string Base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";

    public static string compressToBase64(string input)
    {
        if (input == null)
            return "";

        var result = Compress(input, 6, value => Base64Chars[value]);
        // The output is padded with '=' to a multiple of four characters.
        return result.PadRight((result.Length + 3) / 4 * 4, '=');
    }

    public static string decompressFromBase64(string input)
    {
        if (input == null)
            return "";
        if (input == "")
            return null;

        return Decompress(input.Length, 32, index => index < input.Length ? Base64Chars.IndexOf(input[index]) : 0);
    }

    /// <summary>
    /// LZW over UTF-16 code units. Codes 0 and 1 bring in a new character of 8 or 16 bits, 2 ends
    /// the stream, and 3 up are dictionary entries. Each code is written with as many bits as the
    /// dictionary needs, lowest bit first, and the bits are packed bitsPerChar to an output
    /// character, highest bit first.
    /// </summary>
    private static string Compress(string input, int bitsPerChar, System.Func<int, char> toChar)
    {
        var dictionary = new Dictionary<string, int>();
        var newChars = new HashSet<string>();
        var output = new StringBuilder();
        int dictSize = 3, numBits = 2, enlargeIn = 2;
        int buffer = 0, bufferBits = 0;

        void WriteBits(int value, int count)
        {
            for (var i = 0; i < count; i++)
            {
                buffer = (buffer << 1) | (value & 1);
                value >>= 1;
                if (++bufferBits == bitsPerChar)
                {
                    output.Append(toChar(buffer));
                    buffer = 0;
                    bufferBits = 0;
                }
            }
        }

        void CountCode()
        {
            if (--enlargeIn == 0)
            {
                enlargeIn = 1 << numBits;
                numBits++;
            }
        }

        void WritePhrase(string phrase)
        {
            if (newChars.Remove(phrase))
            {
                // A character seen for the first time is written in full.
                var code = (int)phrase[0];
                var wide = code > 255;
                WriteBits(wide ? 1 : 0, numBits);
                WriteBits(code, wide ? 16 : 8);
                CountCode();
            }
            else
            {
                WriteBits(dictionary[phrase], numBits);
            }
            CountCode();
        }

        var w = "";
        foreach (var c in input)
        {
            var s = c.ToString();
            if (!dictionary.ContainsKey(s))
            {
                dictionary[s] = dictSize++;
                newChars.Add(s);
            }

            var wc = w + s;
            if (dictionary.ContainsKey(wc))
            {
                w = wc;
            }
            else
            {
                WritePhrase(w);
                dictionary[wc] = dictSize++;
                w = s;
            }
        }

        if (w != "")
            WritePhrase(w);

        WriteBits(2, numBits);
        // Zero bits fill the last character; when none is begun, a whole zero character follows.
        do
            WriteBits(0, 1);
        while (bufferBits != 0);

        return output.ToString();
    }

    private static string Decompress(int length, int resetValue, System.Func<int, int> nextValue)
    {
        var dictionary = new List<string> { "", "", "" };
        var output = new StringBuilder();
        int numBits = 3, enlargeIn = 4;
        int value = nextValue(0), position = resetValue, index = 1;

        int ReadBits(int count)
        {
            var bits = 0;
            for (var i = 0; i < count; i++)
            {
                if ((value & position) != 0)
                    bits |= 1 << i;
                position >>= 1;
                if (position == 0)
                {
                    position = resetValue;
                    value = nextValue(index++);
                }
            }
            return bits;
        }

        string ReadChar(int code)
        {
            return code == 2 ? null : ((char)ReadBits(code == 0 ? 8 : 16)).ToString();
        }

        var w = ReadChar(ReadBits(2));
        if (w == null)
            return "";
        dictionary.Add(w);
        output.Append(w);

        while (true)
        {
            if (index > length)
                return "";

            var code = ReadBits(numBits);
            if (code < 3)
            {
                var c = ReadChar(code);
                if (c == null)
                    return output.ToString();
                dictionary.Add(c);
                code = dictionary.Count - 1;
                enlargeIn--;
            }

            if (enlargeIn == 0)
            {
                enlargeIn = 1 << numBits;
                numBits++;
            }

            string entry;
            if (code < dictionary.Count)
                entry = dictionary[code];
            else if (code == dictionary.Count)
                entry = w + w[0];
            else
                return null;

            output.Append(entry);
            dictionary.Add(w + entry[0]);
            enlargeIn--;
            w = entry;

            if (enlargeIn == 0)
            {
                enlargeIn = 1 << numBits;
                numBits++;
            }
        }
    }
}
