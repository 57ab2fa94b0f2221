// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.IO;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// One variable binding: an object identifier and its value (Null when only named, as in a
    /// GET request).
    /// </summary>
    public sealed class Variable
    {
        public Variable(ObjectIdentifier id)
            : this(id, new Null())
        {
        }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data ?? new Null();
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }

        internal Sequence ToSequence()
        {
            return new Sequence(Id, Data);
        }

        internal static Variable FromSequence(ISnmpData data)
        {
            var sequence = data as Sequence;
            if (sequence == null || sequence.Length != 2 || !(sequence[0] is ObjectIdentifier))
            {
                throw new InvalidDataException("BER: bad variable binding");
            }
            return new Variable((ObjectIdentifier)sequence[0], sequence[1]);
        }

        public override string ToString()
        {
            return "Variable: Id " + Id + "; Data " + Data;
        }
    }
}
