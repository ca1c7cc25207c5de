using System;
using System.ComponentModel;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Provides data for the <see cref="LockableList{T}.LockableListChangedEvent"></see> event.
  /// </summary>
  public class LockableListChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Index fields use -1 to mean "no index"; only the move constructor sets oldIndex.
    /// </summary>
    private ListChangedType listChangedType;
    private int newIndex;
    private int oldIndex;
    private string name;
    private PropertyDescriptor propertyDescriptor;

    /// <summary>
    /// Initializes a new instance of the <see cref="LockableListChangedEventArgs"/> class.
    /// </summary>
    /// <param name="listChangedType">One of the <see cref="T:System.ComponentModel.ListChangedType"></see> values.</param>
    /// <param name="newIndex">The new index of the item affected by the change.</param>
    public LockableListChangedEventArgs(ListChangedType listChangedType, int newIndex)
    {
      this.listChangedType = listChangedType;
      this.newIndex = newIndex;
      // -1 signals that no item was moved, which OldIndex reports to handlers.
      this.oldIndex = -1;
      // The descriptor stays null unless one of the PropertyDescriptor constructors is used.
      this.propertyDescriptor = null;
      // Only this constructor defaults the name to an empty string; the others store the given
      // name, which may be null.
      this.name = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LockableListChangedEventArgs"/> class.
    /// </summary>
    /// <param name="listChangedType">One of the <see cref="T:System.ComponentModel.ListChangedType"></see> values.</param>
    /// <param name="newIndex">The index of the item affected by the change.</param>
    /// <param name="name">The name of the item.</param>
    public LockableListChangedEventArgs(ListChangedType listChangedType, int newIndex, string name)
    {
      this.listChangedType = listChangedType;
      this.newIndex = newIndex;
      this.oldIndex = -1;
      this.propertyDescriptor = null;
      this.name = name;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LockableListChangedEventArgs"/> class.
    /// </summary>
    /// <param name="listChangedType">One of the <see cref="T:System.ComponentModel.ListChangedType"></see> values.</param>
    /// <param name="propDesc">The <see cref="T:System.ComponentModel.PropertyDescriptor"></see> that was added, removed, or changed.</param>
    /// <param name="name">The name of the item.</param>
    public LockableListChangedEventArgs(ListChangedType listChangedType, PropertyDescriptor propDesc, string name)
    {
      this.listChangedType = listChangedType;
      // A property-level change concerns no item position, so both indexes are -1.
      this.newIndex = -1;
      this.oldIndex = -1;
      this.propertyDescriptor = propDesc;
      this.name = name;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LockableListChangedEventArgs"/> class.
    /// </summary>
    /// <param name="listChangedType">One of the <see cref="T:System.ComponentModel.ListChangedType"></see> values.</param>
    /// <param name="newIndex">The new index of the item affected by the change.</param>
    /// <param name="oldIndex">The previous index of the item affected by the change.</param>
    /// <param name="name">The name of the item.</param>
    public LockableListChangedEventArgs(ListChangedType listChangedType, int newIndex, int oldIndex, string name)
    {
      this.listChangedType = listChangedType;
      this.newIndex = newIndex;
      // This is the only constructor that keeps a caller-supplied old index, as needed for moves.
      this.oldIndex = oldIndex;
      this.propertyDescriptor = null;
      this.name = name;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LockableListChangedEventArgs"/> class.
    /// </summary>
    /// <param name="listChangedType">One of the <see cref="T:System.ComponentModel.ListChangedType"></see> values.</param>
    /// <param name="newIndex">The new index of the item affected by the change.</param>
    /// <param name="propDesc">The <see cref="T:System.ComponentModel.PropertyDescriptor"></see> that was added, removed, or changed.</param>
    /// <param name="name">The name of the item.</param>
    public LockableListChangedEventArgs(ListChangedType listChangedType, int newIndex, PropertyDescriptor propDesc, string name)
    {
      this.listChangedType = listChangedType;
      this.newIndex = newIndex;
      // The old index is -1 here too, so a consumer cannot tell a moved item from this
      // constructor's args.
      this.oldIndex = -1;
      this.propertyDescriptor = propDesc;
      this.name = name;
    }

    /// <summary>
    /// Gets ListChangedType of the event.
    /// </summary>
    /// <value>One of the ListChangedType values.</value>
    public ListChangedType ListChangedType
    {
      get
      {
        return listChangedType;
      }
    }

    /// <summary>
    /// Gets the index of the item that was affected by the change.
    /// </summary>
    /// <value>The index that was affected.</value>
    public int NewIndex
    {
      get
      {
        return newIndex;
      }
    }

    /// <summary>
    /// Gets the old index of the item that was moved.
    /// </summary>
    /// <value>The previous index of the item.</value>
    /// <remarks>
    /// If there hasn't been any item moved, -1 will be returned.
    /// </remarks>
    public int OldIndex
    {
      get
      {
        return oldIndex;
      }
    }

    /// <summary>
    /// Gets the name of the item that was added, deleted or changed.
    /// </summary>
    /// <value>
    /// The name of the item.
    /// </value>
    public string Name
    {
      get
      {
        return name;
      }
    }

    /// <summary>
    /// Gets the PropertyDescriptor of the item that was added, deleted or changed.
    /// </summary>
    /// <value>
    /// The PropertyDescriptor of the item.
    /// </value>
    public PropertyDescriptor PropertyDescriptor
    {
      get
      {
        return propertyDescriptor;
      }
    }
  }
}
