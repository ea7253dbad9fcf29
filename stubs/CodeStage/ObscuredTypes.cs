// Stand-in for Code Stage's Anti-Cheat Toolkit obscured types (CodeStage.AntiCheat.ObscuredTypes): values kept XOR-ed with a key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>An int kept XOR-ed with a key; default(ObscuredInt) is 0.</summary>
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IFormattable
    {
        private const int cryptoKey = 444444;

        private int currentCryptoKey;
        private int hiddenValue;

        private ObscuredInt(int value)
        {
            currentCryptoKey = cryptoKey;
            hiddenValue = value ^ currentCryptoKey;
        }

        public int GetDecrypted() => hiddenValue ^ currentCryptoKey;

        /// <summary>Hides the same value again under a new random key.</summary>
        public void RandomizeCryptoKey()
        {
            int value = GetDecrypted();
            currentCryptoKey = ObscuredKeys.Next();
            hiddenValue = value ^ currentCryptoKey;
        }

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt value) => value.GetDecrypted();

        public bool Equals(ObscuredInt other) => GetDecrypted() == other.GetDecrypted();
        public override bool Equals(object obj) => obj is ObscuredInt o && Equals(o);
        public override int GetHashCode() => GetDecrypted().GetHashCode();
        public override string ToString() => GetDecrypted().ToString();
        public string ToString(string format, IFormatProvider provider) => GetDecrypted().ToString(format, provider);
    }

    /// <summary>A float kept as its bits XOR-ed with a key; default(ObscuredFloat) is 0.</summary>
    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>, IFormattable
    {
        private const int cryptoKey = 230887;

        private int currentCryptoKey;
        private int hiddenValue;

        private ObscuredFloat(float value)
        {
            currentCryptoKey = cryptoKey;
            hiddenValue = BitConverter.SingleToInt32Bits(value) ^ currentCryptoKey;
        }

        public float GetDecrypted() => BitConverter.Int32BitsToSingle(hiddenValue ^ currentCryptoKey);

        public void RandomizeCryptoKey()
        {
            float value = GetDecrypted();
            currentCryptoKey = ObscuredKeys.Next();
            hiddenValue = BitConverter.SingleToInt32Bits(value) ^ currentCryptoKey;
        }

        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);
        public static implicit operator float(ObscuredFloat value) => value.GetDecrypted();

        public bool Equals(ObscuredFloat other) => GetDecrypted().Equals(other.GetDecrypted());
        public override bool Equals(object obj) => obj is ObscuredFloat o && Equals(o);
        public override int GetHashCode() => GetDecrypted().GetHashCode();
        public override string ToString() => GetDecrypted().ToString();
        public string ToString(string format, IFormatProvider provider) => GetDecrypted().ToString(format, provider);
    }

    /// <summary>A bool kept as a number XOR-ed with a key; default(ObscuredBool) is false.</summary>
    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        private const byte cryptoKey = 215;

        private byte currentCryptoKey;
        private int hiddenValue;

        private ObscuredBool(bool value)
        {
            currentCryptoKey = cryptoKey;
            hiddenValue = (value ? 213 : 181) ^ currentCryptoKey;
        }

        public bool GetDecrypted() => (hiddenValue ^ currentCryptoKey) == 213;

        public static implicit operator ObscuredBool(bool value) => new ObscuredBool(value);
        public static implicit operator bool(ObscuredBool value) => value.GetDecrypted();

        public bool Equals(ObscuredBool other) => GetDecrypted() == other.GetDecrypted();
        public override bool Equals(object obj) => obj is ObscuredBool o && Equals(o);
        public override int GetHashCode() => GetDecrypted().GetHashCode();
        public override string ToString() => GetDecrypted().ToString();
    }

    internal static class ObscuredKeys
    {
        private static readonly Random random = new Random();

        internal static int Next()
        {
            lock (random) return random.Next(1, int.MaxValue);
        }
    }
}
