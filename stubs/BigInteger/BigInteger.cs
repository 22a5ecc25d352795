// Stand-in for the outside BigInteger class that DrasaNor's RSA code was written against (not in the repo).
// Only the members that RSA.cs, RSAKey.cs and RenroNorCert.cs call; the arithmetic is System.Numerics.BigInteger's.
// Serializable with a byte array alone, so that a certificate's type whitelist needs no other type.
using System;
using System.Linq;
using N = System.Numerics.BigInteger;

[Serializable]
public class BigInteger
{
    private readonly byte[] data;   // little-endian two's complement, as System.Numerics writes it

    private N Value { get { return new N(data); } }

    private BigInteger(N value) { data = value.ToByteArray(); }

    public BigInteger() : this(N.Zero) { }

    /// <summary>An unsigned big-endian number.</summary>
    public BigInteger(byte[] bigEndian) : this(new N(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray())) { }

    public BigInteger(string value, int radix) : this(Parse(value, radix)) { }

    private static N Parse(string value, int radix)
    {
        N result = N.Zero;
        foreach (char c in value)
            result = result * radix + Convert.ToInt32(c.ToString(), 16);
        return result;
    }

    public static implicit operator BigInteger(int value) { return new BigInteger(new N(value)); }

    public static BigInteger operator *(BigInteger a, BigInteger b) { return new BigInteger(a.Value * b.Value); }
    public static BigInteger operator -(BigInteger a, BigInteger b) { return new BigInteger(a.Value - b.Value); }
    public static bool operator ==(BigInteger a, BigInteger b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.Value == b.Value); }
    public static bool operator !=(BigInteger a, BigInteger b) { return !(a == b); }
    public override bool Equals(object obj) { return this == obj as BigInteger; }
    public override int GetHashCode() { return Value.GetHashCode(); }

    public BigInteger modPow(BigInteger exponent, BigInteger modulus) { return new BigInteger(N.ModPow(Value, exponent.Value, modulus.Value)); }

    public BigInteger modInverse(BigInteger modulus)
    {
        N m = modulus.Value, r0 = m, r1 = ((Value % m) + m) % m, t0 = 0, t1 = 1;
        while (!r1.IsZero)
        {
            N q = r0 / r1, r = r0 - q * r1, t = t0 - q * t1;
            r0 = r1; r1 = r; t0 = t1; t1 = t;
        }
        if (!r0.IsOne)
            throw new ArithmeticException("No inverse!");
        return new BigInteger(((t0 % m) + m) % m);
    }

    /// <summary>The number of significant bits.</summary>
    public int bitCount()
    {
        int bits = 0;
        for (N v = N.Abs(Value); !v.IsZero; v >>= 1) bits++;
        return bits;
    }

    /// <summary>The magnitude as big-endian bytes, without leading zero bytes.</summary>
    public byte[] getBytes()
    {
        byte[] bytes = N.Abs(Value).ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
        return bytes.Length == 0 ? new byte[] { 0 } : bytes;
    }

    public override string ToString() { return Value.ToString(); }

    /// <summary>A random number of the given bit length that passes <paramref name="confidence"/> Miller-Rabin rounds.</summary>
    public static BigInteger genPseudoPrime(int bits, int confidence, Random rand)
    {
        while (true)
        {
            N candidate = RandomBits(bits, rand) | N.One | (N.One << (bits - 1));
            if (IsProbablePrime(candidate, confidence, rand))
                return new BigInteger(candidate);
        }
    }

    private static N RandomBits(int bits, Random rand)
    {
        byte[] bytes = new byte[(bits + 7) / 8 + 1];
        rand.NextBytes(bytes);
        bytes[bytes.Length - 1] = 0;
        return new N(bytes) & ((N.One << bits) - 1);
    }

    private static bool IsProbablePrime(N n, int rounds, Random rand)
    {
        if (n < 4) return n == 2 || n == 3;
        N d = n - 1; int s = 0;
        while (d.IsEven) { d >>= 1; s++; }
        int bits = (int)Math.Ceiling(N.Log(n, 2));
        for (int i = 0; i < rounds; i++)
        {
            N a = RandomBits(bits - 1, rand) % (n - 3) + 2;
            N x = N.ModPow(a, d, n);
            if (x.IsOne || x == n - 1) continue;
            bool composite = true;
            for (int r = 1; r < s && composite; r++)
            {
                x = N.ModPow(x, 2, n);
                if (x == n - 1) composite = false;
            }
            if (composite) return false;
        }
        return true;
    }
}
