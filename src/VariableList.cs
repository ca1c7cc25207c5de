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
            Variable VariableValue = value as Variable;
            if (VariableValue != null)
            {
                base.Add(VariableValue);
                return base.LastIndexOf(VariableValue);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public bool Contains(object value)
        {
            Variable VariableValue = value as Variable;
            if (VariableValue != null)
            {
                return base.Contains(VariableValue);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public int IndexOf(object value)
        {
            Variable VariableValue = value as Variable;
            if (VariableValue != null)
            {
                return base.IndexOf(VariableValue);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public void Insert(int index, object value)
        {
            Variable VariableValue = value as Variable;
            if (VariableValue != null)
            {
                base.Insert(index, VariableValue);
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
            Variable VariableValue = value as Variable;
            if (VariableValue != null)
            {
                base.Remove(VariableValue);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public new object this[int index]
        {
            get
            {
                return base[index];
            }
            set
            {
                Variable VariableValue = value as Variable;
                if (VariableValue != null)
                {
                    base[index] = VariableValue;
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
            Variable[] VariableArray = array as Variable[];
            if (VariableArray != null)
            {
                base.CopyTo(VariableArray, index);
            }
            else
            {
                throw new ArgumentException();
            }
        }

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
            return base.GetEnumerator();
        }

        #endregion
    }
}
