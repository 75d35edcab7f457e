/*
 * Declares an exception type whose only constructor passes a message to Exception.
 */
using System;

namespace Pathfinding {
    public class AstarOomException : Exception {
        public AstarOomException(string message) : base(message) { }
    }
}
