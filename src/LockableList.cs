using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Represents a list which can be locked and sends events for every change.
  /// </summary>
  /// <typeparam name="T">Type of list.</typeparam>
  [Serializable]
  public class LockableList<T> : IList<T>
  {
    /// <summary>
    /// Every member touches internalList only inside lock(this). Derived lists expose this same
    /// object as SyncRoot, so outside code can join the same lock.
    /// </summary>
    private List<T> internalList;

    /// <summary>
    /// Initializes a new instance of the <see cref="LockableList{T}"/> class.
    /// </summary>
    /// <remarks>
    /// This constructor initializes the internal list as a new instance.
    /// </remarks>
    public LockableList()
    {
      // Each instance owns a fresh list, never shared, which is what Equals and GetHashCode rely
      // on.
      internalList = new List<T>();
    }

    /// <summary>
    /// The event is raised when the list changes.
    /// </summary>
    [field: NonSerialized]
    public event EventHandler<LockableListChangedEventArgs> LockableListChangedEvent;

    /// <summary>
    /// Every mutator calls this after leaving its lock. Handlers therefore run without the lock
    /// held, and the list may already have changed again by the time a handler reads it.
    /// </summary>
    private void FireLockableListChangedEvent(object sender, LockableListChangedEventArgs args)
    {
      LockableListChangedEvent?.Invoke(sender, args);
    }

    /// <summary>
    /// Adds an object to the end of the <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="item">The object to be added to the end of the <see cref="LockableList&lt;T&gt;"></see>. The value can be null for reference types.</param>
    public void Add(T item)
    {
      int index = 0;

      // The position is read in the same lock as the append, so it is exactly where the item
      // landed. Example: Count 4 before the call gives index 4.
      lock (this)
      {
        index = Count;
        internalList.Add(item);
      }

      // The event is raised only after a successful add. If Add throws, no event is raised.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.ItemAdded, index));
    }

    /// <summary>
    /// Adds the elements of the specified collection to the end of the <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="collection">The collection whose elements should be added to the end of the <see cref="LockableList&lt;T&gt;"></see>. The collection itself cannot be null, but it can contain elements that are null, if type T is a reference type.</param>
    public void AddRange(IEnumerable<T> collection)
    {
      int index = 0;

      lock (this)
      {
        // One event covers the whole range, carrying the index of the first new element. An empty
        // collection still raises it. A null collection throws inside the lock, and no event is
        // raised.
        index = Count;
        internalList.AddRange(collection);
      }

      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.ItemAdded, index));
    }

    /// <summary>
    /// Returns a read-only <see cref="T:System.Collections.Generic.IList`1"></see> wrapper for the current collection.
    /// </summary>
    /// <returns>A read-only <see cref="T:System.Collections.Generic.IList`1"></see> wrapper around the current <see cref="T:System.Collections.Generic.List`1"></see>.</returns>
    public System.Collections.ObjectModel.ReadOnlyCollection<T> AsReadOnly()
    {
      // The wrapper is a live view of internalList. Reads through it do not take this lock and
      // raise no events.
      lock (this)
      {
        return internalList.AsReadOnly();
      }
    }

    /// <summary>
    /// Searches the entire sorted <see cref="LockableList&lt;T&gt;"></see> for an element using the default comparer and returns the zero-based index of the element.
    /// </summary>
    /// <param name="item">The object to locate. The value can be null for reference types.</param>
    /// <returns>The zero-based index of item in the sorted <see cref="LockableList&lt;T&gt;"></see>, if item is found; otherwise, a negative number that is the bitwise complement of the index of the next element that is larger than item or, if there is no larger element, the bitwise complement of <see cref="P:System.Collections.Generic.List`1.Count"></see>.</returns>
    public int BinarySearch(T item)
    {
      // The result is meaningful only if the list is sorted by the same comparer. No event is
      // raised, since nothing changes.
      lock (this)
      {
        return internalList.BinarySearch(item);
      }
    }

    /// <summary>
    /// Searches the entire sorted <see cref="LockableList&lt;T&gt;"></see> for an element using the specified comparer and returns the zero-based index of the element.
    /// </summary>
    /// <param name="item">The object to locate. The value can be null for reference types.</param>
    /// <param name="comparer">The <see cref="T:System.Collections.Generic.IComparer`1"></see> implementation to use when comparing elements, or null to use the default comparer <see cref="P:System.Collections.Generic.Comparer`1.Default"></see>.</param>
    /// <returns>The zero-based index of item in the sorted <see cref="LockableList&lt;T&gt;"></see>, if item is found; otherwise, a negative number that is the bitwise complement of the index of the next element that is larger than item or, if there is no larger element, the bitwise complement of <see cref="P:System.Collections.Generic.List`1.Count"></see>.</returns>
    public int BinarySearch(T item, IComparer<T> comparer)
    {
      lock (this)
      {
        return internalList.BinarySearch(item, comparer);
      }
    }

    /// <summary>
    /// Searches the entire sorted <see cref="LockableList&lt;T&gt;"></see> for an element using the default comparer and returns the zero-based index of the element.
    /// </summary>
    /// <param name="index">The zero-based starting index of the range to search.</param>
    /// <param name="count">The length of the range to search.</param>
    /// <param name="item">The object to locate. The value can be null for reference types.</param>
    /// <param name="comparer">The <see cref="T:System.Collections.Generic.IComparer`1"></see> implementation to use when comparing elements.</param>
    /// <returns>The zero-based index of item in the sorted <see cref="LockableList&lt;T&gt;"></see>, if item is found; otherwise, a negative number that is the bitwise complement of the index of the next element that is larger than item or, if there is no larger element, the bitwise complement of <see cref="P:System.Collections.Generic.List`1.Count"></see>.</returns>
    public int BinarySearch(int index, int count, T item, IComparer<T> comparer)
    {
      lock (this)
      {
        return internalList.BinarySearch(index, count, item, comparer);
      }
    }

    /// <summary>
    /// Removes all elements from the <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    public void Clear()
    {
      lock (this)
      {
        // Clearing an already empty list still raises the Reset event below.
        internalList.Clear();
      }

      // Reset uses index 0 as a placeholder; handlers should reread the whole list.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.Reset, 0));
    }

    /// <summary>
    /// Determines whether an element is in the <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="item">The object to locate in the <see cref="LockableList&lt;T&gt;"></see>. The value can be null for reference types.</param>
    /// <returns>true if item is found in the <see cref="LockableList&lt;T&gt;"></see>; otherwise, false.</returns>
    public bool Contains(T item)
    {
      lock (this)
      {
        return internalList.Contains(item);
      }
    }

    /// <summary>
    /// Converts the elements in the current <see cref="LockableList&lt;T&gt;"></see> to another type, and returns a list containing the converted elements.
    /// </summary>
    /// <param name="converter">A <see cref="T:System.Converter`2"></see> delegate that converts each element from one type to another type.</param>
    /// <typeparam name="TOutput">The type of the elements of the target type.</typeparam>
    /// <returns>A <see cref="T:System.Collections.Generic.List`1"></see> of the target type containing the converted elements from the current <see cref="LockableList&lt;T&gt;"></see>.</returns>
    public List<TOutput> ConvertAll<TOutput>(
    Converter<T, TOutput> converter)
    {
      lock (this)
      {
        // The converter runs while the lock is held, so other threads calling into this list wait
        // until it returns.
        return internalList.ConvertAll<TOutput>(converter);
      }
    }

    /// <summary>
    /// Copies the entire <see cref="LockableList&lt;T&gt;"></see> to a compatible one-dimensional array, starting at the beginning of the target array.
    /// </summary>
    /// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from <see cref="LockableList&lt;T&gt;"></see>. The <see cref="T:System.Array"></see> must have zero-based indexing.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="array">array</paramref> is null.</exception>
    /// <exception cref="T:System.ArgumentException">The number of elements in the source <see cref="LockableList&lt;T&gt;"></see> is greater than the number of elements that the destination <paramref name="array">array</paramref> can contain.</exception>
    public void CopyTo(T[] array)
    {
      lock (this)
      {
        internalList.CopyTo(array);
      }
    }

    /// <summary>
    /// Copies the entire <see cref="LockableList&lt;T&gt;"></see> to a compatible one-dimensional array, starting at the specified index of the target array.
    /// </summary>
    /// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from <see cref="LockableList&lt;T&gt;"></see>. The <see cref="T:System.Array"></see> must have zero-based indexing.</param>
    /// <param name="index">The zero-based index in <paramref name="array">array</paramref> at which copying begins.</param>
    /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index">index</paramref> is less than 0.</exception>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="array">array</paramref> is null.</exception>
    /// <exception cref="T:System.ArgumentException">The number of elements in the source <see cref="LockableList&lt;T&gt;"></see> is greater than the available space from <paramref name="index">index</paramref> to the end of the destination <paramref name="array">array</paramref>.</exception>
    public void CopyTo(T[] array, int index)
    {
      lock (this)
      {
        internalList.CopyTo(array, index);
      }
    }

    /// <summary>
    /// Copies a range of elements from the <see cref="LockableList&lt;T&gt;"></see> to a compatible one-dimensional array, starting at the specified index of the target array.
    /// </summary>
    /// <param name="index">The zero-based index in the source <see cref="LockableList&lt;T&gt;"></see> at which copying begins.</param>
    /// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from <see cref="LockableList&lt;T&gt;"></see>. The <see cref="T:System.Array"></see> must have zero-based indexing.</param>
    /// <param name="arrayIndex">The zero-based index in <paramref name="array">array</paramref> at which copying begins.</param>
    /// <param name="count">The number of elements to copy.</param>
    /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index">index</paramref> is less than 0.-or-<paramref name="arrayIndex">arrayIndex</paramref> is less than 0.-or-<paramref name="count">count</paramref> is less than 0.</exception>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="array">array</paramref> is null.</exception>
    /// <exception cref="T:System.ArgumentException"><paramref name="index">index</paramref> is equal to or greater than the <see cref="P:System.Collections.Generic.List`1.Count"></see> of the source <see cref="LockableList&lt;T&gt;"></see>.-or-The number of elements from <paramref name="index">index</paramref> to the end of the source <see cref="LockableList&lt;T&gt;"></see> is greater than the available space from <paramref name="arrayIndex">arrayIndex</paramref> to the end of the destination <paramref name="array">array</paramref>.</exception>
    public void CopyTo(int index, T[] array, int arrayIndex, int count)
    {
      lock (this)
      {
        internalList.CopyTo(index, array, arrayIndex, count);
      }
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object  is equal to the current object; otherwise, false.
    /// </returns>
    public override bool Equals(Object obj)
    {
      lock (this)
      {
        // List<T> does not override Equals, so this compares internal list references. Each
        // instance owns its own list, so a LockableList equals only itself.
        return (obj is LockableList<T> other) && internalList.Equals(other.internalList);
      }
    }

    /// <summary>
    /// Determines whether the <see cref="LockableList&lt;T&gt;"></see> contains elements that match the conditions defined by the specified predicate.
    /// </summary>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the elements to search for.</param>
    /// <returns>true if the <see cref="LockableList&lt;T&gt;"></see> contains one or more elements that match the conditions defined by the specified predicate; otherwise, false.</returns>
    public bool Exists(Predicate<T> match)
    {
      lock (this)
      {
        // The predicate runs under the lock. The same holds for the other Find, Exists and
        // TrueForAll members, so a slow predicate blocks other threads using this list.
        return internalList.Exists(match);
      }
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the first occurrence within the entire <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the element to search for.</param>
    /// <returns>The first element that matches the conditions defined by the specified predicate, if found; otherwise, the default value for type T.</returns>
    public T Find(Predicate<T> match)
    {
      lock (this)
      {
        return internalList.Find(match);
      }
    }

    /// <summary>
    /// Retrieves all the elements that match the conditions defined by the specified predicate.
    /// </summary>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the elements to search for.</param>
    /// <returns>A <see cref="T:System.Collections.Generic.List`1"></see> containing all the elements that match the conditions defined by the specified predicate, if found; otherwise, an empty <see cref="T:System.Collections.Generic.List`1"></see>.</returns>
    public List<T> FindAll(Predicate<T> match)
    {
      lock (this)
      {
        return internalList.FindAll(match);
      }
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the first occurrence within the entire <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the element to search for.</param>
    /// <returns>The zero-based index of the first occurrence of an element that matches the conditions defined by match, if found; otherwise, –1.</returns>
    public int FindIndex(Predicate<T> match)
    {
      lock (this)
      {
        return internalList.FindIndex(match);
      }
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the first occurrence within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that extends from the specified index to the last element.
    /// </summary>
    /// <param name="startIndex">The zero-based starting index of the search.</param>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the element to search for.</param>
    /// <returns>The zero-based index of the first occurrence of an element that matches the conditions defined by match, if found; otherwise, –1.</returns>
    /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="startIndex">startIndex</paramref> is outside the range of valid indexes for the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="match">match</paramref> is null.</exception>
    public int FindIndex(int startIndex, Predicate<T> match)
    {
      lock (this)
      {
        return internalList.FindIndex(startIndex, match);
      }
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the first occurrence within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that starts at the specified index and contains the specified number of elements.
    /// </summary>
    /// <param name="startIndex">The zero-based starting index of the search.</param>
    /// <param name="count">The number of elements in the section to search.</param>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the element to search for.</param>
    /// <returns>The zero-based index of the first occurrence of an element that matches the conditions defined by match, if found; otherwise, –1.</returns>
    /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="startIndex">startIndex</paramref> is outside the range of valid indexes for the <see cref="LockableList&lt;T&gt;"></see>.-or-<paramref name="count">count</paramref> is less than 0.-or-<paramref name="startIndex">startIndex</paramref> and <paramref name="count">count</paramref> do not specify a valid section in the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="match">match</paramref> is null.</exception>
    public int FindIndex(int startIndex, int count, Predicate<T> match)
    {
      lock (this)
      {
        return internalList.FindIndex(startIndex, count, match);
      }
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the last occurrence within the entire <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the element to search for.</param>
    /// <returns>The last element that matches the conditions defined by the specified predicate, if found; otherwise, the default value for type T.</returns>
    public T FindLast(Predicate<T> match)
    {
      lock (this)
      {
        return internalList.FindLast(match);
      }
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the last occurrence within the entire <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the element to search for.</param>
    /// <returns>The zero-based index of the last occurrence of an element that matches the conditions defined by match, if found; otherwise, –1.</returns>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="match">match</paramref> is null.</exception>
    public int FindLastIndex(Predicate<T> match)
    {
      lock (this)
      {
        return internalList.FindLastIndex(match);
      }
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the last occurrence within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that extends from the first element to the specified index.
    /// </summary>
    /// <param name="startIndex">The zero-based starting index of the backward search.</param>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the element to search for.</param>
    /// <returns>The zero-based index of the last occurrence of an element that matches the conditions defined by match, if found; otherwise, –1.</returns>
    /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="startIndex">startIndex</paramref> is outside the range of valid indexes for the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="match">match</paramref> is null.</exception>
    public int FindLastIndex(int startIndex, Predicate<T> match)
    {
      lock (this)
      {
        return internalList.FindLastIndex(startIndex, match);
      }
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that starts at the specified index and contains the specified number of elements.
    /// </summary>
    /// <param name="startIndex">The zero-based starting index of the search.</param>
    /// <param name="count">The number of elements in the section to search.</param>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the element to search for.</param>
    /// <returns>The zero-based index of the first occurrence of an element that matches the conditions defined by match, if found; otherwise, –1.</returns>
    /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="startIndex">startIndex</paramref> is outside the range of valid indexes for the <see cref="LockableList&lt;T&gt;"></see>.-or-<paramref name="count">count</paramref> is less than 0.-or-<paramref name="startIndex">startIndex</paramref> and <paramref name="count">count</paramref> do not specify a valid section in the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="match">match</paramref> is null.</exception>
    public int FindLastIndex(int startIndex, int count, Predicate<T> match)
    {
      lock (this)
      {
        return internalList.FindLastIndex(startIndex, count, match);
      }
    }

    /// <summary>
    /// Performs the specified action on each element of the <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="action">The Action&lt;T&gt; delegate to perform on each element of the <see cref="LockableList&lt;T&gt;"></see>.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="action">action</paramref> is null.</exception>
    /// <exception cref="T:System.InvalidOperationException">An element in the <see cref="LockableList&lt;T&gt;"></see> has been modified during the execution of <paramref name="action">action</paramref>.</exception>
    public void ForEach(Action<T> action)
    {
      lock (this)
      {
        // The action runs under the lock. List<T>.ForEach throws InvalidOperationException if the
        // action adds or removes items.
        internalList.ForEach(action);
      }

      // Reset is raised after every ForEach, whether or not the action changed anything. If the
      // action throws, no event is raised.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.Reset, 0));
    }

    /// <summary>
    /// Serves as a hash function for a particular type. <see cref="GetHashCode"></see> is suitable for use in hashing algorithms and data structures like a hash table.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="object"></see>.
    /// </returns>
    public override int GetHashCode()
    {
      lock (this)
      {
        // The hash code comes from the internal list instance, which keeps it consistent with
        // Equals.
        return internalList.GetHashCode();
      }
    }

    /// <summary>
    /// Creates a shallow copy of a range of elements in the source <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="index">The zero-based <see cref="LockableList&lt;T&gt;"></see> index at which the range starts.</param>
    /// <param name="count">The number of elements in the range.</param>
    /// <returns>A shallow copy of a range of elements in the source <see cref="LockableList&lt;T&gt;"></see>.</returns>
    /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index">index</paramref> is less than 0.-or-<paramref name="count">count</paramref> is less than 0.</exception>
    /// <exception cref="T:System.ArgumentException"><paramref name="index">index</paramref> and <paramref name="count">count</paramref> do not denote a valid range of elements in the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    public List<T> GetRange(int index, int count)
    {
      lock (this)
      {
        // This returns a separate shallow list. Changes to it neither affect this list nor raise
        // events.
        return internalList.GetRange(index, count);
      }
    }

    /// <summary>
    /// Gets the <see cref="T:System.Type"></see> of the internal list.
    /// </summary>
    /// <returns>Type object that represents the exact runtime type of the internal list.</returns>
    public new Type GetType()
    {
      // This hides object.GetType. Through a LockableList<T> reference it returns the type of the
      // internal List<T>; through an object reference it returns the real type.
      lock (this)
      {
        return internalList.GetType();
      }
    }

    /// <summary>
    /// Gets or sets the total number of elements the internal data structure can hold without resizing.
    /// </summary>
    /// <value></value>
    /// <returns>The number of elements that the <see cref="LockableList&lt;T&gt;"></see> can contain before resizing is required.</returns>
    /// <exception cref="T:System.ArgumentOutOfRangeException">Capacity is set to a value that is less than <see cref="P:System.Collections.Generic.List`1.Count"></see>.</exception>
    /// <exception cref="T:System.OutOfMemoryException">There is not enough memory available on the system.</exception>
    public int Capacity
    {
      get
      {
        lock (this)
        {
          return internalList.Capacity;
        }
      }
      set
      {
        lock (this)
        {
          // Changing Capacity raises no event, because the contents stay the same.
          internalList.Capacity = value;
        }
      }
    }

    /// <summary>
    /// Gets the number of elements actually contained in the <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <value></value>
    /// <returns>The number of elements actually contained in the <see cref="LockableList&lt;T&gt;"></see>.</returns>
    public int Count
    {
      get
      {
        lock (this)
        {
          // Count is exact only at the moment of the call. Callers combining it with other members
          // need to hold the lock across them.
          return internalList.Count;
        }
      }
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the first occurrence within the entire <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="item">The object to locate in the <see cref="LockableList&lt;T&gt;"></see>. The value can be null for reference types.</param>
    /// <returns>The zero-based index of the first occurrence of item within the entire <see cref="LockableList&lt;T&gt;"></see>, if found; otherwise, –1.</returns>
    public int IndexOf(T item)
    {
      lock (this)
      {
        return internalList.IndexOf(item);
      }
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the first occurrence within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that extends from the specified index to the last element.
    /// </summary>
    /// <param name="item">The object to locate in the <see cref="LockableList&lt;T&gt;"></see>. The value can be null for reference types.</param>
    /// <param name="index">The zero-based starting index of the search.</param>
    /// <returns>The zero-based index of the first occurrence of item within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that extends from index to the last element, if found; otherwise, –1.</returns>
    /// <exception cref="T:System.ArgumentOutOfRangeException">index is outside the range of valid indexes for the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    public int IndexOf(T item, int index)
    {
      lock (this)
      {
        return internalList.IndexOf(item, index);
      }
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the first occurrence within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that starts at the specified index and contains the specified number of elements.
    /// </summary>
    /// <param name="item">The object to locate in the <see cref="LockableList&lt;T&gt;"></see>. The value can be null for reference types.</param>
    /// <param name="index">The zero-based starting index of the search.</param>
    /// <param name="count">The number of elements in the section to search.</param>
    /// <returns>The zero-based index of the first occurrence of item within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that starts at index and contains count number of elements, if found; otherwise, –1.</returns>
    /// <exception cref="T:System.ArgumentOutOfRangeException">index is outside the range of valid indexes for the <see cref="LockableList&lt;T&gt;"></see>.-or-count is less than 0.-or-index and count do not specify a valid section in the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    public int IndexOf(T item, int index, int count)
    {
      lock (this)
      {
        return internalList.IndexOf(item, index, count);
      }
    }

    /// <summary>
    /// Inserts an element into the <see cref="LockableList&lt;T&gt;"></see> at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which item should be inserted.</param>
    /// <param name="item">The object to insert. The value can be null for reference types.</param>
    /// <exception cref="T:System.ArgumentOutOfRangeException">index is less than 0.-or-index is greater than <see cref="P:System.Collections.Generic.List`1.Count"></see>.</exception>
    public void Insert(int index, T item)
    {
      lock (this)
      {
        // An invalid index throws here, before any event is raised.
        internalList.Insert(index, item);
      }

      // The event carries the requested index, which is where the item now sits.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.ItemAdded, index));
    }

    /// <summary>
    /// Inserts the elements of a collection into the <see cref="LockableList&lt;T&gt;"></see> at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which the new elements should be inserted.</param>
    /// <param name="collection">The collection whose elements should be inserted into the <see cref="LockableList&lt;T&gt;"></see>. The collection itself cannot be null, but it can contain elements that are null, if type T is a reference type.</param>
    /// <exception cref="T:System.ArgumentOutOfRangeException">index is less than 0.-or-index is greater than <see cref="P:System.Collections.Generic.List`1.Count"></see>.</exception>
    /// <exception cref="T:System.ArgumentNullException">collection is null.</exception>
    public void InsertRange(int index, IEnumerable<T> collection)
    {
      lock (this)
      {
        // One event covers the whole inserted range. An empty collection still raises it.
        internalList.InsertRange(index, collection);
      }

      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.ItemAdded, index));
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the last occurrence within the entire <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="item">The object to locate in the <see cref="LockableList&lt;T&gt;"></see>. The value can be null for reference types.</param>
    /// <returns>The zero-based index of the last occurrence of item within the entire the <see cref="LockableList&lt;T&gt;"></see>, if found; otherwise, –1.</returns>
    public int LastIndexOf(T item)
    {
      lock (this)
      {
        return internalList.LastIndexOf(item);
      }
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the last occurrence within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that extends from the first element to the specified index.
    /// </summary>
    /// <param name="item">The object to locate in the <see cref="LockableList&lt;T&gt;"></see>. The value can be null for reference types.</param>
    /// <param name="index">The zero-based starting index of the backward search.</param>
    /// <returns>The zero-based index of the last occurrence of item within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that extends from the first element to index, if found; otherwise, –1.</returns>
    /// <exception cref="T:System.ArgumentOutOfRangeException">index is outside the range of valid indexes for the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    public int LastIndexOf(T item, int index)
    {
      lock (this)
      {
        return internalList.LastIndexOf(item, index);
      }
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the last occurrence within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that contains the specified number of elements and ends at the specified index.
    /// </summary>
    /// <param name="item">The object to locate in the <see cref="LockableList&lt;T&gt;"></see>. The value can be null for reference types.</param>
    /// <param name="index">The zero-based starting index of the backward search.</param>
    /// <param name="count">The number of elements in the section to search.</param>
    /// <returns>The zero-based index of the last occurrence of item within the range of elements in the <see cref="LockableList&lt;T&gt;"></see> that contains count number of elements and ends at index, if found; otherwise, –1.</returns>
    /// <exception cref="T:System.ArgumentOutOfRangeException">index is outside the range of valid indexes for the <see cref="LockableList&lt;T&gt;"></see>.-or-count is less than 0.-or-index and count do not specify a valid section in the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    public int LastIndexOf(T item, int index, int count)
    {
      lock (this)
      {
        return internalList.LastIndexOf(item, index, count);
      }
    }

    /// <summary>
    /// Removes the first occurrence of a specific object from the <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="item">The object to remove from the <see cref="LockableList&lt;T&gt;"></see>. The value can be null for reference types.</param>
    /// <returns>true if item is successfully removed; otherwise, false. This method also returns false if item was not found in the <see cref="LockableList&lt;T&gt;"></see>.</returns>
    public bool Remove(T item)
    {
      int index = 0;
      bool result = false;
      PropertyDescriptor propertyDescriptor = null;
      string name = string.Empty;

      lock (this)
      {
        // The index is taken before removal, under the same lock, so the event reports where the
        // item was. It is -1 when the item is absent, but then no event is raised.
        index = IndexOf(item);

        // The name is captured before removal, so handlers still learn what was removed. This
        // works only if T exposes a property named exactly "Name"; the match is case-sensitive.
        try
        {
          PropertyDescriptorCollection propDescCollection = TypeDescriptor.GetProperties(item);
          if (propDescCollection != null)
          {
            propertyDescriptor = propDescCollection.Find("Name", false);
            if (propertyDescriptor != null)
            {
              // If the Name value is null, ToString throws NullReferenceException. The catch below
              // then leaves the name empty.
              name = propertyDescriptor.GetValue(item).ToString();

            }
          }
        }
        catch (Exception)
        {
          propertyDescriptor = null;
          name = string.Empty;
        }
        finally
        {
          // Removal sits in finally so it runs whether or not the name lookup succeeded.
          result = internalList.Remove(item);
        }
      }

      if (result)
      {
        // Only an actual removal raises ItemDeleted. Removing an absent item is silent and returns
        // false.
        FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.ItemDeleted, index, name));
      }

      return result;
    }

    /// <summary>
    /// Removes all elements that match the conditions defined by the specified predicate.
    /// </summary>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions of the elements to remove.</param>
    /// <returns>The number of elements removed from the <see cref="LockableList&lt;T&gt;"></see>.</returns>
    /// <exception cref="T:System.ArgumentNullException">match is null.</exception>
    public int RemoveAll(Predicate<T> match)
    {
      int result = 0;

      lock (this)
      {
        result = internalList.RemoveAll(match);
      }

      // Reset is raised even when nothing matched and the result is 0.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.Reset, 0));

      return result;
    }

    /// <summary>
    /// Removes the element at the specified index of the <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="index">The zero-based index of the element to remove.</param>
    /// <exception cref="T:System.ArgumentOutOfRangeException">index is less than 0.-or-index is equal to or greater than <see cref="P:System.Collections.Generic.List`1.Count"></see>.</exception>
    public void RemoveAt(int index)
    {
      lock (this)
      {
        // An invalid index throws here, and no event is raised.
        internalList.RemoveAt(index);
      }

      // This event carries no name, unlike Remove, because the item is not read before removal.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.ItemDeleted, index));
    }

    /// <summary>
    /// Removes a range of elements from the <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    /// <param name="index">The zero-based starting index of the range of elements to remove.</param>
    /// <param name="count">The number of elements to remove.</param>
    /// <exception cref="T:System.ArgumentOutOfRangeException">index is less than 0.-or-count is less than 0.</exception>
    /// <exception cref="T:System.ArgumentException">index and count do not denote a valid range of elements in the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    public void RemoveRange(int index, int count)
    {
      lock (this)
      {
        internalList.RemoveRange(index, count);
      }

      // Only the start index is reported, not how many items went. A count of 0 still raises the
      // event.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.ItemDeleted, index));
    }

    /// <summary>
    /// Reverses the order of the elements in the entire <see cref="LockableList&lt;T&gt;"></see>.
    /// </summary>
    public void Reverse()
    {
      lock (this)
      {
        internalList.Reverse();
      }

      // This is a whole-list reorder, so Reset uses index 0.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.Reset, 0));
    }

    /// <summary>
    /// Reverses the order of the elements in the specified range.
    /// </summary>
    /// <param name="index">The zero-based starting index of the range to reverse.</param>
    /// <param name="count">The number of elements in the range to reverse.</param>
    /// <exception cref="T:System.ArgumentOutOfRangeException">index is less than 0.-or-count is less than 0.</exception>
    /// <exception cref="T:System.ArgumentException">index and count do not denote a valid range of elements in the <see cref="LockableList&lt;T&gt;"></see>.</exception>
    public void Reverse(int index, int count)
    {
      lock (this)
      {
        internalList.Reverse(index, count);
      }

      // For a range, the Reset carries the range start instead of 0, so handlers must not assume a
      // Reset index is always 0.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.Reset, index));
    }

    /// <summary>
    /// Sorts the elements in the entire <see cref="LockableList&lt;T&gt;"></see> using the default comparer.
    /// </summary>
    public void Sort()
    {
      lock (this)
      {
        internalList.Sort();
      }

      // Sort reorders everything, so Reset uses index 0. If the comparer throws, no event is
      // raised.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.Reset, 0));
    }

    /// <summary>
    /// Sorts the elements in the entire <see cref="LockableList&lt;T&gt;"></see> using the specified <see cref="T:System.Comparison`1"></see>.
    /// </summary>
    /// <param name="comparison">The <see cref="T:System.Comparison`1"></see> to use when comparing elements.</param>
    /// <exception cref="T:System.ArgumentNullException">comparison is null.</exception>
    /// <exception cref="T:System.ArgumentException">The implementation of comparison caused an error during the sort. For example, comparison might not return 0 when comparing an item with itself.</exception>
    public void Sort(Comparison<T> comparison)
    {
      lock (this)
      {
        internalList.Sort(comparison);
      }

      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.Reset, 0));
    }

    /// <summary>
    /// Sorts the elements in the entire <see cref="LockableList&lt;T&gt;"></see> using the specified comparer.
    /// </summary>
    /// <param name="comparer">The <see cref="T:System.Collections.Generic.IComparer`1"></see> implementation to use when comparing elements, or null to use the default comparer <see cref="P:System.Collections.Generic.Comparer`1.Default"></see>.</param>
    /// <exception cref="T:System.InvalidOperationException">comparer is null, and the default comparer <see cref="P:System.Collections.Generic.Comparer`1.Default"></see> cannot find implementation of the <see cref="T:System.IComparable`1"></see> generic interface or the <see cref="T:System.IComparable"></see> interface for type T.</exception>
    /// <exception cref="T:System.ArgumentException">The implementation of comparer caused an error during the sort. For example, comparer might not return 0 when comparing an item with itself.</exception>
    public void Sort(IComparer<T> comparer)
    {
      lock (this)
      {
        internalList.Sort(comparer);
      }

      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.Reset, 0));
    }

    /// <summary>
    /// Sorts the elements in a range of elements in <see cref="LockableList&lt;T&gt;"></see> using the specified comparer.
    /// </summary>
    /// <param name="index">The zero-based starting index of the range to sort.</param>
    /// <param name="count">The length of the range to sort.</param>
    /// <param name="comparer">The <see cref="T:System.Collections.Generic.IComparer`1"></see> implementation to use when comparing elements, or null to use the default comparer <see cref="P:System.Collections.Generic.Comparer`1.Default"></see>.</param>
    /// <exception cref="T:System.ArgumentOutOfRangeException">index is less than 0.-or-count is less than 0.</exception>
    /// <exception cref="T:System.ArgumentException">index and count do not specify a valid range in the <see cref="LockableList&lt;T&gt;"></see>.-or-The implementation of comparer caused an error during the sort. For example, comparer might not return 0 when comparing an item with itself.</exception>
    /// <exception cref="T:System.InvalidOperationException">comparer is null, and the default comparer <see cref="P:System.Collections.Generic.Comparer`1.Default"></see> cannot find an implementation of the <see cref="T:System.IComparable`1"></see> generic interface or the <see cref="T:System.IComparable"></see> interface for type T.</exception>
    public void Sort(int index, int count, IComparer<T> comparer)
    {
      lock (this)
      {
        internalList.Sort(index, count, comparer);
      }

      // As with the ranged Reverse, the Reset carries the range start.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.Reset, index));
    }

    /// <summary>
    /// Copies the elements of the <see cref="LockableList&lt;T&gt;"></see> to a new array.
    /// </summary>
    /// <returns>An array containing copies of the elements of the <see cref="LockableList&lt;T&gt;"></see>.</returns>
    public T[] ToArray()
    {
      lock (this)
      {
        // This is a copy taken under the lock; later changes to the list do not affect it.
        return internalList.ToArray();
      }
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override String ToString()
    {
      lock (this)
      {
        // List<T> does not override ToString, so this returns the type name, not the contents.
        return internalList.ToString();
      }
    }

    /// <summary>
    /// Sets the capacity to the actual number of elements in the <see cref="LockableList&lt;T&gt;"></see>, if that number is less than 90 percent of current capacity.
    /// </summary>
    public void TrimExcess()
    {
      lock (this)
      {
        internalList.TrimExcess();
      }

      // Reset is raised even though the elements are unchanged; only capacity may shrink.
      FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.Reset, 0));
    }

    /// <summary>
    /// Determines whether every element in the <see cref="LockableList&lt;T&gt;"></see> matches the conditions defined by the specified predicate.
    /// </summary>
    /// <param name="match">The <see cref="T:System.Predicate`1"></see> delegate that defines the conditions to check against the elements.</param>
    /// <returns>true if every element in the <see cref="LockableList&lt;T&gt;"></see> matches the conditions defined by the specified predicate; otherwise, false. If the list has no elements, the return value is true.</returns>
    public bool TrueForAll(Predicate<T> match)
    {
      lock (this)
      {
        // The result is true for an empty list.
        return internalList.TrueForAll(match);
      }
    }

    #region IList<T> Members

    /// <summary>
    /// Gets or sets the element at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index of the element to get or set.</param>
    /// <returns>The element at the specified index.</returns>
    public T this[int index]
    {
      get
      {
        lock (this)
        {
          return internalList[index];
        }
      }
      set
      {
        lock (this)
        {
          // An invalid index throws here, before the event is raised.
          internalList[index] = value;
        }

        // ItemChanged is raised on every set, even when the same value is stored again.
        FireLockableListChangedEvent(this, new LockableListChangedEventArgs(ListChangedType.ItemChanged, index));
      }
    }

    #endregion

    #region IEnumerable<T> Members

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// An <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<T> GetEnumerator()
    {
      lock (this)
      {
        // Only obtaining the enumerator is locked. Iteration runs without the lock, and a change
        // by any thread makes the next MoveNext throw InvalidOperationException.
        return internalList.GetEnumerator();
      }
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
      lock (this)
      {
        // This has the same locking as the generic enumerator: only its creation is guarded.
        return internalList.GetEnumerator();
      }
    }

    #endregion

    #region ICollection<T> Members

    /// <summary>
    /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"></see> is read-only.
    /// </summary>
    /// <value></value>
    /// <returns>true if the <see cref="T:System.Collections.Generic.ICollection`1"></see> is read-only; otherwise, false.</returns>
    public bool IsReadOnly
    {
      get
      {
        // The list itself is always writable. Wrappers such as DatastreamCollection report
        // read-only separately.
        return false;
      }
    }

    #endregion
  }
}
