using System;
using torneTec.RealTimeTesting.RealTimeTestManagerClient;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Represents a datastream of a torneTec RTT sequence.
  /// </summary>
  /// <remarks>Internal class, subject to change</remarks>
  public class Datastream : IDisposable
  {
    private bool disposed;
    private string fileName;
    private string name;
    private DatastreamCollection parent;

    /// <summary>
    /// Initializes a new instance of the <see cref="Datastream"/> class.
    /// The instance is created from a <see cref="IRTDataStream"/> object.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="datastream">The datastream.</param>
    public Datastream(DatastreamCollection parent, IRTDataStream datastream)
    {
      // The parent is mandatory, but the source datastream may be null.
      if (parent == null)
      {
        throw new ArgumentNullException("parent");
      }

      this.parent = parent;

      // A null datastream gives empty strings rather than null. Name and FileName are null only if
      // the source itself reports null.
      if (datastream != null)
      {
        name = datastream.Name;
        fileName = datastream.FileName;
      }
      else
      {
        name = string.Empty;
        fileName = string.Empty;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Datastream"/> class.
    /// The instance is created from a file name and a name.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="name">The name.</param>
    public Datastream(DatastreamCollection parent, string fileName, string name)
    {
      if (parent == null)
      {
        throw new ArgumentNullException("parent");
      }

      this.parent = parent;

      // Values are stored as given, null included. This constructor does not apply the
      // empty-string default used by the other one.
      this.name = name;
      this.fileName = fileName;
    }

    /// <summary>
    /// Gets the file name of the datastream.
    /// </summary>
    public string FileName
    {
      get
      {
        return fileName;
      }
    }

    /// <summary>
    /// Gets the name of the datastream.
    /// </summary>
    /// <value>The name of the datastream.</value>
    public string Name
    {
      get
      {
        return name;
      }
    }

    /// <summary>
    /// Gets the parent <see cref="DatastreamCollection"/> object.
    /// </summary>
    public DatastreamCollection Parent
    {
      get
      {
        return parent;
      }
    }

    /// <summary>
    /// Updates the datastream with the ucom datastream object.
    /// </summary>
    /// <param name="datastream">The datastreams.</param>
    public void Update(IRTDataStream datastream)
    {
      // A null argument leaves the current name and file name unchanged instead of clearing them.
      if (datastream != null)
      {
        name = datastream.Name;
        fileName = datastream.FileName;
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
    /// Releases unmanaged resources and performs other cleanup operations before the <see cref="Datastream"/> is reclaimed by garbage collection.
    /// </summary>
    ~Datastream()
    {
      Dispose(false);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      // No managed resources are owned, so both disposal paths only drop references. Afterwards
      // Name, FileName and Parent return null.
      if (!disposed)
      {
        // Free unmanaged objects
        fileName = null;
        name = null;
        parent = null;

        disposed = true;
      }
    }
  }
}
