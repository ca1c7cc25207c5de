/*
 * Exposes a board's variables as a read-only collection of Variable wrappers, kept current by
 * polling and by server callbacks. The constructor wraps each IRTVariable it is given in a
 * VariableList and starts a timer. Each tick calls Refresh, which passes that list by reference to
 * the object three Parent links up. OnAdd, an override of the RTVariablesEvents base, appends a
 * wrapper for each newly announced variable. It then reports the change and a log message through
 * the object four Parent links up. Dispose stops the timer and drops the list and the parent.
 */
using System;
using System.Collections.Generic;

using torneTec.RealTimeTesting.RealTimeTestManagerClient;

using torneTec.RealTimeTesting.RealTimeTestManager.Core.Properties;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// Provides access to all variables of a <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Board">board</see>.
    /// </summary>
    public class VariableCollection : RTVariablesEvents, ICollection<Variable>, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set only after the cleanup finishes, so repeated Dispose calls skip the cleanup block.
        /// </summary>
        private bool disposed = false;

        private Board parent;

        /// <summary>
        /// Passed by ref to RefreshVariableCollection, so the referenced list may be replaced while
        /// the collection is alive.
        /// </summary>
        private VariableList variables;

        private Timer variableTimer;

        #endregion

        #region Constructor

        /// <summary />
        public VariableCollection(Board parent, IRTVariables variables)
            : base(variables)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            this.parent = parent;

            this.variables = new VariableList();
            // A null source gives an empty collection, and the timer still starts, so the list may
            // be filled later by refreshes or OnAdd.
            if (variables != null)
            {
                foreach (IRTVariable v in variables)
                {
                    this.variables.Add(new Variable(this, v));
                }
            }

            // The timer runs from construction until Dispose stops it, calling Refresh on each
            // tick with interval 1000.
            this.variableTimer = new Timer();
            this.variableTimer.Interval = 1000;
            this.variableTimer.OnTimerTick += variableTimerTick;
            this.variableTimer.Start();
        }

        #endregion

        #region Additional properties

        /// <summary>
        /// Returns the instance of the board using this object.
        /// </summary>
        public Board Parent
        {
            get { return this.parent; }
        }

        internal VariableList Variables
        {
            get
            {
                return this.variables;
            }
        }

        #endregion

        #region Functions

        public void Refresh()
        {
            // After Dispose the list and parent are null, so a late call does nothing; it also
            // does nothing until the full Parent chain exists.
            if ((this.parent != null) && 
                (this.variables != null) && 
                (this.parent.Parent != null) && 
               (this.parent.Parent.Parent != null))
            {
                this.parent.Parent.Parent.RefreshVariableCollection(this.parent, ref this.variables);
            }
        }

        private void variableTimerTick()
        {
            // Any exception from a refresh is discarded so it never leaves the tick handler; the
            // next tick tries again.
            try
            {
                Refresh();
            }
            catch (Exception) { }
        }

        #endregion

        #region ICollection<Variable> Members

        void variables_ListChanged(object sender, LockableListChangedEventArgs e)
        {
            this.parent.Parent.Parent.Parent.FireBoardChangedEvent(this,
                new BoardChangedEventArgs(ChangeType.Variables, this.parent));
        }

        /// <summary>
        /// Log messages are dropped silently when any link of the four-level Parent chain is null.
        /// </summary>
        private void FireNewLogMessageEvent(object sender, LogMessageEventArgs args)
        {
            if ((this.parent != null) &&
                (this.parent.Parent != null) &&
                (this.parent.Parent.Parent != null) &&
                (this.parent.Parent.Parent.Parent != null))
            {
                this.parent.Parent.Parent.Parent.FireNewLogMessageEvent(sender, args);
            }
        }

        /// <summary>
        /// Unsupported!
        /// </summary>
        public void Add(Variable variable)
        {
            // IsReadOnly is true and Add, Clear and Remove all throw, so callers cannot change the
            // contents; they change through OnAdd and refreshes.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsupported!
        /// </summary>
        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary />
        public bool Contains(Variable variable)
        {
            return this.variables.Contains(variable);
        }

        /// <summary />
        public void CopyTo(Variable[] array, int arrayIndex)
        {
            this.variables.CopyTo(array, arrayIndex);
        }

        /// <summary />
        public int Count
        {
            get { return this.variables.Count; }
        }

        /// <summary />
        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Unsupported!
        /// </summary>
        public bool Remove(Variable item)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IEnumerable<Variable> Members

        /// <summary />
        public IEnumerator<Variable> GetEnumerator()
        {
            // The cast selects the generic enumerator, because VariableList.GetEnumerator hides it
            // with a non-generic one.
            return ((IEnumerable<Variable>)this.variables).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.variables.GetEnumerator();
        }

        #endregion

        #region IDisposable Members

        /// <summary />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary />
        ~VariableCollection()
        {
            this.Dispose(false);
        }

        /// <summary />
        protected virtual void Dispose(bool disposing)
        {
            // The base is disposed on every call, before the disposed check.
            base.Dispose(disposing);

            // Check to see if Dispose has already been called first
            if (!this.disposed)
            {
                // Wrappers are disposed and the list cleared only on an explicit Dispose; from the
                // finalizer they are left alone, as they may already be finalized.
                if (disposing)
                {
                    foreach (Variable variable in this.variables)
                    {
                        variable.Dispose();
                    }
                    this.variables.Clear();
                }
                // Runs in both paths so ticks stop, and nulling the list afterwards makes any
                // later Refresh call a no-op.
                this.variableTimer.Stop();
                this.variableTimer = null;
                this.variables = null;
                this.parent = null;

                // Note disposing has been done AT LAST
                disposed = true;
            }
        }

        #endregion

        #region Events

        /// <summary />
        internal void ConnectUCOMEvents(IRTVariables variables)
        {

        }

        /// <summary />
        internal void DisconnectUCOMEvents()
        {

        }

        /// <summary />
        public override void OnAdd(IRTVariable ucomVariable)
        {
            // Starts empty so the log message can still be built when reading the name throws.
            string variableName = string.Empty;

            if (ucomVariable != null)
            {
                try
                {
                    variableName = ucomVariable.Name;

                    this.variables.Add(new Variable(this, ucomVariable));
                }
                finally
                {
                    // Inside finally, the change and log events fire even when creating or adding
                    // the wrapper throws; the exception still propagates afterwards.
                    this.parent.Parent.Parent.Parent.FireBoardChangedEvent(this,
                        new BoardChangedEventArgs(ChangeType.Variables, this.parent));

                    string message = string.Format(Properties.Resources.INFO_VAR_CREATED, variableName);
                    this.FireNewLogMessageEvent(this,
                        new LogMessageEventArgs(
                            LogLevel.Info, 
                            Properties.Resources.RTTM_SERVER_NORMAL_NAME, 
                            DateTime.Now, 
                            this.parent.DisplayName, 
                            variableName, 
                            message));
                }
            }
        }
        #endregion
    }
}
