/*
 * Stores a growable set of bit flags, eight per byte with the lowest bit first. Has and Set both
 * grow the array, so reading an index that was never written returns false and does not fail.
 */
using System;

public struct BitMask
{
    byte[] mask;

    public bool Has(int index)
    {
        ExpandIfNeeded(index);
        // The byte index is index / 8 and the bit is index & 7. For example, index 10 reads bit 2
        // of byte 1.
        return ((mask[index / 8] >> (index & 7)) & 1) != 0;
    }

    public void Set(int index, bool on)
    {
        ExpandIfNeeded(index);
        if (on)
        {
            mask[index / 8] |= (byte)(1 << (index & 7));
        }
        else
        {
            mask[index / 8] &= (byte)(~(1 << (index & 7)));
        }
    }

    void ExpandIfNeeded(int index)
    {
        if (mask == null)
        {
            mask = new byte[(index / 8) + 1];
        }
        else if ((mask.Length - 1) * 8 < index)
        {
            var n = new byte[(index / 8) + 1];
            Array.Copy(mask, n, mask.Length);
            mask = n;
        }
    }
}
