using System;
using System.Numerics;

/// <summary>A non-negative whole number of any size, read from digits in a radix (2 to 36).</summary>
public class LargeNumber
{
    public readonly BigInteger Value;

    public LargeNumber(string digits, int radix)
    {
        foreach (char digit in digits.ToLowerInvariant())
        {
            int value = char.IsDigit(digit) ? digit - '0' : digit - 'a' + 10;
            if (value < 0 || value >= radix)
            {
                throw new FormatException("not a digit of radix " + radix + ": " + digit);
            }
            Value = Value * radix + value;
        }
    }
}

/// <summary>
/// The RSA public-key operation on blocks of the key's size: it reads a signed block and gives the
/// padded data that was signed.
/// </summary>
public class RsaCipher
{
    private readonly BigInteger exponent;

    private readonly BigInteger modulus;

    /// <param name="privateKey">Kept for the callers; only the public-key operation is done.</param>
    public RsaCipher(LargeNumber exponent, LargeNumber modulus, bool privateKey)
    {
        this.exponent = exponent.Value;
        this.modulus = modulus.Value;
    }

    /// <summary>Bytes of a block: the size of the modulus.</summary>
    public int KeySize()
    {
        return modulus.GetByteCount(true);
    }

    /// <summary>Bytes of the data a block yields, leading zeros included.</summary>
    public int MaxDataLength()
    {
        return KeySize();
    }

    /// <summary>Writes input^exponent mod modulus as MaxDataLength big-endian bytes to output.</summary>
    public void Dump(byte[] input, int inputOffset, byte[] output, int outputOffset)
    {
        BigInteger block = new BigInteger(new ReadOnlySpan<byte>(input, inputOffset, KeySize()), true, true);
        byte[] result = BigInteger.ModPow(block, exponent, modulus).ToByteArray(true, true);
        Array.Clear(output, outputOffset, MaxDataLength());
        Array.Copy(result, 0, output, outputOffset + MaxDataLength() - result.Length, result.Length);
    }
}
