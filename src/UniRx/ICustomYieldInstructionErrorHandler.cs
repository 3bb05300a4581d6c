/*
 * Exposes an error state and a rethrow flag, which the two Force methods switch off and on.
 */
using System;

namespace UniRx
{
    internal interface ICustomYieldInstructionErrorHandler
    {
        bool HasError { get; }
        Exception Error { get; }
        bool IsReThrowOnError { get; }
        void ForceDisableRethrowOnError();
        void ForceEnableRethrowOnError();
    }
}
