/// <summary>A node of a decoding tree: a leaf holds a symbol, an inner node the branches for a 0 and a 1 bit.</summary>
internal sealed class HuffmanNode
{
    public HuffmanNode Zero;

    public HuffmanNode One;

    public int Value = -1;

    public bool IsLeaf => Value >= 0;
}
