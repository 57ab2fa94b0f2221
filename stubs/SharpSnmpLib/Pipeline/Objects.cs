// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lextm.SharpSnmpLib.Pipeline
{
    /// <summary>
    /// A node of the agent's MIB: finds the scalar with a given id, or the first scalar after it.
    /// </summary>
    public interface ISnmpObject
    {
        ScalarObject MatchGet(ObjectIdentifier id);

        ScalarObject MatchGetNext(ObjectIdentifier id);
    }

    public abstract class SnmpObjectBase : ISnmpObject
    {
        public abstract ScalarObject MatchGet(ObjectIdentifier id);

        public abstract ScalarObject MatchGetNext(ObjectIdentifier id);
    }

    /// <summary>
    /// One object instance with a fixed id; its value is read and written through Data.
    /// </summary>
    public abstract class ScalarObject : SnmpObjectBase
    {
        protected ScalarObject(ObjectIdentifier id)
        {
            Id = id;
        }

        protected ScalarObject(string dots)
            : this(new ObjectIdentifier(dots))
        {
        }

        public ObjectIdentifier Id { get; private set; }

        public abstract ISnmpData Data { get; set; }

        public Variable Variable
        {
            get { return new Variable(Id, Data); }
        }

        public override ScalarObject MatchGet(ObjectIdentifier id)
        {
            return Id.Equals(id) ? this : null;
        }

        public override ScalarObject MatchGetNext(ObjectIdentifier id)
        {
            return ObjectIdentifierOrder.Compare(Id, id) > 0 ? this : null;
        }
    }

    /// <summary>
    /// A group of scalars; GETNEXT answers with the first of them, in list order, that lies after the id.
    /// </summary>
    public abstract class TableObject : SnmpObjectBase
    {
        protected abstract IEnumerable<ScalarObject> Objects { get; }

        public override ScalarObject MatchGet(ObjectIdentifier id)
        {
            return Objects.Select(o => o.MatchGet(id)).FirstOrDefault(o => o != null);
        }

        public override ScalarObject MatchGetNext(ObjectIdentifier id)
        {
            return Objects.Select(o => o.MatchGetNext(id)).FirstOrDefault(o => o != null);
        }
    }

    /// <summary>
    /// Thrown by an object whose value cannot be read or written.
    /// </summary>
    public class AccessFailureException : Exception
    {
    }

    /// <summary>
    /// The objects an agent serves.
    /// </summary>
    public class ObjectStore
    {
        private readonly List<ISnmpObject> _list = new List<ISnmpObject>();

        public void Add(ISnmpObject newObject)
        {
            _list.Add(newObject);
        }

        public ScalarObject GetObject(ObjectIdentifier id)
        {
            return _list.Select(o => o.MatchGet(id)).FirstOrDefault(o => o != null);
        }

        /// <summary>
        /// The scalar with the lowest id after the given one, over all objects.
        /// </summary>
        public ScalarObject GetNextObject(ObjectIdentifier id)
        {
            ScalarObject next = null;
            foreach (var candidate in _list.Select(o => o.MatchGetNext(id)).Where(o => o != null))
            {
                if (next == null || ObjectIdentifierOrder.Compare(candidate.Id, next.Id) < 0)
                {
                    next = candidate;
                }
            }
            return next;
        }
    }

    /// <summary>
    /// Lexicographic order of object identifiers, arc by arc.
    /// </summary>
    internal static class ObjectIdentifierOrder
    {
        public static int Compare(ObjectIdentifier left, ObjectIdentifier right)
        {
            var a = left.ToNumerical();
            var b = right.ToNumerical();
            for (var i = 0; i < a.Length && i < b.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Length.CompareTo(b.Length);
        }
    }
}
