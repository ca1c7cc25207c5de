using System;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Provides data for the <see cref="ServerCollection.NewLogMessageEvent"/> event.
  /// </summary>
  public class LogMessageEventArgs : EventArgs
  {
    /// <summary>
    /// No member of this class writes these fields after the constructor, so an instance keeps the
    /// values it was created with.
    /// </summary>
    private string board;
    private LogLevel logLevel;
    private string message;
    private string module;
    private string sequence;
    private DateTime time;

    /// <summary>
    /// Initializes a new instance of the <see cref="LogMessageEventArgs"/> class.
    /// </summary>
    /// <param name="logLevel">The log level.</param>
    /// <param name="module">The module name.</param>
    /// <param name="time">The time.</param>
    /// <param name="board">The board name.</param>
    /// <param name="sequence">The sequence name.</param>
    /// <param name="message">The message.</param>
    public LogMessageEventArgs(LogLevel logLevel, string module, DateTime time, string board, string sequence, string message)
    {
      // Only Info, Warning and Error are accepted. Any other LogLevel value, including an integer
      // cast to LogLevel that has no named member, throws before any field is set.
      if ((logLevel != LogLevel.Info) && (logLevel != LogLevel.Warning) && (logLevel != LogLevel.Error))
      {
        throw new ArgumentOutOfRangeException("logLevel");
      }
      // The level is stored only after it has passed the check above, so the LogLevel property
      // always returns Info, Warning or Error.
      this.logLevel = logLevel;
      this.time = time;
      this.module = module;
      this.board = board;
      this.sequence = sequence;
      this.message = message;
    }

    /// <summary>
    /// Gets the board name.
    /// </summary>
    /// <value>The board's name.</value>
    public string Board
    {
      get
      {
        return board;
      }
    }

    /// <summary>
    /// Gets the log level.
    /// </summary>
    /// <value>One of the LogLevel values.</value>
    public LogLevel LogLevel
    {
      get
      {
        return logLevel;
      }
    }

    /// <summary>
    /// Gets the message.
    /// </summary>
    /// <value>The message.</value>
    public string Message
    {
      get
      {
        return message;
      }
    }

    /// <summary>
    /// Gets the module name.
    /// </summary>
    /// <value>The module's name.</value>
    public string Module
    {
      get
      {
        return module;
      }
    }

    /// <summary>
    /// Gets the sequence name.
    /// </summary>
    /// <value>The sequence's name.</value>
    public string Sequence
    {
      get
      {
        return sequence;
      }
    }

    /// <summary>
    /// Gets the time.
    /// </summary>
    /// <value>The time.</value>
    public DateTime Time
    {
      get
      {
        return time;
      }
    }
  }
}
