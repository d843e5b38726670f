// Stand-in for UnityEngine.UnityException (Unity engine): the engine's exception.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
