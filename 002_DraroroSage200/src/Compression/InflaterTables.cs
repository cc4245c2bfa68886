/*
 * Holds the fixed DEFLATE tables and turns code lengths into canonical codes and then into binary
 * decoding trees of HuffmanNode. The fixed literal/length and distance trees are built once, when
 * the class is first used.
 */
#region Using Directives

using System.IO;

#endregion

/// <summary>The fixed tables of the inflater (those of RFC 1951) and the building of its decoding trees.</summary>
internal static class InflaterTables
{
    /// <summary>
    /// The order in which a dynamic block header stores the lengths of the code-length alphabet's
    /// codes.
    /// </summary>
    public static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

    private static readonly int[] LengthBase = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };

    private static readonly int[] LengthExtraBits = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };

    /// <summary>
    /// Distance symbol i covers DistanceBase[i] up to that value plus 2^DistanceExtraBits[i] minus
    /// 1: symbol 4 has base 5 and 1 extra bit, so distances 5 to 6.
    /// </summary>
    public static readonly int[] DistanceBase = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };

    public static readonly int[] DistanceExtraBits = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };

    public static readonly HuffmanTrees FixedTrees = CreateFixedTrees();

    /// <summary>The base length and extra bits of a length symbol (257-285).</summary>
    public static void GetLengthBase(int Symbol, out int Base, out int ExtraBits)
    {
        int index = Symbol - 257;
        // Symbols 286 and 287 have fixed codes but no length entry, so they throw here, as do
        // literals below 257.
        if (index < 0 || index >= LengthBase.Length)
        {
            throw new InvalidDataException();
        }

        Base = LengthBase[index];
        ExtraBits = LengthExtraBits[index];
    }

    /// <summary>Codes of the given lengths, with their canonical code values assigned.</summary>
    public static HuffmanCode[] CreateCodes(int[] Lengths)
    {
        HuffmanCode[] codes = new HuffmanCode[Lengths.Length];
        for (int i = 0; i < Lengths.Length; i++)
        {
            codes[i].Length = Lengths[i];
        }

        AssignCodes(codes);
        return codes;
    }

    /// <summary>Gives each code of non-zero length its canonical value (shorter codes first, then in symbol order).</summary>
    public static void AssignCodes(HuffmanCode[] Codes)
    {
        int[] count = new int[16];
        foreach (HuffmanCode code in Codes)
        {
            // A length of 16 or more would fall outside this array; lengths must be 0 to 15.
            count[code.Length]++;
        }

        // Zero-length symbols have no code and must not push the starting values up.
        count[0] = 0;
        int[] next = new int[16];
        int value = 0;
        for (int bits = 1; bits < 16; bits++)
        {
            // Lengths {2, 1, 3, 3} give next[1]=0, next[2]=2 and next[3]=6, so the symbols get
            // codes 10, 0, 110 and 111.
            value = (value + count[bits - 1]) << 1;
            next[bits] = value;
        }

        for (int i = 0; i < Codes.Length; i++)
        {
            if (Codes[i].Length > 0)
            {
                Codes[i].Code = next[Codes[i].Length]++;
            }
        }
    }

    /// <summary>The decoding tree of the codes: each code's bits, most significant first, lead from the root to its symbol.</summary>
    public static HuffmanNode BuildTree(HuffmanCode[] Codes)
    {
        HuffmanNode root = new HuffmanNode();
        for (int symbol = 0; symbol < Codes.Length; symbol++)
        {
            HuffmanNode node = root;
            for (int bit = Codes[symbol].Length - 1; bit >= 0; bit--)
            {
                if (((Codes[symbol].Code >> bit) & 1) == 1)
                {
                    node = node.One ?? (node.One = new HuffmanNode());
                }
                else
                {
                    node = node.Zero ?? (node.Zero = new HuffmanNode());
                }
            }

            // For a zero-length code the inner loop never runs and node is the root, which must
            // not become a leaf.
            if (Codes[symbol].Length > 0)
            {
                node.Value = symbol;
            }
        }

        return root;
    }

    public static HuffmanTrees BuildTrees(HuffmanCode[] Literals, HuffmanCode[] Distances)
    {
        return new HuffmanTrees { Literals = BuildTree(Literals), Distances = BuildTree(Distances) };
    }

    private static HuffmanTrees CreateFixedTrees()
    {
        int[] literals = new int[288];
        for (int i = 0; i < 288; i++)
        {
            // The fixed literal/length lengths: 8 bits for 0-143, 9 for 144-255, 7 for 256-279 and
            // 8 for 280-287.
            literals[i] = i < 144 ? 8 : i < 256 ? 9 : i < 280 ? 7 : 8;
        }

        int[] distances = new int[30];
        for (int i = 0; i < 30; i++)
        {
            distances[i] = 5;
        }

        return BuildTrees(CreateCodes(literals), CreateCodes(distances));
    }
}
