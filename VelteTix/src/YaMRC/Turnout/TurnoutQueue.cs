using System.Collections.Generic;

namespace VelteTix.YaMRC.Turnout
{
    /// <summary>
    /// Queue of pending turnout operations.
    /// </summary>
    public class TurnoutQueue : VelteTix.Utils.OperationQueue
    {
    }
}
