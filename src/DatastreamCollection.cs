using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.RealTimeTesting.RealTimeTestManagerClient;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Contains several torneTec RTT datastreams.
  /// </summary>
  /// <remarks>Internal class, subject to change</remarks>
  public class DatastreamCollection : ICollection<Datastream>, IDisposable
  {
    /// <summary>
    /// The public ICollection mutators throw NotSupportedException. Items enter only through the
    /// constructor, Update and AddDatastream.
    /// </summary>
    private bool disposed;
    private Sequence parent;
    private DatastreamList datastreams;

    /// <summary>
    /// Initializes a new instance of the <see cref="DatastreamCollection"/> class.
    /// The instance is created from a <see cref="IRTDataStreams"/> object.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="datastreams">The datastreams.</param>
    public DatastreamCollection(Sequence parent, IRTDataStreams datastreams)
    {
      // Only parent is required. A null datastreams argument yields an empty collection.
      if (parent == null)
      {
        throw new ArgumentNullException("parent");
      }

      this.parent = parent;

      this.datastreams = new DatastreamList();
      // The handler is attached before the initial fill, so every Add below already raises a board
      // change. The sequence's Parent chain must therefore be complete before a non-empty
      // datastreams argument is passed in, or construction throws NullReferenceException.
      this.datastreams.LockableListChangedEvent += new EventHandler<LockableListChangedEventArgs>(datastreams_LockableListChangedEvent);

      if (datastreams != null)
      {
        foreach (IRTDataStream ds in datastreams)
        {
          this.datastreams.Add(new Datastream(this, ds));
        }
      }
    }

    /// <summary>
    /// Updates the datastreams with the UCOM datastreams object.
    /// </summary>
    /// <param name="ucomDatastreams">The UCOM datastreams.</param>
    public void Update(IRTDataStreams ucomDatastreams)
    {
      // A null argument leaves the collection unchanged.
      if (ucomDatastreams != null)
      {
        bool found;

        // Incoming streams are matched by exact, case-sensitive Name. Matches are updated in place
        // and unknown names are appended. Entries absent from the argument are never removed here.
        foreach (IRTDataStream ucomDatastream in ucomDatastreams)
        {
          found = false;
          // This is a linear scan for each incoming stream, so n incoming and m existing streams
          // cost up to n×m name comparisons. With duplicate names only the first match is updated.
          foreach (Datastream datastream in datastreams)
          {
            if (datastream.Name == ucomDatastream.Name)
            {
              found = true;
              datastream.Update(ucomDatastream);
              break;
            }
          }

          if (!found)
          {
            // Appending raises the list change event, so each new stream triggers its own board
            // change notification.
            datastreams.Add(new Datastream(this, ucomDatastream));
          }
        }
      }
    }

    private void datastreams_LockableListChangedEvent(object sender, LockableListChangedEventArgs e)
    {
      // Any list change is forwarded as a Datastreams change on the board three Parent levels up,
      // through the object six levels up. Every link in that chain must be non-null when the list
      // changes, including during construction and during Clear in Dispose.
      parent.Parent.Parent.Parent.Parent.Parent.FireBoardChangedEvent(this, new BoardChangedEventArgs(ChangeType.Datastreams, parent.Parent.Parent));
    }

    /// <summary>
    /// Gets the parent <see cref="Sequence"/> object.
    /// </summary>
    public Sequence Parent
    {
      get
      {
        return parent;
      }
    }

    /// <summary>
    /// This adds without the NotSupportedException that Add throws, and it still raises the board
    /// change.
    /// </summary>
    internal void AddDatastream(Datastream datastream)
    {
      datastreams.Add(datastream);
    }

    internal DatastreamList Datastreams
    {
      get
      {
        return datastreams;
      }
    }

    #region ICollection<Datastream> Members

    /// <summary>
    /// Adds a new datastream to this collection.
    /// </summary>
    /// <param name="datastream">The torneTec RTT datastream to be added.</param>
    /// <exception cref="NotSupportedException">The collection is read-only.</exception>
    public void Add(Datastream datastream)
    {
      // This matches IsReadOnly returning true; outside callers cannot add.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Removes all datastreams from this collection.
    /// </summary>
    /// <exception cref="NotSupportedException">The collection is read-only.</exception>
    public void Clear()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Determines whether this collection contains a specific datastream.
    /// </summary>
    /// <param name="datastream">The torneTec RTT datastream to be found.</param>
    /// <returns>
    /// <c>true</c> if the datastream is found in this collection; otherwise, <c>false</c>.
    /// </returns>
    public bool Contains(Datastream datastream)
    {
      return datastreams.Contains(datastream);
    }

    /// <summary>
    /// Copies the entire collection to a compatible one-dimensional array, starting at the specified index.
    /// </summary>
    /// <param name="array">The torneTec RTT datastreams array.</param>
    /// <param name="arrayIndex">The array index.</param>
    public void CopyTo(Datastream[] array, int arrayIndex)
    {
      datastreams.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Gets the number of datastreams in the collection.
    /// </summary>
    public int Count
    {
      get
      {
        return datastreams.Count;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the collection is read-only.
    /// </summary>
    public bool IsReadOnly
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Removes a datastream from this collection.
    /// </summary>
    /// <param name="datastream">The torneTec RTT datastream to be removed.</param>
    /// <returns>
    /// <c>true</c> if the datastream is successfully removed from this collection; otherwise, <c>false</c>.
    /// </returns>
    /// <exception cref="NotSupportedException">The collection is read-only.</exception>
    public bool Remove(Datastream datastream)
    {
      throw new NotSupportedException();
    }

    #endregion

    #region IEnumerable<Datastream> Members

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// An <see cref="IEnumerator{Datastream}"/> that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<Datastream> GetEnumerator()
    {
      // The cast selects the generic enumerator, because DatastreamList hides GetEnumerator with a
      // non-generic version.
      return ((IEnumerable<Datastream>)datastreams).GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
    /// </returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return datastreams.GetEnumerator();
    }

    #endregion

    /// <summary>
    /// Performs application defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases unmanaged resources and performs other cleanup operations before the <see cref="DatastreamCollection"/> is reclaimed by garbage collection.
    /// </summary>
    ~DatastreamCollection()
    {
      Dispose(false);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        // Each datastream is disposed before the list is cleared, while the references are still
        // reachable.
        if (disposing)
        {
          // Dispose managed objects
          foreach (Datastream datastream in datastreams)
          {
            datastream.Dispose();
          }
          // Clear raises a Reset event, and the handler walks the parent chain. That is why parent
          // is nulled only afterwards.
          datastreams.Clear();
        }

        // Free unmanaged objects

        parent = null;
        // On the finalizer path the list is dropped without disposing its items or raising events.
        datastreams = null;

        disposed = true;
      }
    }
  }
}
