using System;

namespace fenvivik.Helpers
{
    /// <summary>
    /// A value kept scrambled in memory under a random power-of-two salt, which every
    /// DefaultObfuscator branch undoes exactly.
    /// </summary>
    public struct Obfuscated<T>
    {
        private static readonly DefaultObfuscator<T> obfuscator = new DefaultObfuscator<T>();
        private static readonly Random random = new Random();
        private readonly T stored;
        private readonly int salt;

        public Obfuscated(T value)
        {
            lock (random)
                salt = 1 << random.Next(1, 16);
            stored = value == null ? value : obfuscator.Obfuscate(value, salt);
        }

        public T Value => salt == 0 || stored == null ? stored : obfuscator.DeObfuscate(stored, salt);

        public static implicit operator Obfuscated<T>(T value) => new Obfuscated<T>(value);

        public static implicit operator T(Obfuscated<T> value) => value.Value;

        public override string ToString() => Value?.ToString();
    }
}
