using System;
using System.Collections.Generic;
using System.ComponentModel;
using torneTec.RealTimeTesting.RealTimeTestManager.Core.Properties;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// This class represents a list of AutomationDesk servers.
    /// </summary>
    public class ServerCollection : IDisposable
    {
        private bool disposed;

        private Version currentVersion;
        private Server currentVersionCOMServer;
        /// <summary>
        /// One Server per version; entries are added only through CreateServer.
        /// </summary>
        private Dictionary<Version, Server> servers;
        /// <summary>
        /// Aggregate of boards from all servers, kept in step by Boards_LockableListChangedEvent
        /// and AccessBoard.
        /// </summary>
        private BoardList boards;

        #region Construction, Destruction

        /// <summary>
        /// Constructs a new <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.ServerCollection">ServerCollection</see> object. 
        /// </summary>
        public ServerCollection()
        {
            // Must exist before CreateServer runs, because CreateServer adds the new server to
            // this dictionary.
            this.servers = new Dictionary<Version, Server>();
            this.currentVersion = Information.GetVersion();
            this.currentVersionCOMServer = CreateServer(this.currentVersion);
            // Boards raised before this handler is subscribed in CreateServer are not mirrored
            // into this list.
            this.boards = new BoardList();
        }


        #endregion

        #region Events

        /// <summary>
        /// Occurs when a new <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Board">Board</see> object was added or removed in this <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.ServerCollection">ServerCollection</see> object.
        /// </summary>
        public event EventHandler<EventArgs> BoardCollectionChangedEvent;

        /// <summary>
        /// Occurs when an existing <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Board">Board</see> object was changed and the attached event handler has been invoked. 
        /// </summary>
        public event EventHandler<BoardChangedEventArgs> BoardChangedEvent;

        /// <summary>
        /// Occurs when a new log entry is added
        /// </summary>
        public event EventHandler<LogMessageEventArgs> NewLogMessageEvent;

        #endregion

        #region Methods

        /// <summary>
        /// Gets a <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.BoardList">BoardList</see> object that contains all <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Board">Board</see> objects which were accessed by the <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Server">Server</see> object of the current version of RTT Manager.
        /// </summary>
        public BoardList Boards
        {
            get { return boards; }
        }

        /// <summary>
        /// Gets a path to the RTT Python Tools.
        /// </summary>
        public string ToolPath
        {
            get
            {
                return this.currentVersionCOMServer.PythonToolsPath;
            }
        }

        /// <summary>
        /// Tries to access the board with the given name and board type. 
        /// </summary>
        /// <param name="boardName">Name of the board.</param>
        /// <param name="boardType">The type of the board to access</param>
        /// <param name="clearBoard">Should the board be removed before accessing it again</param>
        /// <returns><see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Board">Board</see> object or null (if board could not be accessed for some reason).</returns>
        public Board AccessBoard(string boardName, BoardType boardType, bool clearBoard)
        {
            return InternalAccessBoard(boardName, clearBoard, boardType);
        }

        /// <summary>
        /// Tries to access the board with the given name. 
        /// </summary>
        /// <param name="boardName">Name of the board.</param>
        /// <param name="clearBoard">Should the board be removed before accessing it again</param>
        /// <returns><see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Board">Board</see> object or null (if board could not be accessed for some reason).</returns>
        public Board AccessBoard(string boardName, bool clearBoard)
        {
            // BoardType.Undefined is passed when the caller gives no type.
            return InternalAccessBoard(boardName, clearBoard, BoardType.Undefined);
        }

        /// <summary>
        /// Tries to access the board with the given name and board type. 
        /// </summary>
        /// <param name="boardName">Name of the board.</param>
        /// <param name="clearBoard">Should the board be cleared before accessing it again.</param>
        /// <param name="boardType">The type of the board to access.</param>
        /// <returns><see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Board">Board</see> object or null (if board could not be accessed for some reason).</returns>
        private Board InternalAccessBoard(string boardName, bool clearBoard, BoardType boardType = BoardType.Undefined)
        {
            Board board = null;
            string msg = string.Empty;
            // Carries the version already, so it never matches the bare server names checked in
            // FireNewLogMessageEvent.
            string moduleString = Resources.RTTM_SERVER_NORMAL_NAME + " " + this.currentVersion.ToString();
            try
            {
                Version rttmVersion = this.currentVersionCOMServer.GetApplicationRttVersion(boardName);
                // Remove board if it requested (if clearBoard is true) or if RTT version could not be determined (e.g. RealTime Application not running).
                if (clearBoard || (rttmVersion == null))
                {
                    foreach (Board checkBoard in boards)
                    {
                        if (checkBoard.Name.ToLower() == boardName.ToLower())
                        {
                            // Remove is called with the caller's spelling of the name, not
                            // checkBoard.Name. Only the first case-insensitive match is removed,
                            // and the loop stops right after the removal so it never continues
                            // over the collection.
                            checkBoard.Parent.Remove(boardName);
                            break;
                        }
                    }
                    // A clearBoard request with a known version falls through and reconnects; an
                    // undetermined version returns null before any connection log is written.
                    if (rttmVersion == null)
                        return null; // -->
                }

                msg = string.Format(Resources.INFO_CREATE_CONNECTION, boardName, this.currentVersion.ToString());
                this.FireNewLogMessageEvent(this,
                    new LogMessageEventArgs(
                        LogLevel.Info,
                        moduleString,
                        DateTime.Now,
                        boardName,
                        string.Empty,
                        msg));

                board = this.currentVersionCOMServer.AccessBoard(boardName, boardType);
                // The board may already have been added by Boards_LockableListChangedEvent; the
                // Contains check keeps one entry and one change event per board.
                if (board != null && !this.boards.Contains(board))
                {
                    this.boards.Add(board);
                    this.FireBoardCollectionChangedEvent(board, null);
                }
            }
            catch (System.Runtime.InteropServices.COMException ecom)
            {
                // Logging is wrapped so that a failing log handler cannot replace the original
                // exception; the bare throw keeps its stack trace.
                try
                {
                    this.FireNewLogMessageEvent(this,
                        new LogMessageEventArgs(
                            LogLevel.Error,
                            moduleString,
                            DateTime.Now,
                            boardName,
                            string.Empty,
                            ecom.Message));
                }
                catch (Exception) { }
                throw;
            }
            catch (Exception e)
            {
                try
                {
                    this.FireNewLogMessageEvent(this,
                        new LogMessageEventArgs(
                            LogLevel.Error,
                            moduleString,
                            DateTime.Now,
                            boardName,
                            string.Empty,
                            e.Message));
                }
                catch (Exception) { }
                throw;
            }

            // Reached only when no exception occurred, so every connection attempt that gets this
            // far logs exactly one success or error line.
            if (board != null)
            {
                msg = string.Format(Resources.INFO_CONNECTION_OK, boardName);
                this.FireNewLogMessageEvent(this,
                    new LogMessageEventArgs(
                        LogLevel.Info,
                        moduleString,
                        DateTime.Now,
                        boardName,
                        string.Empty,
                        msg));
            }
            else
            {
                msg = string.Format(Resources.ERR_CREATING_BOARD, boardName);
                this.FireNewLogMessageEvent(this,
                    new LogMessageEventArgs(
                        LogLevel.Error,
                        moduleString,
                        DateTime.Now,
                        boardName,
                        string.Empty,
                        msg));
            }

            return board;
        }

        /// <summary>
        /// Clears Board with the given name from AutomationDesk server collection. 
        /// </summary>
        /// <param name="boardName">Name of the board.</param>
        public void ClearBoard(string boardName)
        {
            string moduleString = Resources.RTTM_SERVER_NORMAL_NAME + " " + this.currentVersion.ToString();

            // If no board matches the name, nothing is removed and nothing is logged; any
            // exception is logged and rethrown.
            try
            {
                // Get board from boards collection
                foreach (Board checkBoard in this.boards)
                {
                    if (checkBoard.Name.ToLower() == boardName.ToLower())
                    {
                        checkBoard.Parent.Remove(boardName);

                        string msg = string.Format(Resources.INFO_BOARD_REMOVED, boardName);
                        this.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Info,
                                moduleString,
                                DateTime.Now,
                                boardName,
                                string.Empty,
                                msg));
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    this.FireNewLogMessageEvent(this,
                        new LogMessageEventArgs(
                            LogLevel.Error,
                            moduleString,
                            DateTime.Now,
                            boardName,
                            string.Empty,
                            e.Message));
                }
                catch (Exception) { }
                throw;
            }
        }

        /// <summary>
        /// Fires the <see cref="BoardCollectionChangedEvent">BoardCollectionChangedEvent</see>.
        /// </summary>
        /// <param name="args">Event data</param>
        public void FireBoardCollectionChangedEvent(object sender, EventArgs args)
        {
            // Does nothing when no handler is attached. Additions pass the board as sender;
            // removals pass this collection.
            this.BoardCollectionChangedEvent?.Invoke(sender, args);
        }

        /// <summary>
        /// Fires the <see cref="BoardChangedEvent">BoardChangedEvent</see>.
        /// </summary>
        /// <param name="args">Event data</param>
        public void FireBoardChangedEvent(object sender, BoardChangedEventArgs args)
        {
            this.BoardChangedEvent?.Invoke(sender, args);
        }

        /// <summary>
        /// Fires the <see cref="NewLogMessageEvent">NewLogMessageEvent</see>.
        /// </summary>
        /// <param name="args">Event data</param>
        public void FireNewLogMessageEvent(object sender, LogMessageEventArgs args)
        {
            // Without subscribers the version lookup is skipped entirely.
            if (this.NewLogMessageEvent != null)
            {
                LogMessageEventArgs argsToSend = null;

                // Module is compared for exact equality, so messages whose module already carries
                // a version (such as "name 1.2" built in this class) pass through unchanged and
                // get no second suffix.
                if (args.Module == Resources.RTTM_SERVER_SHORT_NAME ||
                    args.Module == Resources.RTTM_SERVER_NORMAL_NAME ||
                    args.Module == Resources.RTTM_SERVER_LONG_NAME)
                {
                    if (sender != null)
                    {
                        // Starts as a single space so that appending "1.2" gives " 1.2" and a
                        // module "X" becomes "X 1.2"; if no sender type matches, it stays
                        // whitespace and the original args are sent.
                        string senderVersion = " ";

                        try
                        {
                            Server sndServer = sender as Server;
                            if (sndServer != null)
                            {
                                senderVersion += sndServer.Version.ToString();
                            }
                            BoardCollection sndBoards = sender as BoardCollection;
                            if (sndBoards != null)
                            {
                                senderVersion += sndBoards.Parent.Version.ToString();
                            }
                            Board sndBoard = sender as Board;
                            if (sndBoard != null)
                            {
                                // Each extra Parent step climbs one level of the object tree to
                                // reach the owning Server; the depth differs per sender type.
                                senderVersion += sndBoard.Parent.Parent.Version.ToString();
                            }
                            SequenceCollection sndSequences = sender as SequenceCollection;
                            if (sndSequences != null)
                            {
                                senderVersion += sndSequences.Parent.Parent.Parent.Version.ToString();
                            }
                            VariableCollection sndVariables = sender as VariableCollection;
                            if (sndVariables != null)
                            {
                                senderVersion += sndVariables.Parent.Parent.Parent.Version.ToString();
                            }
                            Sequence sndSequence = sender as Sequence;
                            if (sndSequence != null)
                            {
                                senderVersion += sndSequence.Parent.Parent.Parent.Parent.Version.ToString();
                            }
                            Variable sndVariable = sender as Variable;
                            if (sndVariable != null)
                            {
                                senderVersion += sndVariable.Parent.Parent.Parent.Parent.Version.ToString();
                            }
                            DatastreamCollection sndDatastreams = sender as DatastreamCollection;
                            if (sndDatastreams != null)
                            {
                                senderVersion += sndDatastreams.Parent.Parent.Parent.Parent.Parent.Version.ToString();
                            }
                            Datastream sndDatastream = sender as Datastream;
                            if (sndDatastream != null)
                            {
                                senderVersion += sndDatastream.Parent.Parent.Parent.Parent.Parent.Parent.Version.ToString();
                            }

                            if (!string.IsNullOrWhiteSpace(senderVersion))
                            {
                                argsToSend = new LogMessageEventArgs(
                                    args.LogLevel,
                                    args.Module + senderVersion,
                                    args.Time,
                                    args.Board,
                                    args.Sequence,
                                    args.Message);
                            }
                        }
                        catch (Exception) 
                        {
                            // An exception if it is not possible to find out a version.
                            // That can happen always when the "NewLogMessageEvent" is fired before the "Version" property is set.
                        }
                    }
                }

                // Handlers always get exactly one call, either with the versioned copy or with the
                // original args.
                if (argsToSend != null)
                    this.NewLogMessageEvent?.Invoke(sender, argsToSend);
                else
                    this.NewLogMessageEvent?.Invoke(sender, args);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes this <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.ServerCollection">ServerCollection</see> object. 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Prevents the finalizer from running a second, redundant Dispose(false).
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructs this <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.ServerCollection">ServerCollection</see> object. 
        /// </summary>
        ~ServerCollection()
        {
            Dispose(false);
        }

        /// <summary>
        /// The 'virtual dispose method'.
        /// </summary>
        /// <param name="disposing">Is true when called from public Dispose, or false when called from destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls a no-op.
            if (!disposed)
            {
                // From the finalizer only references are dropped; the servers are not disposed,
                // because other managed objects may already have been finalized.
                if (disposing) /* free other owned managed objects that implement IDisposable */
                {
                    foreach (KeyValuePair<Version, Server> pair in this.servers)
                    {
                        pair.Value.Dispose();
                    }
                    this.servers.Clear();
                }

                /* release/abandon references to owned objects */
                this.servers = null;
                this.currentVersion = null;
                // After this, ToolPath and AccessBoard throw NullReferenceException.
                this.currentVersionCOMServer = null;

                disposed = true;
            }
        }

        #endregion
        #region Helpers

        private Server CreateServer(Version version)
        {
            if (null == version)
                throw new ArgumentNullException("version");

            Server server = new Server(this, version);

            // The handler keeps the aggregate board list in step with this server's boards.
            server.Boards.LockableListChangedEvent += new EventHandler<LockableListChangedEventArgs>(Boards_LockableListChangedEvent);
            // Dictionary.Add throws ArgumentException if a server for this version already exists.
            this.servers.Add(version, server);

            return server;
        }

        private void DestroyServer(Version version)
        {
            // Unknown versions are a no-op.
            if (this.servers.ContainsKey(version))
            {
                Server s = this.servers[version];
                this.servers.Remove(version);
                // A newly created delegate still unsubscribes, because delegate equality compares
                // target and method.
                s.Boards.LockableListChangedEvent -= new EventHandler<LockableListChangedEventArgs>(Boards_LockableListChangedEvent);
                s.Dispose();
            }
        }

        private void Boards_LockableListChangedEvent(object sender, LockableListChangedEventArgs e)
        {
            Board myBoard = null;

            // Events from senders that are not a BoardList are ignored.
            BoardList boardList = sender as BoardList;
            if (boardList != null)
            {
                if (e.ListChangedType == ListChangedType.ItemAdded)
                {
                    // The new item is read by index from the list that raised the event; a
                    // non-Board item is ignored.
                    myBoard = boardList[e.NewIndex] as Board;
                    if (myBoard != null)
                    {
                        if (!boards.Contains(myBoard))
                        {
                            this.boards.Add(myBoard);
                            this.FireBoardCollectionChangedEvent(myBoard, null);
                        }
                    }
                }
                if (e.ListChangedType == ListChangedType.ItemDeleted)
                {
                    foreach (Board checkBoard in this.boards)
                    {
                        if (checkBoard != null)
                        {
                            // Unlike AccessBoard and ClearBoard, this name match is
                            // case-sensitive.
                            if (checkBoard.Name == e.Name)
                            {
                                myBoard = checkBoard;
                                break;
                            }
                        }
                    }

                    if (myBoard != null)
                    {
                        this.boards.Remove(myBoard);
                        // The board is disposed after being taken out of the list, so the event
                        // below passes this collection as sender rather than the disposed board.
                        myBoard.Dispose();
                        myBoard = null;
                        this.FireBoardCollectionChangedEvent(this, null);
                    }
                }
            }
        }

        #endregion
    }
}
