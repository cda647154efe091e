using System;

namespace Technewlogic.ObjectLounge
{
    /// <summary>
    /// Thrown when a commit finds the entities in a state that the store may not hold.
    /// </summary>
    public class StateException : Exception
    {
        public StateException(string message)
            : base(message)
        {
        }
    }
}
