/*
 * Progress overlay phases: start, progress and stop.
 */
using System;
namespace JalvaLix.Core.Messages
{
    public enum ProgressOverlayState
    {
        Start, 
        Progress, 
        Stop
    }
}
