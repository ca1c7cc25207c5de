using System;
using System.Collections;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Represents a list of <see cref="Board"/> objects which can be locked.
  /// </summary>
  [Serializable]
  public class BoardList : LockableList<Board>, IList
  {

    #region IList Members

    /// <summary>
    /// Adds an item to the <see cref="T:System.Collections.IList"></see>.
    /// </summary>
    /// <param name="value">The object to add to the <see cref="T:System.Collections.IList"></see>.</param>
    /// <exception cref="ArgumentException">The type of the object is invalid.</exception>
    /// <returns>The position into which the new element was inserted, or -1 to indicate that the item was not inserted into the collection,</returns>
    public int Add(object value)
    {
      // The non-generic Add stores only Board instances. Null or any other type throws
      // ArgumentException and leaves the list unchanged.
      Board board = value as Board;
      if (board != null)
      {
        base.Add(board);
        // Add appends, so the last occurrence is normally the new item's position. Example: three
        // boards, then an add returns 3. Add and LastIndexOf take the lock separately, so a change
        // made by another thread in between can alter the result.
        return base.LastIndexOf(board);
      }
      else
      {
        throw new ArgumentException();
      }
    }

    /// <summary>
    /// Determines whether the <see cref="T:System.Collections.IList"></see> contains a specific value.
    /// </summary>
    /// <param name="value">The object to locate in the <see cref="T:System.Collections.IList"></see>.</param>
    /// <exception cref="ArgumentException">The type of the object is invalid.</exception>
    /// <returns>true if the <see cref="T:System.Object"></see> is found in the <see cref="T:System.Collections.IList"></see>; otherwise, false.</returns>
    public bool Contains(object value)
    {
      // Null and non-Board values throw ArgumentException instead of returning false.
      Board board = value as Board;
      if (board != null)
      {
        // Unlike IndexOf and Remove, which use reference equality, membership here is by name,
        // ignoring case. A different Board instance named "abc" counts as contained when "ABC" is
        // present. A board whose Name is null makes this throw NullReferenceException.
        for (int i = 0; i < Count; i++) 
        {
          // ToLower uses the current culture, so the case folding depends on the thread's culture
          // settings.
          if (base[i].Name.ToLower() == board.Name.ToLower())
          {
            return true;
          }
        }
        return false;
      }
      else
      {
        throw new ArgumentException();
      }
    }

    /// <summary>
    /// Determines the index of a specific item in the <see cref="T:System.Collections.IList"></see>.
    /// </summary>
    /// <param name="value">The object whose index will be determined.</param>
    /// <exception cref="ArgumentException">The type of the object is invalid.</exception>
    /// <returns>The index of value if found in the list; otherwise, -1.</returns>
    public int IndexOf(object value)
    {
      Board board = value as Board;
      if (board != null)
      {
        // Board does not override Equals, so this finds only the same instance. A board that
        // Contains reports by name can still give -1 here.
        return base.IndexOf(board);
      }
      else
      {
        throw new ArgumentException();
      }
    }

    /// <summary>
    /// Inserts an item to the <see cref="T:System.Collections.IList"></see> at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which value should be inserted.</param>
    /// <param name="value">The object to insert into the <see cref="T:System.Collections.IList"></see>.</param>
    /// <exception cref="ArgumentException">The type of the object is invalid.</exception>
    public void Insert(int index, object value)
    {
      Board board = value as Board;
      if (board != null)
      {
        // Insert goes through the base class, so the list's ItemAdded event is raised with the
        // requested index.
        base.Insert(index, board);
      }
      else
      {
        throw new ArgumentException();
      }
    }

    /// <summary>
    /// Gets a value indicating whether the <see cref="T:System.Collections.IList"></see> has a fixed size.
    /// </summary>
    /// <value></value>
    /// <returns>true if the <see cref="T:System.Collections.IList"></see> has a fixed size; otherwise, false.</returns>
    public bool IsFixedSize
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Removes the first occurrence of a specific object from the list.
    /// </summary>
    /// <param name="value">The object to remove from the <see cref="T:System.Collections.IList"></see>.</param>
    /// <exception cref="ArgumentException">The type of the object is invalid.</exception>
    public void Remove(object value)
    {
      Board board = value as Board;
      if (board != null)
      {
        // Removal uses reference equality, so it is a no-op for an equal-named but different
        // instance.
        base.Remove(board);
      }
      else
      {
        throw new ArgumentException();
      }
    }

    /// <summary>
    /// Gets or sets the <see cref="T:System.Object"></see> at the specified index.
    /// </summary>
    /// <value></value>
    /// <exception cref="ArgumentException">The type of the value is invalid.</exception>
    /// <returns>The <see cref="T:System.Object"></see> at the specified index.</returns>
    public new object this[int index]
    {
      // This indexer hides the generic one so non-generic IList callers see object. Both paths
      // read the same internal list under the same lock.
      get
      {
        return base[index];
      }
      set
      {
        // Setting goes through the base indexer, so an ItemChanged event is raised. Non-Board
        // values throw before the list is touched.
        Board board = value as Board;
        if (board != null)
        {
          base[index] = board;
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
    /// Copies the elements of the <see cref="T:System.Collections.ICollection"></see> to an <see cref="T:System.Array"></see>, starting at a particular <see cref="T:System.Array"></see> index.
    /// </summary>
    /// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from <see cref="T:System.Collections.ICollection"></see>. The <see cref="T:System.Array"></see> must have zero-based indexing.</param>
    /// <param name="index">The zero-based index in <paramref name="array"></paramref> at which copying begins.</param>
    /// <exception cref="ArgumentException">The type of the object is invalid.</exception>
    public void CopyTo(Array array, int index)
    {
      // Only a Board[] destination is accepted. An object[] throws ArgumentException even though
      // the elements would fit.
      Board[] boards = array as Board[];
      if (boards != null)
      {
        base.CopyTo(boards, index);
      }
      else
      {
        throw new ArgumentException();
      }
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
        // This reports true because every LockableList member takes lock(this). Sequences of calls
        // are not atomic unless the caller holds SyncRoot across them.
        return true;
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
        // Returning the list itself means lock(SyncRoot) in caller code uses the same monitor as
        // the base class members.
        return this;
      }
    }

    #endregion

    #region IEnumerable Members

    /// <summary>
    /// Gets an enumerator that can iterate through the list.
    /// </summary>
    /// <returns>An enumerator that can iterate through the list.</returns>
    public new IEnumerator GetEnumerator()
    {
      // This returns the internal list's enumerator, obtained under the lock. Iteration itself
      // runs unlocked.
      return base.GetEnumerator();
    }

    #endregion
  }
}
