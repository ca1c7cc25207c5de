using System;
using System.Globalization;
using torneTec.RealTimeTesting.RealTimeTestManagerClient;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Represents an execution error of a torneTec RTT sequence.
  /// </summary>
  /// <remarks>Internal class, subject to change</remarks>
  public class ExecutionError : IDisposable
  {
    private bool disposed;
    private Sequence parent;
    private string stack;
    private string type;
    private string value;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExecutionError"/> class.
    /// The instance is created from a <see cref="IRTSequenceExecutionError"/> object.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="executionError">The <see cref="IRTSequenceExecutionError"/> object.</param>
    public ExecutionError(Sequence parent, IRTSequenceExecutionError executionError)
    {
      // The parent is mandatory, while a null execution error yields empty fields and so an empty
      // error text.
      if (parent == null)
      {
        throw new ArgumentNullException("parent");
      }

      this.parent = parent;
      if (executionError != null)
      {
        stack = executionError.Stack;
        type = executionError.Type;
        value = executionError.Value;
      }
      else
      {
        stack = String.Empty;
        type = String.Empty;
        value = String.Empty;
      }
    }

    /// <summary>
    /// Gets the parent <see cref="Sequence"/> this instance belongs to.
    /// </summary>
    public Sequence Parent
    {
      get
      {
        return parent;
      }
    }

    /// <summary>
    /// Gets the stack trace.
    /// </summary>
    public string Stack
    {
      get
      {
        return stack;
      }
    }

    /// <summary>
    /// Gets the execution error's type.
    /// </summary>
    public string Type
    {
      get
      {
        return type;
      }
    }

    /// <summary>
    /// Gets the execution error's value.
    /// </summary>
    public string Value
    {
      get
      {
        return value;
      }
    }

    /// <summary>
    /// Update this instance with new data.
    /// </summary>
    /// <param name="executionError">The <see cref="IRTSequenceExecutionError"/> object.</param>
    public void Update(IRTSequenceExecutionError executionError)
    {
      // A null argument keeps the previous stack, type and value.
      if (executionError != null)
      {
        stack = executionError.Stack;
        type = executionError.Type;
        value = executionError.Value;
      }
    }

    /// <summary>
    /// Gets the actual error text of this execution error incl. description and RTT traceback.
    /// </summary>
    /// <param name="complete">if set to <c>true</c>, an extended error text (type:value incl. RTT traceback) is generated; if set to <c>false</c> only a brief error text (type:value) is generated.</param>
    /// <returns>The actual error text of this execution error.</returns>
    public string GetErrorText(bool complete = false)
    {
      // The result stays empty when both type and value are null or empty, even if a stack exists.
      // The traceback is only ever appended to non-empty text.
      string errorText = string.Empty;

      if (!string.IsNullOrEmpty(type))
      {
        if (!string.IsNullOrEmpty(value))
        {
          // For type "TypeError" and value "bad" this gives "TypeError: bad".
          errorText = string.Format(CultureInfo.CurrentCulture, "{0}: {1}", type, value);
          // The traceback is appended only when complete is true and the stack is non-empty,
          // giving "TypeError: bad\r\nRTT Traceback:\r\n" followed by the stack.
          if (complete && !string.IsNullOrEmpty(stack))
          {
            errorText = string.Format(CultureInfo.CurrentCulture, "{0}\r\nRTT Traceback:\r\n{1}", errorText, stack);
          }
        }
        else
        {
          // With no value, the type stands alone, without the ": " separator.
          errorText = string.Format(CultureInfo.CurrentCulture, "{0}", type);
          if (complete && !string.IsNullOrEmpty(stack))
          {
            errorText = string.Format(CultureInfo.CurrentCulture, "{0}\r\nRTT Traceback:\r\n{1}", errorText, stack);
          }
        }
      }
      else if (!string.IsNullOrEmpty(value))
      {
        // With no type, the value stands alone, also without a separator.
        errorText = string.Format(CultureInfo.CurrentCulture, "{0}", value);
        if (complete && !string.IsNullOrEmpty(stack))
        {
          errorText = string.Format(CultureInfo.CurrentCulture, "{0}\r\nRTT Traceback:\r\n{1}", errorText, stack);
        }
      }

      return errorText;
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
    /// Releases unmanaged resources and performs other cleanup operations before the <see cref="ExecutionError"/> is reclaimed by garbage collection.
    /// </summary>
    ~ExecutionError()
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
        // After disposal the properties return null, and GetErrorText returns an empty string.
        parent = null;
        stack = null;
        type = null;
        value = null;

        disposed = true;
      }
    }
  }
}
