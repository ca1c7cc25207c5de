using System;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Provides data for the <see cref="ServerCollection.BoardChangedEvent"/> event.
  /// </summary>
  public class BoardChangedEventArgs : EventArgs
  {
    private ChangeType changeType;
    private Board board;

    /// <summary>
    /// Initializes a new instance of the <see cref="BoardChangedEventArgs"/> class.
    /// </summary>
    /// <param name="changeType">Type of the change.</param>
    /// <param name="board">The board.</param>
    public BoardChangedEventArgs(ChangeType changeType, Board board)
    {
      // Only Unknown, Variables, Sequences and Datastreams are accepted. Any other ChangeType,
      // including an integer cast to the enum, throws before any field is set.
      if ((changeType != ChangeType.Unknown) && (changeType != ChangeType.Variables) && (changeType != ChangeType.Sequences) && (changeType != ChangeType.Datastreams))
      {
        throw new ArgumentOutOfRangeException("changeType");
      }
      // A board is required, so handlers can read Board without a null check.
      if (board == null)
      {
        throw new ArgumentNullException("board");
      }
      this.changeType = changeType;
      this.board = board;
    }

    /// <summary>
    /// Gets the type of the change.
    /// </summary>
    /// <value>The type of the change.</value>
    public ChangeType ChangeType
    {
      get
      {
        return changeType;
      }
    }

    /// <summary>
    /// Gets the board which causes the change.
    /// </summary>
    /// <value>The board object.</value>
    public Board Board
    {
      get
      {
        return board;
      }
    }
  }
}
