/*
 * Gives one versioned server endpoint for board, variable and sequence work, built on two remote
 * clients: ucomServer for board access, version queries and byte-stream encoding, and
 * bcgServiceProviderClient for GenerateBCGFile. The board and sequence operations share one
 * pattern: ucomServerAccessBoard opens a fresh remote board handle by name, one call is made on
 * it, any failure is logged through the parent ServerCollection and rethrown, and the handle is
 * disposed in a finally block. When no handle can be opened, that name is dropped from the local
 * boards cache instead. AccessBoard fills the cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using torneTec.RealTimeTesting.RealTimeTestManager.Core.Properties;
using torneTec.RealTimeTesting.RealTimeTestManagerClient;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// This class represents an AutomationDesk server. 
    /// </summary>
    public class Server : IDisposable
    {
        /// <summary>
        /// Makes Dispose(bool) run its teardown once; after it is set, boards, parent, version and
        /// ucomServer are null, so most members would throw NullReferenceException.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Owning collection; it is the sink for every log message and board-changed event raised
        /// here.
        /// </summary>
        private ServerCollection parent;
        /// <summary>
        /// Local cache of Board wrappers, filled by AccessBoard and pruned by name whenever a
        /// remote board can no longer be opened.
        /// </summary>
        private BoardCollection boards;
        /// <summary>
        /// Remote client behind every board access, version query and encode/decode call; it is
        /// released in Dispose(true).
        /// </summary>
        private IRTTManagerClient ucomServer;
        /// <summary>
        /// Used only by GenerateBCGFile.
        /// </summary>
        private IBCGServiceProviderClient bcgServiceProviderClient;
        /// <summary>
        /// Compared in AccessBoard to choose how Scalexio board names are handled, and handed to
        /// each new Board.
        /// </summary>
        private Version version;

        /// <summary>
        /// Empty means not fetched yet; PythonToolsPath fills it on first read.
        /// </summary>
        private string pythonToolsPath = string.Empty;

        #region Construction, Destruction

        /// <summary>
        /// Constructs a new AutomationDeskServer object of the given version..
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown when parent is null.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when version is null.</exception>
        public Server(ServerCollection parent, Version version)
        {
            // Both arguments are checked before any field is set or any remote client is created,
            // so a failed call leaves no half-built object.
            if (parent == null)
                throw new ArgumentNullException("parent");
            if (null == version)
                throw new ArgumentNullException("version");

            // Parent and version are stored before BoardCollection is created, because the
            // collection receives this server as its owner.
            this.parent = parent;
            this.version = version;
            this.boards = new BoardCollection(this);
            // A new factory and two new clients are created for each Server; the two arguments are
            // passed unchanged to both client calls.
            RealTimeTestManagerClientFactory rttmClientFactory = new RealTimeTestManagerClientFactory();
            this.ucomServer = rttmClientFactory.GetRTTManagerClient(25, 2);
            this.bcgServiceProviderClient = rttmClientFactory.GetBCGServiceProviderClient(25, 2);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.BoardList">BoardList</see> 
        /// object that contains all <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Board">Board</see> 
        /// objects which were accessed by this <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Server">Server</see> object.
        /// </summary>
        public BoardList Boards
        {
            // Returns the list held by the BoardCollection, not a copy made here; after Dispose
            // this throws because boards is null.
            get { return boards.Boards; }
        }

        private void Boards_ListChanged(object sender, LockableListChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets the parent of this <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Server">Server</see> object.
        /// </summary>
        public ServerCollection Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Gets the version of the <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Server">Server</see> object.
        /// </summary>
        public Version Version
        {
            get { return version; }
        }

        /// <summary>
        /// Gets the path to RTT Python core module.
        /// </summary>
        public string PythonToolsPath
        {
            get
            {
                // Lazy load: if the remote side returns null or an empty string, nothing is cached
                // and the next read asks again.
                if (string.IsNullOrEmpty(pythonToolsPath))
                {
                    pythonToolsPath = this.ucomServer.PythonToolsPath;
                }

                return pythonToolsPath;
            }
        }

        /// <summary>
        /// Get <see cref="torneTec.RealTimeTesting.RealTimeTestManagerClient.IRTBoard"/> object of RTTM7 UCOM server. If an exception occurs, null pointer is returned
        /// </summary>
        /// <returns>
        /// <see cref="torneTec.RealTimeTesting.RealTimeTestManagerClient.IRTBoard"/> object or null pointer (if an exception occurs)
        /// </returns>
        private IRTBoard ucomServerAccessBoard(string boardName)
        {
            // Every exception from the remote access is turned into null; callers read null as
            // "board not reachable" and remove the name from the cache.
            IRTBoard accessedUcomBoard = null;
            try
            {
                accessedUcomBoard = this.ucomServer.AccessBoard(boardName); 
            }
            catch (Exception)
            {
                accessedUcomBoard = null;
            }
            return accessedUcomBoard;
        }

        /// <summary>
        /// Pure pass-through; by default missing modules are not ignored and the output is signed.
        /// </summary>
        public string GenerateBCGFile(string fileName, string[] userSearchPaths, bool ignoreMissingModules = false, bool sign = true)
        {
            return this.bcgServiceProviderClient.Generate(fileName, userSearchPaths, ignoreMissingModules, sign);
        }
        
        /// <summary>
        /// Accesses a board. 
        /// </summary>
        /// <param name="boardName">Name of the board.</param>
        /// <param name="boardType">The type of the board to access</param>
        /// <returns><see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Board">Board</see> object.</returns>
        public Board AccessBoard(string boardName, BoardType boardType = BoardType.Undefined)
        {
            // Stays null when the remote board cannot be opened, and null is then what the caller
            // gets.
            Board board = null;

            // Scalexio names on servers up to 2.2 keep only the part before the first '/':
            // "System/Unit1" becomes "System". System.Version counts a missing component as -1, so
            // a server version of 2.2.0 compares greater than "2.2" and skips this step, while 2.2
            // and 2.1.5 take it.
            if (boardType == BoardType.Scalexio && Version <= new Version("2.2"))
            {
                // A name with no '/' splits into one item, so it passes through unchanged.
                string[] items = boardName.Split('/');
                boardName = items[0];
            }

            // The possibly trimmed name is the one that is opened, matched and stored.
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                // Check if board is already available in this.Boards
                foreach (Board checkBoard in this.boards)
                {
                    // Null entries are dropped from the cache and skipped.
                    if (checkBoard == null)
                    {
                        this.boards.Remove(checkBoard);
                        continue;
                    }
                    try
                    {
                        // Names match without regard to case, so "DS1006" finds a cached "ds1006";
                        // the cached Board is then reused.
                        if (checkBoard.Name.ToLower() == boardName.ToLower())
                        {
                            // On reuse the handle just opened is not needed, so it is disposed
                            // before the cached Board is returned.
                            try
                            {
                                ((IDisposable)accessedUcomBoard).Dispose();
                            }
                            catch (Exception eBoard)
                            {
                                try
                                {
                                    this.Parent.FireNewLogMessageEvent(this,
                                        new LogMessageEventArgs(
                                            LogLevel.Error,
                                            Resources.RTTM_SERVER_NORMAL_NAME,
                                            DateTime.Now,
                                            checkBoard.DisplayName,
                                            string.Empty,
                                            eBoard.Message));
                                }
                                catch (Exception) { }
                                // The logging attempt is itself guarded, so the Dispose exception,
                                // not a logging error, is what propagates.
                                throw;
                            }
                            finally
                            {
                                // Nulling here lets the outer catch tell a failed Dispose (handle
                                // null, rethrow) from a failure reading checkBoard.Name (handle
                                // still set).
                                accessedUcomBoard = null;
                            }

                            return checkBoard;
                        }
                    }
                    catch (Exception)
                    {
                        if (accessedUcomBoard == null)
                            throw; // the accessed board's Dispose failed and is logged: pass it on
                        // A cached Board whose name cannot be read is removed, and the search goes
                        // on with the next entry.
                        this.boards.Remove(checkBoard);
                    }
                }

                // Only reached when no cached name matched; the new Board receives the open handle
                // and is added to the cache.
                board = new Board(this.boards, accessedUcomBoard, this.version, boardName);
                this.boards.AddBoard(board);
            }
            else
            {
                // The remote side refused the name, so any stale cached entry with that name is
                // removed and null is returned.
                this.boards.Remove(boardName);
            }

            // Releases the handle on the new-board path. The reuse path has already returned, and
            // on the refused path the handle is null, so nothing happens there.
            try
            {
                if (accessedUcomBoard != null)
                    ((IDisposable)accessedUcomBoard).Dispose();
            }
            catch (Exception eBoards)
            {
                try
                {
                    // board is non-null here, because a non-null handle at this point means a
                    // Board was just created from it.
                    this.Parent.FireNewLogMessageEvent(this,
                        new LogMessageEventArgs(
                            LogLevel.Error,
                            Resources.RTTM_SERVER_NORMAL_NAME,
                            DateTime.Now,
                            board.DisplayName,
                            string.Empty,
                            eBoards.Message));
                }
                catch (Exception) { }
                throw;
            }
            finally
            {
                accessedUcomBoard = null;
            }

            return board;
        }

        /// <summary>
        /// Gets current application RTT version.
        /// </summary>
        /// <param name="boardName">Name of the board.</param>
        /// <returns>Version</returns>
        public Version GetApplicationRttVersion(string boardName)
        {
            // Either returns the parsed version or throws; a missing or malformed version string
            // fails in the Version constructor and is logged like any other error.
            Version applicationRttVersion = null;
            try
            {
                // The remote string must have two to four numeric parts, e.g. "2.3.1" gives
                // Version 2.3.1.
                applicationRttVersion = new Version(this.ucomServer.GetApplicationRTTVersion(boardName));
            }
            catch (COMException ecom)
            {
                try
                {
                    this.Parent.FireNewLogMessageEvent(this,
                        new LogMessageEventArgs(
                            LogLevel.Error,
                            Resources.RTTM_SERVER_NORMAL_NAME,
                            DateTime.Now,
                            boardName,
                            string.Empty,
                            ecom.Message));
                }
                catch (Exception) { }
                // COM failures are logged with their message and rethrown with the original stack.
                throw;
            }
            catch (Exception e)
            {
                try
                {
                    this.Parent.FireNewLogMessageEvent(this,
                        new LogMessageEventArgs(
                            LogLevel.Error,
                            Resources.RTTM_SERVER_NORMAL_NAME,
                            DateTime.Now,
                            boardName,
                            string.Empty,
                            e.Message));
                }
                catch (Exception) { }
                // Any other failure, including a parse error, is handled the same way as a COM
                // failure.
                throw;
            }
            return applicationRttVersion;
        }

        /// <summary>
        /// Encodes an xml serializable objekt into a byte stream.
        /// </summary>
        /// <param name="data">Object that should be encoded.</param>
        /// <returns>Encoded byte stream.</returns>
        public byte[] EncodeToByteStream(object data)
        {
            // Pass-through; the result comes entirely from the remote client.
            return this.ucomServer.EncodeToByteStream(data);
        }

        /// <summary>
        /// Decode a byte stream into an xml serializable object. The object must an be instance of the given type.
        /// </summary>
        /// <param name="bytes">Byte stream that should be decoded.</param>
        /// <returns>Decoded object</returns>
        public object DecodeFromByteStream(byte[] bytes)
        {
            // Pass-through; the caller casts the result to the type it expects.
            return this.ucomServer.DecodeFromByteStream(bytes);
        }

        /// <summary>
        /// Refreshes the respective variable collection of a certain board. 
        /// </summary>
        /// <param name="board">Board object.</param>
        /// <param name="variables">The variable collection object that should be refreshed.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when board object is null.</exception>
        internal void RefreshVariableCollection(Board board, ref VariableList variables)
        {
            // Adds and updates variables from one fresh remote snapshot of the board. Variables
            // missing on the remote side stay in the list.
            if (board == null)
                throw new ArgumentNullException("board");

            string boardName = board.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // add new variables or update remaining ones
                    foreach (IRTVariable ucomVariable in accessedUcomBoard.Variables)
                    {
                        // Linear search by name for each remote variable, so n remote and m local
                        // variables cost up to n×m comparisons.
                        int index = variables.FindIndex(delegate(Variable x) { return x.VariableInstance.Name == ucomVariable.Name; });
                        if (-1 == index)
                        {
                            // The new Variable is appended, so its index is Count - 1, and it then
                            // goes through the same Update as an existing entry.
                            variables.Add(new Variable(board.VariableCollection, ucomVariable));
                            index = variables.Count - 1;
                        }

                        // The type pattern also skips a null entry at that index.
                        if (variables[index] is Variable variable)
                        {
                            variable.Update(ucomVariable);
                        }
                    }
                    // do this as the last step, so the boards variables collection can be called de-synchronized to the board's variable treeview
                    this.parent.FireBoardChangedEvent(board.VariableCollection, new BoardChangedEventArgs(ChangeType.Variables, board));
                }
                catch (Exception eBusy)
                {
                    // A failure midway leaves the variables already added or updated in place, and
                    // the board-changed event is not raised.
                    try
                    {
                        this.Parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                board.DisplayName,
                                string.Empty,
                                eBusy.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    ((IDisposable)accessedUcomBoard).Dispose();
                    // The handle is disposed whether the refresh succeeded or failed.
                    accessedUcomBoard = null;
                }
            }
            else
            {
                // Refresh of an unreachable board drops it from the cache without raising an
                // error.
                this.boards.Remove(boardName);
            }
        }

        /// <summary>
        /// Continue all sequences (after they have been paused).
        /// </summary>
        /// <param name="board">Board object.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when board object is null.</exception>
        internal void ContinueAllSequences(Board board)
        {
            // Resumes all paused sequences on the board through a new handle opened for this one
            // call.
            if (board == null)
                throw new ArgumentNullException("board");

            string boardName = board.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // Any remote refusal, e.g. a busy board, comes back as an exception, which is
                    // logged and rethrown.
                    accessedUcomBoard.Sequences.ContinueAll();
                }
                catch (Exception eBusy)
                {
                    try
                    {
                        this.Parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                board.DisplayName,
                                string.Empty,
                                eBusy.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    ((IDisposable)accessedUcomBoard).Dispose();
                    accessedUcomBoard = null;
                }
            }
            else
            {
                // An unreachable board is removed from the cache silently, and the caller sees no
                // exception.
                this.boards.Remove(boardName);
            }
        }

        /// <summary>
        /// Creates a sequence.
        /// </summary>
        /// <param name="board">Board board.</param>
        /// <param name="fileName">Filepath to sequence.</param>
        /// <param name="pickleData">Input data.</param>
        /// <param name="sequenceChannel">Channel.</param>        
        /// <param name="priority">Priority.</param>
        /// <param name="option">Options of sequence.</param>
        /// <param name="description">Description (displayed in the "color description" of a sequence in the parallel sequences).</param>
        /// <exception cref="System.ArgumentNullException">Thrown when board object is null.</exception>
        internal IRTSequence CreateSequence(
            Board board,
            string fileName,
            [Optional] byte[] pickleData,
            [Optional] SequenceChannel sequenceChannel,
            [Optional] int priority,
            [Optional] int option,
            [Optional] string description)
        {
            // Stays null when the board cannot be opened, so callers must handle a null result
            // without an exception.
            IRTSequence sequence = null;

            if (board == null)
                throw new ArgumentNullException("board");

            string boardName = board.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // The channel is converted before creation, so a conversion error is logged
                    // and rethrown like a remote failure.
                    RTTMSequenceChannel rttmChannel = Sequence.ConvertSequenceChannel(sequenceChannel);
                    sequence = accessedUcomBoard.Sequences.Create(fileName, pickleData, rttmChannel, priority, option, description);
                }
                catch (Exception e)
                {
                    try
                    {
                        this.parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                board.DisplayName,
                                string.Empty,
                                e.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    // Unlike the other sequence operations, a Dispose failure here is logged too.
                    // If Dispose throws while an exception from the try block is already
                    // propagating, the new one replaces it.
                    try
                    {
                        ((IDisposable)accessedUcomBoard).Dispose();
                    }
                    catch (Exception eBoard)
                    {
                        try
                        {
                            this.Parent.FireNewLogMessageEvent(this,
                                new LogMessageEventArgs(
                                    LogLevel.Error,
                                    Resources.RTTM_SERVER_NORMAL_NAME,
                                    DateTime.Now,
                                    board.DisplayName,
                                    string.Empty,
                                    eBoard.Message));
                        }
                        catch (Exception) { }
                        throw;
                    }
                    finally
                    {
                        accessedUcomBoard = null;
                    }
                }
            }
            else
            {
                this.boards.Remove(boardName);
            }

            // Returns the remote sequence handle itself; no Sequence wrapper is built here.
            return sequence;
        }

        /// <summary>
        /// Pause all currently running sequences.
        /// </summary>
        /// <param name="board">Board object.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when board object is null.</exception>
        internal void PauseAllSequences(Board board)
        {
            // Pauses every running sequence on the board through a new handle.
            if (board == null)
                throw new ArgumentNullException("board");

            string boardName = board.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // The remote collection decides which sequences are affected; nothing local is
                    // updated here.
                    accessedUcomBoard.Sequences.PauseAll();
                }
                catch (Exception eBusy)
                {
                    try
                    {
                        this.Parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                board.DisplayName,
                                string.Empty,
                                eBusy.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    ((IDisposable)accessedUcomBoard).Dispose();
                    accessedUcomBoard = null;
                }
            }
            else
            {
                this.boards.Remove(boardName);
            }
        }

        /// <summary>
        /// Removes the given sequence from the list of parallel sequences. 
        /// </summary>
        /// <param name="board">Board object.</param>
        /// <param name="index">The index number of the sequence to remove.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when board object is null.</exception>
        internal void RemoveSequence(Board board, int index)
        {
            // Removes the sequence at the given position in the remote parallel-sequence list.
            if (board == null)
                throw new ArgumentNullException("board");

            string boardName = board.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // The index goes to the remote collection unchecked; an out-of-range value
                    // fails there and is logged and rethrown.
                    accessedUcomBoard.Sequences.Remove(index);
                }
                catch (Exception eBusy)
                {
                    try
                    {
                        this.Parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                board.DisplayName,
                                string.Empty,
                                eBusy.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    ((IDisposable)accessedUcomBoard).Dispose();
                    accessedUcomBoard = null;
                }
            }
            else
            {
                this.boards.Remove(boardName);
            }
        }

        /// <summary>
        /// Runs all queued sequences.
        /// </summary>
        /// <param name="board">Board object.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when board object is null.</exception>
        internal void RunAllSequences(Board board)
        {
            // Starts all queued sequences on the board.
            if (board == null)
                throw new ArgumentNullException("board");

            string boardName = board.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // Only the remote call happens here; no local state is changed on success.
                    accessedUcomBoard.Sequences.RunAll();
                }
                catch (Exception eBusy)
                {
                    try
                    {
                        this.Parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                board.DisplayName,
                                string.Empty,
                                eBusy.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    ((IDisposable)accessedUcomBoard).Dispose();
                    accessedUcomBoard = null;
                }
            }
            else
            {
                this.boards.Remove(boardName);
            }
        }

        /// <summary>
        /// Runs the given sequence.
        /// </summary>
        /// <param name="sequence">Sequence object.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when sequence object is null.</exception>
        internal void RunSequence(Sequence sequence)
        {
            // Runs one sequence, found by name on its board.
            if (sequence == null)
                throw new ArgumentNullException("sequence");

            // The board is reached two parent levels up, so the sequence must belong to a
            // collection that belongs to a Board.
            string boardName = sequence.Parent.Parent.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // The remote sequence is looked up by name on each call, so a renamed or
                    // removed sequence fails here.
                    accessedUcomBoard.Sequences.Item(sequence.Name).Run();
                }
                catch (Exception eBusy)
                {
                    try
                    {
                        // Sequence-level errors also carry the sequence name, while board-level
                        // errors pass an empty string.
                        this.Parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                sequence.Parent.Parent.DisplayName,
                                sequence.Name,
                                eBusy.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    ((IDisposable)accessedUcomBoard).Dispose();
                    accessedUcomBoard = null;
                }
            }
            else
            {
                this.boards.Remove(boardName);
            }
        }

        /// <summary>
        /// Pause the given sequence.
        /// </summary>
        /// <param name="sequence">Sequence object.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when sequence object is null.</exception>
        internal void PauseSequence(Sequence sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");

            // Same board lookup as RunSequence.
            string boardName = sequence.Parent.Parent.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // Pauses only the named sequence.
                    accessedUcomBoard.Sequences.Item(sequence.Name).Pause();
                }
                catch (Exception eBusy)
                {
                    try
                    {
                        this.Parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                sequence.Parent.Parent.DisplayName,
                                sequence.Name,
                                eBusy.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    ((IDisposable)accessedUcomBoard).Dispose();
                    accessedUcomBoard = null;
                }
            }
            else
            {
                this.boards.Remove(boardName);
            }
        }

        /// <summary>
        /// Continue the given sequence (after it has been paused).
        /// </summary>
        /// <param name="sequence">Sequence object.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when sequence object is null.</exception>
        internal void ContinueSequence(Sequence sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");

            // Same board lookup as RunSequence.
            string boardName = sequence.Parent.Parent.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // Resumes only the named sequence.
                    accessedUcomBoard.Sequences.Item(sequence.Name).Continue();
                }
                catch (Exception eBusy)
                {
                    try
                    {
                        this.Parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                sequence.Parent.Parent.DisplayName,
                                sequence.Name,
                                eBusy.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    ((IDisposable)accessedUcomBoard).Dispose();
                    accessedUcomBoard = null;
                }
            }
            else
            {
                this.boards.Remove(boardName);
            }
        }

        /// <summary>
        /// Stops the given sequence.
        /// </summary>
        /// <param name="sequence">Sequence object.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when sequence object is null.</exception>
        internal void StopSequence(Sequence sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");

            // Same board lookup as RunSequence.
            string boardName = sequence.Parent.Parent.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // Stops only the named sequence.
                    accessedUcomBoard.Sequences.Item(sequence.Name).Stop();
                }
                catch (Exception eBusy)
                {
                    try
                    {
                        this.Parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                sequence.Parent.Parent.DisplayName,
                                sequence.Name,
                                eBusy.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    ((IDisposable)accessedUcomBoard).Dispose();
                    accessedUcomBoard = null;
                }
            }
            else
            {
                this.boards.Remove(boardName);
            }
        }

        /// <summary>
        /// Stops all currently running sequences.
        /// </summary>
        /// <param name="board">Board object.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when board object is null.</exception>
        internal void StopAllSequences(Board board)
        {
            // Stops every running sequence on the board.
            if (board == null)
                throw new ArgumentNullException("board");

            string boardName = board.Name;
            IRTBoard accessedUcomBoard = ucomServerAccessBoard(boardName);
            if (accessedUcomBoard != null)
            {
                try
                {
                    // On failure the sequences may be partly stopped; the exception is logged and
                    // rethrown.
                    accessedUcomBoard.Sequences.StopAll();
                }
                catch (Exception eBusy)
                {
                    try
                    {
                        this.Parent.FireNewLogMessageEvent(this,
                            new LogMessageEventArgs(
                                LogLevel.Error,
                                Resources.RTTM_SERVER_NORMAL_NAME,
                                DateTime.Now,
                                board.DisplayName,
                                string.Empty,
                                eBusy.Message));
                    }
                    catch (Exception) { }
                    throw;
                }
                finally
                {
                    ((IDisposable)accessedUcomBoard).Dispose();
                    accessedUcomBoard = null;
                }
            }
            else
            {
                this.boards.Remove(boardName);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes this <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Server">Server</see> object. 
        /// </summary>
        public void Dispose()
        {
            // Managed teardown runs first; the finalizer is then suppressed because nothing
            // remains for it to do.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructs this <see cref="torneTec.RealTimeTesting.RealTimeTestManager.Core.Server">Server</see> object. 
        /// </summary>
        ~Server()
        {
            // Finalizer path: references are dropped without disposing boards or the remote
            // client.
            Dispose(false);
        }

        /// <summary>
        /// The 'virtual dispose method'.
        /// </summary>
        /// <param name="disposing">Is true when called from public Dispose, or false when called from destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing.
            if (!disposed)
            {
                if (disposing) /* free other owned managed objects that implement IDisposable */
                {
                    // Boards are disposed before the remote client they were opened through.
                    this.boards.Dispose();
                    ((IDisposable)this.ucomServer).Dispose();
                }

                /* release/abandon references to owned objects */
                this.boards = null;
                // From here on, Parent and Version return null.
                this.parent = null;
                this.version = null;

                // Later calls that go through the remote client throw NullReferenceException.
                this.ucomServer = null;

                disposed = true;
            }
        }

        #endregion
    }
}
