using System;
using System.Collections;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Contains several torneTec RTT boards.
  /// </summary>
  /// <remarks>Internal class, subject to change</remarks>
  public class BoardCollection : ICollection, IDisposable
  {
    private bool disposed;
    private Server parent;
    private BoardList boards;

    /// <summary>
    /// Initializes a new instance of the <see cref="BoardCollection"/> class.
    /// </summary>
    /// <param name="parent">The parent.</param>
    public BoardCollection(Server parent)
    {
      // The parent is required because list-change events and AddBoard both reach through
      // parent.Parent to raise the collection-changed event.
      if (parent == null)
      {
        throw new ArgumentNullException("parent");
      }

      this.parent = parent;
      boards = new BoardList();
      // Every change raised by the inner list is forwarded to parent.Parent, with this collection
      // as the sender.
      boards.LockableListChangedEvent += new EventHandler<LockableListChangedEventArgs>(boards_LockableListChangedEvent);
    }

    /// <summary>
    /// Gets the parent <see cref="Server"/> object of this collection's boards.
    /// </summary>
    public Server Parent
    {
      get
      {
        return parent;
      }
    }

    private void boards_LockableListChangedEvent(object sender, LockableListChangedEventArgs e)
    {
      parent.Parent.FireBoardCollectionChangedEvent(this, e);
    }

    internal void AddBoard(Board board)
    {
      // Boards are deduplicated by reference and by exact name, so a second instance with an
      // existing name is dropped silently.
      if (!Contains(board))
      {
        boards.Add(board);
        // This event is raised with the board as sender and null event args, so handlers must
        // accept null args.
        parent.Parent.FireBoardCollectionChangedEvent(board, null);
      }
    }

    internal void Remove(string boardName)
    {
      foreach (Board element in boards)
      {
        // Names match case-insensitively here (current-culture ToLower), while Contains compares
        // them exactly. A null boardName or element name throws NullReferenceException.
        if (element.Name.ToLower() == boardName.ToLower())
        {
          // Breaking right after the removal stops the loop from continuing over a list it has
          // just modified. Only the first matching board is removed.
          boards.Remove(element);
          break;
        }
      }
    }

    internal BoardList Boards
    {
      get
      {
        return boards;
      }
    }

    #region IList<Board> Members

    /// <summary>
    /// Adds a new board to this collection.
    /// </summary>
    /// <param name="board">The torneTec RTT board to be added.</param>
    /// <exception cref="NotSupportedException">The collection is read-only.</exception>
    public void Add(Board board)
    {
      // Public mutators always throw; the contents change only through the internal AddBoard and
      // Remove(string).
      throw new NotSupportedException();
    }

    /// <summary>
    /// Removes all boards from this collection.
    /// </summary>
    /// <exception cref="NotSupportedException">The collection is read-only.</exception>
    public void Clear()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Determines whether this collection contains a specific board.
    /// </summary>
    /// <param name="board">The torneTec RTT board to be found.</param>
    /// <returns>
    /// <c>true</c> if the board is found in this collection; otherwise, <c>false</c>.
    /// </returns>
    public bool Contains(Board board)
    {
      bool contains = false;

      // A reference match is tried first, then a name match. If board is null and the list does
      // not contain it, board.Name throws NullReferenceException.
      if (boards.Contains(board))
      {
        contains = true;
      }
      else
      {
        foreach (Board availableBoard in boards)
        {
          // string.Equals is ordinal and case-sensitive, so "Board1" and "board1" count as
          // different boards here.
          if (board.Name.Equals(availableBoard.Name))
          {
            contains = true;
            break;
          }
        }
      }

      return contains;
    }

    /// <summary>
    /// Copies the entire collection to a compatible one-dimensional array, starting at the specified index.
    /// </summary>
    /// <param name="array">The torneTec RTT boards array.</param>
    /// <param name="arrayIndex">The array index.</param>
    public void CopyTo(Board[] array, int arrayIndex)
    {
      boards.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Gets the number of boards in this collection.
    /// </summary>
    public int Count
    {
      get
      {
        return boards.Count;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is read only.
    /// </summary>
    public bool IsReadOnly
    {
      get
      {
        // Read-only applies to the public surface only; AddBoard and Remove(string) still change
        // the contents.
        return true; // we cannot modify a collection of boards
      }
    }

    /// <summary>
    /// Removes a board from this collection.
    /// </summary>
    /// <param name="board">The torneTec RTT board to be removed.</param>
    /// <returns>
    /// <c>true</c> if the board is successfully removed from this collection; otherwise, <c>false</c>.
    /// </returns>
    /// <exception cref="NotSupportedException">The collection is read-only.</exception>
    public bool Remove(Board board)
    {
      throw new NotSupportedException();
    }

    #endregion

    #region IEnumerable<Board> Members

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// An <see cref="IEnumerator"/> that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator GetEnumerator()
    {
      return boards.GetEnumerator();
    }

    #endregion

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.</returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return boards.GetEnumerator();
    }

    /// <summary>
    /// Copies the elements of the <see cref="T:System.Collections.ICollection"></see> to an <see cref="T:System.Array"></see>, starting at a particular <see cref="T:System.Array"></see> index.
    /// </summary>
    /// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from <see cref="T:System.Collections.ICollection"></see>. The <see cref="T:System.Array"></see> must have zero-based indexing.</param>
    /// <param name="index">The zero-based index in <paramref name="array"></paramref> at which copying begins.</param>
    public void CopyTo(Array array, int index)
    {
      boards.CopyTo(array, index);
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="T:System.Collections.ICollection"></see> is synchronized (thread safe).
    /// </summary>
    /// <value></value>
    /// <returns>true if access to the <see cref="T:System.Collections.ICollection"></see> is synchronized (thread safe); otherwise, false.</returns>
    public bool IsSynchronized
    {
      get
      {
        // Synchronization is delegated entirely to the inner list and its SyncRoot.
        return boards.IsSynchronized;
      }
    }

    /// <summary>
    /// Gets an object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection"></see>.
    /// </summary>
    /// <value></value>
    /// <returns>An object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection"></see>.</returns>
    public object SyncRoot
    {
      get
      {
        return boards.SyncRoot;
      }
    }

    /// <summary>
    /// Performs application defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases unmanaged resources and performs other cleanup operations before the <see cref="BoardCollection"/> is reclaimed by garbage collection.
    /// </summary>
    ~BoardCollection()
    {
      Dispose(false);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      // The disposed flag makes repeated Dispose calls, including the finalizer after an explicit
      // Dispose, do nothing.
      if (!disposed)
      {
        // Boards are disposed only on the explicit path, because during finalization the boards
        // may already have been finalized.
        if (disposing)
        {
          // Dispose managed objects
          foreach (Board board in boards)
          {
            board.Dispose();
          }
          // Clearing after disposal leaves no disposed board reachable through this collection.
          boards.Clear();
        }

        // Free unmanaged objects

        boards = null;
        // After this, every member that reads boards or parent throws NullReferenceException, so
        // the instance must not be used again.
        parent = null;

        disposed = true;
      }
    }
  }
}
