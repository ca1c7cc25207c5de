using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// Special message list that allows thread-safe access to its elements without the need for further synchronisation.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly", Justification = "This class does not need to be serializable.")]
    public class MessageList : LockableList<LogMessageEventArgs>, IList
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
            // These non-generic IList entry points accept only LogMessageEventArgs. Null or any
            // other type throws ArgumentException instead of being stored, so the list never holds
            // foreign objects.
            LogMessageEventArgs messageEventArgs = value as LogMessageEventArgs;

            if (messageEventArgs != null)
            {
                base.Add(messageEventArgs);
                // LastIndexOf is used so that when the same instance is already present, a later
                // occurrence is reported rather than the earliest one.
                return base.LastIndexOf(messageEventArgs);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance contains the specified value.
        /// </summary>
        /// <param name="value">The object to locate in the collection.</param>
        /// <returns>
        /// true if the value is found in the collection; otherwise, false.
        /// </returns>
        /// <exception cref="System.ArgumentException"></exception>
        public bool Contains(object value)
        {
            // Unlike most IList implementations, a null or foreign argument throws here instead of
            // returning false.
            LogMessageEventArgs messageEventArgs = value as LogMessageEventArgs;

            if (messageEventArgs != null)
            {
                return base.Contains(messageEventArgs);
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
            // A null or foreign argument throws rather than returning -1. Callers probing with
            // arbitrary objects must check the type first.
            LogMessageEventArgs messageEventArgs = value as LogMessageEventArgs;

            if (messageEventArgs != null)
            {
                return base.IndexOf(messageEventArgs);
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
            LogMessageEventArgs messageEventArgs = value as LogMessageEventArgs;

            if (messageEventArgs != null)
            {
                base.Insert(index, messageEventArgs);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.IList"/> has a fixed size.
        /// </summary>
        /// <value></value>
        /// <returns>true if the <see cref="T:System.Collections.IList"/> has a fixed size; otherwise, false.</returns>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "The name IsFixedSize is pronacted by the .NET Framework and must not be changed.")]        
        public bool IsFixedSize
        {
            // Add and Insert grow the list, so it never reports a fixed size.
            get { return false; }
        }

        /// <summary>
        /// Removes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void Remove(object value)
        {
            // Removing a null or foreign object throws, even though such an object could never be
            // in the list.
            LogMessageEventArgs messageEventArgs = value as LogMessageEventArgs;

            if (messageEventArgs != null)
            {
                base.Remove(messageEventArgs);
            }
            else
            {
                throw new ArgumentException();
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
                // This indexer hides the typed base indexer and returns object. Callers using a
                // MessageList reference must cast, while the typed indexer stays reachable through
                // the base type.
                return base[index];
            }

            set
            {
                LogMessageEventArgs messageEventArgs = value as LogMessageEventArgs;

                if (messageEventArgs != null)
                {
                    base[index] = messageEventArgs;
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
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="index">The index.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void CopyTo(Array array, int index)
        {
            // Only arrays whose element type is LogMessageEventArgs, or a type derived from it,
            // are accepted. An object[] is rejected even though every element would fit.
            LogMessageEventArgs[] messageEventArgsArray = array as LogMessageEventArgs[];

            if (messageEventArgsArray != null)
            {
                base.CopyTo(messageEventArgsArray, index);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Gets a value indicating whether access to the <see cref="T:System.Collections.ICollection"/> is synchronized (thread safe).
        /// </summary>
        /// <value></value>
        /// <returns>true if access to the <see cref="T:System.Collections.ICollection"/> is synchronized (thread safe); otherwise, false.</returns>
        public bool IsSynchronized
        {
            // True is reported unconditionally, so ICollection consumers that honour this flag
            // will not add their own locking.
            get { return true; }
        }

        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "The name SyncRoot is pronacted by the .NET Framework and must not be changed.")]
        public object SyncRoot
        {
            // The list itself is the sync root. Locking SyncRoot therefore contends with any code
            // that locks the list instance directly.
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
            // Non-generic enumeration yields the base enumerator's elements typed as object.
            return base.GetEnumerator();
        }

        #endregion
    }
}
