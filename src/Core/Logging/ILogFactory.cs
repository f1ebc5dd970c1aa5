/*
 * Creates an ILog for a given Type.
 */
using System;

namespace JalvaLix.Core.Logging
{
    public interface ILogFactory
    {
        ILog GetLogger (Type type);
    }
}
