using System;
using torneTec.RealTimeTesting.RealTimeTestManagerClient;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Represents a torneTec RTT board.
  /// </summary>
  /// <remarks>Internal class, subject to change</remarks>
  public class Board : IDisposable
  {
    /// <summary>
    /// The disposed flag makes Dispose idempotent: the second and later calls do nothing, so the
    /// child collections are disposed at most once.
    /// </summary>
    private bool disposed;
    private string name;
    private string displayName;
    private BoardCollection parent;
    private SequenceCollection sequences;
    private VariableCollection variables;
    private Version version;

    /// <summary>
    /// It's an event for the UCOM boards.
    /// </summary>
    public event EventHandler<UCOMServerEventArgs> UCOMBoardEvent;

    /// <summary>
    /// Initializes a new instance of the <see cref="Board"/> class.
    /// The instance is created from a <see cref="IRTBoard"/> object.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="board">The board from which to create the instance.</param>
    /// <param name="version">The version.</param>
    /// <param name="displayName">Display name of the board.</param>
    public Board(BoardCollection parent, IRTBoard board, Version version, string displayName = null)
    {
      // Parent, board and version are required. Only displayName may be null; a null value falls
      // back to the board name.
      if (parent == null)
      {
        throw new ArgumentNullException("parent");
      }
      if (null == version)
      {
        throw new ArgumentNullException("version");
      }
      if (board == null)
      {
        throw new ArgumentNullException("board");
      }
      this.parent = parent;

      // The name is read before the display name is chosen, because the fallback below copies it.
      name = board.Name;
      // Only null triggers the fallback; an empty string is kept as the display name.
      if (displayName == null)
      {
        this.displayName = name;
      }
      else
      {
        this.displayName = displayName;
      }

      // Both collections get this board as their parent and are filled from the board's own
      // sequences and variables during construction.
      sequences = new SequenceCollection(this, board.Sequences);
      variables = new VariableCollection(this, board.Variables);
      this.version = version;
    }

    /// <summary>
    /// Gets the parent <see cref="BoardCollection"/> instance for this instance.
    /// </summary>
    public BoardCollection Parent
    {
      get
      {
        return parent;
      }
    }

    /// <summary>
    /// Gets the name of the board.
    /// </summary>
    public string Name
    {
      get
      {
        return name;
      }
    }

    /// <summary>
    /// Gets the display name of the board.
    /// </summary>
    public string DisplayName
    {
      get
      {
        return displayName;
      }
    }

    /// <summary>
    /// Gets all <see cref="Sequence"/> objects this instance contains.
    /// </summary>
    public SequenceList Sequences
    {
      get
      {
        return sequences.Sequences;
      }
    }

    /// <summary>
    /// Gets the <see cref="SequenceCollection"/> instance for this instance.
    /// </summary>
    public SequenceCollection SequenceCollection
    {
      get
      {
        return sequences;
      }
    }

    /// <summary>
    /// Gets all <see cref="Variable"/> objects this instance contains.
    /// </summary>
    public VariableList Variables
    {
      get
      {
        return variables.Variables;
      }
    }

    /// <summary>
    /// Gets the <see cref="VariableCollection"/> instance for this instance.
    /// </summary>
    public VariableCollection VariableCollection
    {
      get
      {
        return variables;
      }
    }

    /// <summary>
    /// Gets the RTT version.
    /// </summary>
    public Version Version
    {
      get
      {
        return version;
      }
    }

    /// <summary>
    /// Raises the <see cref="Board.UCOMBoardEvent"/> event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    public void FireUCOMBoardEvent(object sender, UCOMServerEventArgs args)
    {
      // With no subscribers this does nothing. The sender is passed on as given, so handlers
      // cannot assume it is this board.
      UCOMBoardEvent?.Invoke(sender, args);
    }

    /// <summary>
    /// Performs application defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // The finalizer is suppressed after an explicit dispose, so the cleanup does not run a
      // second time from the finalizer thread.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases unmanaged resources and performs other cleanup operations before the <see cref="Board"/> is reclaimed by garbage collection.
    /// </summary>
    ~Board()
    {
      Dispose(false);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        // Child collections are disposed only on the explicit path. During finalization they may
        // already have been finalized, so only the references are dropped.
        if (disposing)
        {
          sequences.Dispose();
          variables.Dispose();
        }

        // After disposal, Name, Parent and Version return null, and Sequences and Variables throw
        // NullReferenceException. displayName is not cleared, so DisplayName still returns its
        // value.
        name = null;
        parent = null;
        sequences = null;
        variables = null;
        version = null;

        disposed = true;
      }
    }
  }
}
