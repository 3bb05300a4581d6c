/*
 * Defines the result messages parsed from the native plugin's JSON and the exceptions built from
 * failures. LitJson fills the message fields by name, so the lowercase field names must stay as
 * they are. OlgIdException and OlgIdCancelledException are public for callers, while the
 * tag-specific subclasses stay internal for Client's recovery logic.
 */
using System;

namespace TORVATRA.Unity.OlgId
{
    class AlreadyLoggedInException : OlgIdException
    {
        internal AlreadyLoggedInException(ResultMessage message) : base(message) {}
    }

    class ProfileNotRegisteredException : OlgIdException
    {
        internal ProfileNotRegisteredException(ResultMessage message) : base(message) {}
    }

    class RefreshTokenExpiredException : OlgIdException
    {
        internal RefreshTokenExpiredException(ResultMessage message) : base(message) {}
    }

    class ResultMessage
    {
        public string subjectId;
        public ResultKind resultKind;
        public string errorCode;
        public string errorMessage;
        public ErrorTag internalErrorTag;
    }

    class GetOlgIdResultMessage : ResultMessage
    {
        public string olgId;
        public int callbackStatusCode;
        public string callbackResponseBody;
    }

    class OAuthConsumerMessage
    {
        public string token;
        public string tokenSecret;
        public string consumerKey;
        public string consumerSecret;
    }

    public class OlgIdException : Exception
    {
        /// <summary>
        /// The exception text is errorMessage when present, otherwise the result kind's name, such
        /// as Cancelled.
        /// </summary>
        internal OlgIdException(ResultMessage message) : base(
            !string.IsNullOrEmpty(message.errorMessage) ? message.errorMessage : message.resultKind.ToString())
        {
            // True only for a Cancelled result, so callers can tell a cancellation apart without
            // checking the subclass.
            Cancelled = message.resultKind == ResultKind.Cancelled;
            ErrorCode = message.errorCode;
            InternalErrorTag = message.internalErrorTag;
        }

        public bool Cancelled { get; private set; }

        public string ErrorCode { get; private set; }

        internal ErrorTag InternalErrorTag { get; private set; }
    }

    public class OlgIdCancelledException : OlgIdException
    {
        internal OlgIdCancelledException(ResultMessage message) : base(message) {}
    }
}
