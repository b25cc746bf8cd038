/*
 * Five exception types that only pass a message, and sometimes an inner exception, to Exception.
 * The first three carry [Serializable] and a protected serialization constructor. The last two
 * have no such attribute and instead offer parameterless, message and message-with-inner
 * constructors.
 */
namespace Mitero.Exceptions //custom exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class EncryptedEmailException : Exception
    {
        public EncryptedEmailException(string message)
            : base(message)
        { }

        /// <summary>
        /// The runtime calls this during deserialization to restore the state that the base
        /// Exception stored.
        /// </summary>
        protected EncryptedEmailException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable]
    public class BannerException : Exception
    {
        public BannerException(string message)
            : base(message)
        { }

        protected BannerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable]
    public class RedirectLimitExceededException : Exception
    {
        public RedirectLimitExceededException(string message)
            : base(message)
        { }

        protected RedirectLimitExceededException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    public class EmailMappingException : Exception
    {
        public EmailMappingException()
        { }

        public EmailMappingException(string message)
            : base(message)
        { }

        /// <summary>
        /// The inner exception keeps the original failure available through InnerException.
        /// </summary>
        public EmailMappingException(string message, Exception inner)
            : base(message, inner)
        { }
    }

    public class RecipientMailingListException : Exception
    {
        public RecipientMailingListException() { }

        public RecipientMailingListException(string message)
            : base(message)
        { }

        /// <summary>
        /// Same shape as EmailMappingException: three constructors and no extra state.
        /// </summary>
        public RecipientMailingListException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
