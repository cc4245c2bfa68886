/// <summary>
/// Plain pair of ints, Code and Length, with no behaviour.
/// </summary>
internal struct HuffmanCode
{
    public int Code;

    public int Length;
}
