using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// Special list that allows synchronisation.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly", Justification = "This class does not need to be serializable.")]
    public class SequenceList : LockableList<Sequence>, IList
    {
        #region IList Members

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public int Add(object value)
        {
            // Every IList member here accepts only Sequence instances. `as` turns both null and
            // any other type into null, so Add, Contains, IndexOf, Insert and the indexer setter
            // reject them with ArgumentException.
            Sequence sequence = value as Sequence;
            
            if (sequence != null)
            {
                base.Add(sequence);
                // LastIndexOf rather than IndexOf, because if the same sequence is already in the
                // list, IndexOf would report the earlier copy instead of the entry just added.
                return base.LastIndexOf(sequence);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Determines whether the list contains the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public bool Contains(object value)
        {
            Sequence sequence = value as Sequence;

            if (sequence != null)
            {
                return base.Contains(sequence);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public int IndexOf(object value)
        {
            Sequence sequence = value as Sequence;

            if (sequence != null)
            {
                return base.IndexOf(sequence);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Inserts the specified value at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void Insert(int index, object value)
        {
            Sequence sequence = value as Sequence;

            if (sequence != null)
            {
                base.Insert(index, sequence);
                return;
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a fixed size.
        /// </summary>
        /// <value></value>
        /// <returns><c>true</c> if this instance has a fixed size; otherwise, <c>false</c>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "The name IsFixedSize is pronacted by the .NET Framework and must not be changed.")]
        public bool IsFixedSize
        {
            // Add, Insert and Remove are all supported, so the list can grow and shrink.
            get { return false; }
        }

        /// <summary>
        /// Removes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Remove(object value)
        {
            // Unlike Add, Contains, IndexOf and Insert, a null or non-Sequence value is ignored
            // here rather than rejected.
            Sequence sequence = value as Sequence;

            if (sequence != null)
            {
                base.Remove(sequence);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Object"/> at the specified index.
        /// </summary>
        /// <value></value>
        new public object this[int index]
        {
            get
            {
                // new hides the typed indexer of the base list for callers using this type. The
                // getter hands back the Sequence as object.
                return base[index];
            }

            set
            {
                Sequence sequence = value as Sequence;

                if (sequence != null)
                {
                    base[index] = sequence;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Copies the specified with an array index.
        /// </summary>
        /// <param name="array">Array to copy to.</param>
        /// <param name="index">The array index.</param>
        public void CopyTo(Array array, int index)
        {
            // Only an array whose runtime type is Sequence[] passes. An object[] is rejected with
            // ArgumentException even if it is large enough.
            Sequence[] sequenceArray = array as Sequence[];

            if (sequenceArray != null)
            {
                base.CopyTo(sequenceArray, index);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is thread save.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// <c>true</c> if access to the <see cref="T:System.Collections.ICollection"/> is synchronized (thread safe); otherwise, <c>false</c>.
        /// </returns>
        public bool IsSynchronized
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the sync root class.
        /// </summary>
        /// <value></value>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "The name SyncRoot is pronacted by the .NET Framework and must not be changed.")]
        public object SyncRoot
        {
            // Callers that lock on SyncRoot lock this list instance itself.
            get { return this; }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Exposes the base list's enumerator through the non-generic interface.
            return base.GetEnumerator();
        }

        #endregion
    }
}
