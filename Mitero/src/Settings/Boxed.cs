using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mitero.Settings
{
    /// <summary>
    /// A value type wrapped in a class, so it can be a <see cref="Setting{T}"/> or a settings entry
    /// that is null when absent. Converts to and from T implicitly; converting a null box to T
    /// throws, as reading a missing value should.
    /// </summary>
    public class Boxed<T> where T : struct
    {
        [JsonConstructor]
        public Boxed(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public static implicit operator Boxed<T>(T value) => new Boxed<T>(value);

        public static implicit operator T(Boxed<T> boxed) => boxed.Value;

        public override bool Equals(object obj) => obj is Boxed<T> other && EqualityComparer<T>.Default.Equals(Value, other.Value);

        public override int GetHashCode() => EqualityComparer<T>.Default.GetHashCode(Value);

        public override string ToString() => Value.ToString();
    }
}
