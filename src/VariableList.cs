/*
 * Adapts the generic LockableList<Variable> to the non-generic IList interface. Each member taking
 * an object casts it with as and throws ArgumentException when the argument is null or not a
 * Variable; otherwise it delegates to the base list. The new indexer and GetEnumerator hide the
 * base versions with object-typed ones.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using torneTec.RealTimeTesting.RealTimeTestManagerClient;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// Represents a variable list
    /// </summary>
    public class VariableList : LockableList<Variable>, IList
    {
        #region IList Members

        public int Add(object value)
        {
            Variable variable = value as Variable;
            if (variable != null)
            {
                base.Add(variable);
                // The index returned comes from LastIndexOf, so if the same instance was already
                // present the later occurrence is reported.
                return base.LastIndexOf(variable);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public bool Contains(object value)
        {
            Variable variable = value as Variable;
            if (variable != null)
            {
                return base.Contains(variable);
            }
            else
            {
                // A null argument throws here instead of returning false.
                throw new ArgumentException();
            }
        }

        public int IndexOf(object value)
        {
            Variable variable = value as Variable;
            if (variable != null)
            {
                return base.IndexOf(variable);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public void Insert(int index, object value)
        {
            Variable variable = value as Variable;
            if (variable != null)
            {
                base.Insert(index, variable);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public void Remove(object value)
        {
            Variable variable = value as Variable;
            if (variable != null)
            {
                base.Remove(variable);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Hides the base indexer: the getter returns the Variable as object, and the setter
        /// rejects anything that is not a Variable.
        /// </summary>
        public new object this[int index]
        {
            get
            {
                return base[index];
            }
            set
            {
                Variable variable = value as Variable;
                if (variable != null)
                {
                    base[index] = variable;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        #endregion

        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
            // Only a Variable[] is accepted; an object[] throws ArgumentException even though it
            // could hold the items.
            Variable[] variableArray = array as Variable[];
            if (variableArray != null)
            {
                base.CopyTo(variableArray, index);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Reports synchronized access, with the list itself as SyncRoot, so code locking on
        /// SyncRoot locks on this instance.
        /// </summary>
        public bool IsSynchronized
        {
            get { return true; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        #endregion

        #region IEnumerable Members

        /// <summary />
        public new IEnumerator GetEnumerator()
        {
            // Hides the base enumerator behind the non-generic IEnumerator type;
            // VariableCollection casts to reach the generic one.
            return base.GetEnumerator();
        }

        #endregion
    }
}
