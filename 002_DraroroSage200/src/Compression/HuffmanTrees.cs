/// <summary>The decoding trees of a compressed block: literal/length symbols and distance symbols.</summary>
internal sealed class HuffmanTrees
{
    public HuffmanNode Literals;

    public HuffmanNode Distances;
}
