using System;

using torneTec.RealTimeTesting.RealTimeTestManagerClient;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// Provides access to one variable of a <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Board">RTTM board</see>.
    /// </summary>
    public class Variable : IDisposable
    {
        #region Fields

        private bool disposed = false;
        private VariableCollection parent;

        /// <summary>
        /// These are cached copies of the server variable's fields. The getters return them, and
        /// only the constructors and Update refresh them, so a read can lag behind the server.
        /// </summary>
        private ulong address;
        private uint dataType;
        private uint flags;
        private string description;
        private string name;
        private string pathName;
        private double value;
        private object dynamicValue;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the instance of the server internal variable object.
        /// </summary>
        internal IRTVariable VariableInstance { get; private set; }

        #endregion

        #region Constructor

        /// <summary />
        public Variable(VariableCollection parent, IRTVariable variable)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            this.parent = parent;

            this.VariableInstance = variable;

            // A null server variable gives a detached Variable with zero and empty fields and a
            // null DynamicValue. Its Value and DynamicValue setters then change only the local
            // copy.
            if (variable == null)
            {
                this.address = 0;
                this.dataType = 0;
                this.description = string.Empty;
                this.flags = 0;
                this.name = string.Empty;
                this.pathName = string.Empty;
                this.value = 0;
            }
            else
            {
                this.address = variable._Address;
                this.dataType = variable.DataType;
                this.description = variable.Description;
                this.flags = variable._Flags;
                this.name = variable.Name;
                this.pathName = variable.PathName;
                this.value = variable.Value;
                if (this.VariableInstance != null)
                {
                    // Only this constructor reads DynamicValue from the server object. The other
                    // one leaves it null.
                    this.dynamicValue = this.VariableInstance.DynamicValue;
                }
            }
        }

        /// <summary />
        public Variable(VariableCollection parent, uint address, uint dataType,
            string description, uint flags, string name, string pathName, double value)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            // This constructor keeps no server object, so VariableInstance stays null and the
            // setters change only the local fields. The uint address is widened to ulong.
            this.parent = parent;

            this.address = address;
            this.dataType = dataType;
            this.description = description;
            this.flags = flags;
            this.name = name;
            this.pathName = pathName;
            this.value = value;
        }

        #endregion

        #region Additional properties

        /// <summary>
        /// Returns the instance of the variable collection using this object.
        /// </summary>
        public VariableCollection Parent
        {
            get { return this.parent; }
        }

        /// <summary>
        /// Specifies the physical address of the variable.
        /// </summary>
        public ulong Address
        {
            get { return address; }
        }

        /// <summary>
        /// Specifies the type of the address pointer.
        /// </summary>
        public uint DataType
        {
            get { return dataType; }
        }

        /// <summary>
        /// Specifies flags associated with the variable.
        /// </summary>
        public uint Flags
        {
            get { return flags; }
        }

        /// <summary>
        /// Provides an optional brief description of the variable.
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// The short name of the variable.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Specifies the full hierarchical name path of the variable, 
        /// e.g. "Model.Subsystem.Sensor.Value".
        /// </summary>
        public string PathName
        {
            get { return pathName; }
        }

        /// <summary>
        /// Gets/sets the current value of the variable (where applicable).
        /// </summary>
        public double Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // The local copy changes first. If the server write below throws, the cached value
                // already holds the new one.
                this.value = value;
                if (this.VariableInstance != null)
                {
                    this.VariableInstance.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets a dynamic data value of a variable.
        /// </summary>
        public object DynamicValue
        {
            get 
            {
                return this.dynamicValue; 
            }
            set
            {
                this.dynamicValue = value;
                if (this.VariableInstance != null)
                {
                    this.VariableInstance.DynamicValue = value;
                }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Update the property values to latest values.
        /// </summary>
        public void Update(IRTVariable variable)
        {
            // The argument must carry the same name as the held server object, or as the cached
            // name when there is none. A null argument and a name mismatch both throw
            // ArgumentNullException.
            if ((variable == null) || ((this.VariableInstance?.Name ?? this.name) != variable.Name))
            {
                throw new ArgumentNullException("variable");
            }

            this.address = variable._Address;
            this.dataType = variable.DataType;
            this.description = variable.Description;
            this.flags = variable._Flags;
            this.name = variable.Name;
            this.pathName = variable.PathName;
            this.value = variable.Value;
            if (this.VariableInstance != null)
            {
                // DynamicValue is re-read from the held instance, not from the argument. Update
                // never replaces VariableInstance, and with no instance DynamicValue stays as it
                // was.
                this.dynamicValue = this.VariableInstance.DynamicValue;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the unmanaged resources used
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="Variable"/>
        /// is reclaimed by garbage collection.
        /// </summary>
        ~Variable()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            this.Dispose(false);
        }
        /// <summary>
        /// Releases the references held by this variable.
        /// </summary>
        /// <param name="disposing">Indicates whether this function was called from Dispose.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // Only references are dropped, the same for Dispose and the finalizer, because
                // disposing is not consulted. Name, PathName and Description give null afterwards,
                // while Address and Value stay readable.
                parent = null;
                description = null;
                name = null;
                pathName = null;

                // Note disposing has been done.
                disposed = true;
            }
        }
        #endregion
    }
}
