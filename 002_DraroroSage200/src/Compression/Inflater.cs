/*
 * Decompresses a stream of Huffman-coded literals and back-references from one Stream into
 * another. Decompress drains a Decoder in 81,920-byte chunks. Decoder reads each block header (a
 * last-block flag and a four-bit type) through a BitReader, then either copies stored bytes or
 * decodes symbols with fixed or stream-supplied Huffman trees. Every output byte also goes into an
 * OutputWindow ring buffer that back-references copy from. A back-reference longer than the
 * caller's buffer is held in _copyLength and _distance and finished on the next Read.
 */
#region Using Directives

using System;
using System.IO;

#endregion

internal sealed class Inflater
{
    public static void Decompress(Stream Input, Stream Output)
    {
        byte[] buffer = new byte[81920];
        Decoder decoder = new Decoder(Input);

        int read;
        // Read returns 0 only after the last block is exhausted, so this loop ends at the end of
        // the compressed data.
        while ((read = decoder.Read(buffer, 0, buffer.Length)) > 0)
        {
            Output.Write(buffer, 0, read);
        }
    }

    public sealed class Decoder
    {
        private const int StoredBlock = 11;
        private const int FixedBlock = 9;
        private const int DynamicBlock = 7;
        private const int StoredLengthKey = 40817;
        private const int EndOfBlock = 256;
        private const int MaxLengthSymbol = 285;

        /// <summary>
        /// Ring buffer of recent output that back-references copy from; its size bounds the largest
        /// distance accepted.
        /// </summary>
        private readonly OutputWindow _window = new OutputWindow(32769);
        private readonly BitReader _input;
        private HuffmanTrees _trees;
        /// <summary>
        /// -1 means no block is open, so Read must read a header before decoding.
        /// </summary>
        private int _blockType = -1;
        /// <summary>
        /// _distance and _copyLength describe a back-reference copy still owed to the caller;
        /// _copyLength stays above zero when the caller's buffer filled before the copy ended.
        /// </summary>
        private int _distance = -1;
        private bool _lastBlock;
        /// <summary>
        /// Bytes still to copy from the current stored block.
        /// </summary>
        private int _storedRemaining;
        private long _blockStart;
        private long _blockPosition;
        private bool _finished;
        private int _copyLength;
        /// <summary>
        /// Set true for a stored block so the symbol-decoding path is skipped; for coded blocks it
        /// turns true when the end-of-block symbol is read.
        /// </summary>
        private bool _blockEnd;

        public Decoder(Stream Input)
        {
            _input = new BitReader(Input);
        }

        /// <summary>
        /// Fills Buffer from the current block, opening new blocks as each runs dry, and returns
        /// fewer than Count bytes only when the last block has ended.
        /// </summary>
        public int Read(byte[] Buffer, int Offset, int Count)
        {
            if (Count == 0 || _finished)
            {
                return 0;
            }

            int total = 0;
            while (total < Count)
            {
                // A false result means the previous block carried the last-block flag, so decoding
                // stops for good.
                while (_blockType < 0 && !_finished)
                {
                    _finished = !ReadBlockHeader();
                }

                if (_finished)
                {
                    break;
                }

                int read = ReadFromBlock(Buffer, Offset + total, Count - total);
                if (read > 0)
                {
                    total += read;
                }
                else
                {
                    // A block that yields nothing is spent, so the next pass reads a new header; a
                    // header with any other type value also lands here, because ReadFromBlock
                    // returns 0 for it.
                    _blockType = -1;
                }
            }

            return total;
        }

        /// <summary>
        /// Discards up to Count decoded bytes in 1024-byte steps; returns true if all were skipped,
        /// false if the data ended first.
        /// </summary>
        public bool Skip(int Count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while (Count > 0 && (read = Read(buffer, 0, Math.Min(1024, Count))) > 0)
            {
                Count -= read;
            }

            return Count <= 0;
        }

        public void ReadToEnd()
        {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0)
            {
            }
        }

        private bool ReadBlockHeader()
        {
            if (_lastBlock)
            {
                return false;
            }

            // Positions are bit offsets, since BitReader counts bits.
            _blockStart = _input.Position;
            _lastBlock = _input.ReadBits(1) > 0;
            _blockType = _input.ReadBits(4);

            if (_blockType == StoredBlock)
            {
                // Stored data starts on a byte boundary, so the unread bits of the current byte
                // are dropped; the 16-bit length that follows is XORed with StoredLengthKey.
                _input.AlignToByte();
                int length = _input.ReadBits(16) ^ StoredLengthKey;
                _storedRemaining = length;
                _trees = null;
                _blockEnd = true;
            }
            else if (_blockType == FixedBlock)
            {
                _storedRemaining = 0;
                _trees = InflaterTables.FixedTrees;
                _blockEnd = false;
            }
            else if (_blockType == DynamicBlock)
            {
                HuffmanCode[] literals;
                HuffmanCode[] distances;
                ReadDynamicCodes(_input, out literals, out distances);
                _storedRemaining = 0;
                _trees = InflaterTables.BuildTrees(literals, distances);
                _blockEnd = false;
            }

            _blockPosition = _input.Position;
            return true;
        }

        /// <summary>
        /// Returns how many bytes were written into Buffer; 0 means the block has nothing left.
        /// </summary>
        private int ReadFromBlock(byte[] Buffer, int Offset, int Count)
        {
            int start = Offset;

            if (_blockType == StoredBlock)
            {
                if (_storedRemaining > 0)
                {
                    int length = Math.Min(Count, _storedRemaining);
                    _input.ReadBytes(Buffer, Offset, length);
                    _window.Write(Buffer, Offset, length);
                    _storedRemaining -= length;
                    Count -= length;
                    Offset += length;
                }
            }
            else if (!_blockEnd)
            {
                // Finishes any back-reference left over from the previous call before new symbols
                // are decoded.
                if (_copyLength > 0)
                {
                    CopyFromWindow(Buffer, ref Offset, ref Count);
                }

                if (Count > 0)
                {
                    do
                    {
                        int symbol = DecodeSymbol(_input, _trees.Literals);
                        _blockEnd = symbol == EndOfBlock;
                        if (_blockEnd)
                        {
                            break;
                        }

                        if (symbol < EndOfBlock)
                        {
                            Buffer[Offset++] = (byte)symbol;
                            _window.WriteByte((byte)symbol);
                            Count -= 1;
                            continue;
                        }

                        // Symbols from 257 up to MaxLengthSymbol start a back-reference: a length
                        // code with extra bits, then a distance symbol from the distance tree.
                        if (symbol <= MaxLengthSymbol)
                        {
                            int length = ReadLength(_input, symbol);
                            int distance = ReadDistance(_input, _trees.Distances);
                            // The distance must fall inside the window and not reach before the
                            // first byte ever written; after 10 bytes of output, a distance of 11
                            // throws.
                            if (distance <= 0 || distance > _window.Size || distance > _window.TotalWritten)
                            {
                                throw new InvalidDataException();
                            }

                            _distance = distance;
                            _copyLength = length;
                            CopyFromWindow(Buffer, ref Offset, ref Count);
                        }
                    }
                    while (Count > 0);
                }
            }

            _blockPosition = _input.Position;
            return Offset - start;
        }

        /// <summary>
        /// When the distance is shorter than the length, the copy overlaps itself, so only
        /// Math.Min(length, distance) bytes are fetched and then repeated: distance 2 over output
        /// "ab" with length 5 fetches "ab" and writes "ab", "ab", "a". Each piece also goes into
        /// the window, which keeps window and output in step. Count and _copyLength shrink by what
        /// fits now, and the rest waits for the next call.
        /// </summary>
        private void CopyFromWindow(byte[] Buffer, ref int Offset, ref int Count)
        {
            int length = Math.Min(_copyLength, Count);
            byte[] chunk = _window.GetBytes(_distance, Math.Min(length, _distance));
            Count = Count - length;
            _copyLength -= length;

            while (length > chunk.Length)
            {
                Array.Copy(chunk, 0, Buffer, Offset, chunk.Length);
                Offset = Offset + chunk.Length;
                length -= chunk.Length;
                _window.Write(chunk, 0, chunk.Length);
            }

            Array.Copy(chunk, 0, Buffer, Offset, length);
            Offset = Offset + length;
            _window.Write(chunk, 0, length);
        }

        /// <summary>
        /// Walks the tree one bit at a time, a 1 bit going to One and a 0 bit to Zero, until it
        /// reaches a leaf; a missing branch means the bits match no code, and this throws
        /// InvalidDataException.
        /// </summary>
        private static int DecodeSymbol(BitReader Input, HuffmanNode Node)
        {
            while (Node != null && !Node.IsLeaf)
            {
                Node = Input.ReadBits(1) > 0 ? Node.One : Node.Zero;
            }

            if (Node == null)
            {
                throw new InvalidDataException();
            }

            return Node.Value;
        }

        /// <summary>
        /// The length is the table base for the symbol plus any extra bits, read from the stream as
        /// an unsigned number.
        /// </summary>
        private static int ReadLength(BitReader Input, int Symbol)
        {
            int lengthBase;
            int extraBits;
            InflaterTables.GetLengthBase(Symbol, out lengthBase, out extraBits);

            if (extraBits > 0)
            {
                return lengthBase + Input.ReadBits(extraBits);
            }

            return lengthBase;
        }

        /// <summary>
        /// The decoded symbol indexes DistanceBase and DistanceExtraBits, and any extra bits are
        /// added to the base.
        /// </summary>
        private static int ReadDistance(BitReader Input, HuffmanNode Tree)
        {
            int symbol = DecodeSymbol(Input, Tree);
            int distanceBase = InflaterTables.DistanceBase[symbol];
            int extraBits = InflaterTables.DistanceExtraBits[symbol];

            if (extraBits <= 0)
            {
                return distanceBase;
            }

            int extra = Input.ReadBits(extraBits);
            return distanceBase + extra;
        }

        /// <summary>
        /// The header gives 257–288 literal/length codes, 1–32 distance codes and 4–19 code-length
        /// codes. Code-length codes arrive in CodeLengthOrder order, and any not sent keep length
        /// 0.
        /// </summary>
        private void ReadDynamicCodes(BitReader Input, out HuffmanCode[] Literals, out HuffmanCode[] Distances)
        {
            int literalCount = Input.ReadBits(5) + 257;
            int distanceCount = Input.ReadBits(5) + 1;
            int codeLengthCount = Input.ReadBits(4) + 4;

            int[] order = InflaterTables.CodeLengthOrder;
            int[] codeLengths = new int[19];
            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengths[order[i]] = Input.ReadBits(3);
            }

            HuffmanNode codeLengthTree = InflaterTables.BuildTree(InflaterTables.CreateCodes(codeLengths));
            // Literal and distance lengths are read as one sequence and split afterwards, so a run
            // can cross from one set into the other.
            int[] lengths = ReadCodeLengths(Input, codeLengthTree, literalCount + distanceCount);

            Literals = new HuffmanCode[literalCount];
            for (int i = 0; i < literalCount; i++)
            {
                Literals[i].Length = lengths[i];
            }
            InflaterTables.AssignCodes(Literals);

            Distances = new HuffmanCode[distanceCount];
            for (int i = 0; i < distanceCount; i++)
            {
                Distances[i].Length = lengths[i + literalCount];
            }
            InflaterTables.AssignCodes(Distances);
        }

        /// <summary>
        /// Symbols 0–15 are lengths taken as they are. 16 repeats the previous length 3–6 times, 17
        /// gives 3–10 zeros and 18 gives 11–138 zeros. Zero runs only advance i, because the array
        /// starts zeroed, and i moves by the run minus one because the for loop adds one. A run
        /// that would pass Count, or a repeat with no previous length, throws.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader Input, HuffmanNode Tree, int Count)
        {
            int[] lengths = new int[Count];

            for (int i = 0; i < Count; i++)
            {
                int symbol = DecodeSymbol(Input, Tree);

                if (symbol < 16)
                {
                    lengths[i] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = Input.ReadBits(2) + 3;
                    if (i == 0 || i + repeat > Count)
                    {
                        throw new InvalidDataException();
                    }

                    for (int j = 0; j < repeat; j++)
                    {
                        lengths[i + j] = lengths[i - 1];
                    }
                    i += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int zeros = Input.ReadBits(3) + 3;
                    if (i + zeros > Count)
                    {
                        throw new InvalidDataException();
                    }

                    i += zeros - 1;
                }
                else if (symbol == 18)
                {
                    int zeros = Input.ReadBits(7) + 11;
                    if (i + zeros > Count)
                    {
                        throw new InvalidDataException();
                    }

                    i += zeros - 1;
                }
            }

            return lengths;
        }
    }

    /// <summary>
    /// Reads bits least significant first from a byte stream, keeping unread bits in _bits.
    /// Position counts bits consumed, including bytes taken by ReadBytes and bits dropped by
    /// AlignToByte.
    /// </summary>
    private sealed class BitReader
    {
        private uint _bits;
        private int _bitPosition;
        private int _bitCount;
        private readonly Stream _stream;

        internal long Position;

        internal BitReader(Stream Stream)
        {
            _stream = Stream;
        }

        internal int ReadBits(int Count)
        {
            Position += Count;

            // Loads whole bytes above the buffered bits until Count unread bits are available;
            // with 3 unread bits and Count 5, one byte is loaded. At end of stream ReadByte gives
            // -1, and the checked cast throws OverflowException.
            for (int needed = Count - (_bitCount - _bitPosition); needed > 0; needed -= 8)
            {
                _bits |= checked((uint)_stream.ReadByte()) << _bitCount;
                _bitCount += 8;
            }

            int result = (int)(_bits >> _bitPosition) & ((1 << Count) - 1);
            _bitPosition += Count;

            if (_bitCount == _bitPosition)
            {
                _bitCount = _bitPosition = 0;
                _bits = 0u;
                return result;
            }

            // Once a byte or more has been consumed, it is shifted out so the 32-bit buffer does
            // not fill up.
            if (_bitPosition >= 8)
            {
                _bits >>= _bitPosition;
                _bitCount -= _bitPosition;
                _bitPosition = 0;
            }

            return result;
        }

        internal void AlignToByte()
        {
            if (_bitCount != _bitPosition)
            {
                Position += _bitCount - _bitPosition;
            }

            _bitCount = _bitPosition = 0;
            _bits = 0u;
        }

        /// <summary>
        /// Reads straight from the stream and bypasses any bits still buffered, which is why stored
        /// blocks call AlignToByte first; a stream that ends early throws EndOfStreamException.
        /// </summary>
        internal void ReadBytes(byte[] Buffer, int Offset, int Count)
        {
            while (Count > 0)
            {
                int read = _stream.Read(Buffer, Offset, Count);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }

                Position += read << 3;
                Offset += read;
                Count -= read;
            }
        }
    }

    /// <summary>
    /// Circular buffer of the last Size bytes written; _position is where the next byte goes, and
    /// TotalWritten counts every byte ever written.
    /// </summary>
    private sealed class OutputWindow
    {
        private readonly byte[] _buffer;
        private int _position;

        internal int Size;
        internal long TotalWritten;

        internal OutputWindow(int Size)
        {
            this.Size = Size;
            _buffer = new byte[Size];
        }

        internal void WriteByte(byte Value)
        {
            _buffer[_position++] = Value;
            if (_position >= Size)
            {
                _position = 0;
            }

            TotalWritten++;
        }

        internal void Write(byte[] Data, int Offset, int Count)
        {
            TotalWritten += Count;

            // A write at least as large as the window keeps only its last Size bytes, stored from
            // index 0.
            if (Count >= Size)
            {
                Array.Copy(Data, Offset + Count - Size, _buffer, 0, Size);
                _position = 0;
                return;
            }

            // The write runs past the end of the buffer, so it is split and the remainder wraps to
            // the start.
            if (_position + Count > Size)
            {
                int first = Size - _position;
                int rest = _position + Count - Size;
                Array.Copy(Data, Offset, _buffer, _position, first);
                Array.Copy(Data, Offset + first, _buffer, 0, rest);
                _position = rest;
                return;
            }

            Array.Copy(Data, Offset, _buffer, _position, Count);
            _position += Count;
            if (_position == Size)
            {
                _position = 0;
            }
        }

        /// <summary>
        /// Returns Count bytes starting Distance bytes behind _position, wrapping to the end of the
        /// buffer when needed: with _position 2, Distance 5 and Count 4 on a 10-byte buffer, 3
        /// bytes come from indexes 7–9 and 1 from index 0.
        /// </summary>
        internal byte[] GetBytes(int Distance, int Count)
        {
            byte[] result = new byte[Count];

            if (_position >= Distance)
            {
                Array.Copy(_buffer, _position - Distance, result, 0, Count);
                return result;
            }

            int tail = Distance - _position;
            if (tail >= Count)
            {
                Array.Copy(_buffer, Size - tail, result, 0, Count);
            }
            else
            {
                Array.Copy(_buffer, Size - tail, result, 0, tail);
                Array.Copy(_buffer, 0, result, tail, Count - tail);
            }

            return result;
        }
    }
}
