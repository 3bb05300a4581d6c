/*
 * Maps a failed native result to the exception type the login flow catches. Cancellation is
 * checked first, then the internal error tag, with a plain OlgIdException for any other tag.
 */
using System;

namespace TORVATRA.Unity.OlgId
{
    static class ExceptionFactory
    {
        public static OlgIdException Create(ResultMessage message)
        {
            // Only failures are mapped; passing a success throws instead of returning.
            if (message.resultKind == ResultKind.Succeeded) {
                throw new InvalidOperationException("message.resultKind must not be " + ResultKind.Succeeded);
            }
            // Cancellation wins over any tag carried by the same message.
            if (message.resultKind == ResultKind.Cancelled) {
                return new OlgIdCancelledException(message);
            }
            switch (message.internalErrorTag) {
                case ErrorTag.AlreadyLoggedIn:
                    return new AlreadyLoggedInException(message);

                case ErrorTag.ProfileNotRegistered:
                    return new ProfileNotRegisteredException(message);

                case ErrorTag.RefreshTokenExpired:
                    return new RefreshTokenExpiredException(message);

                default:
                    return new OlgIdException(message);
            }
        }
    }
}
