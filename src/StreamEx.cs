/*
 * Encodes and decodes table names by XOR-ing each character with the string length plus its index,
 * on top of BinaryReader's length-prefixed strings.
 */
using System.IO;
using System.Text;

internal static class StreamEx
{
    internal static string ReadPackString(this BinaryReader r)
    {
        string str = r.ReadString();
        StringBuilder builder = new StringBuilder();
        int length = str.Length;
        for (int num2 = 0; num2 < length; num2++)
        {
            // XOR with the same key undoes itself, and the length does not change, so a
            // 3-character name uses keys 3, 4 and 5 in both directions.
            builder.Append((char) (str[num2] ^ (length + num2)));
        }
        return builder.ToString();
    }

    internal static void WritePackString(this BinaryWriter w, string str)
    {
        StringBuilder builder = new StringBuilder();
        int length = str.Length;
        for (int num2 = 0; num2 < length; num2++)
        {
            builder.Append((char) (str[num2] ^ (length + num2)));
        }
        str = builder.ToString();
        w.Write(str);
    }
}
