/*
 * Exception types for broken business rules, all derived from BusinessLogicException so a caller
 * can catch them as one kind and pass the message on.
 */
using System;

namespace EvveVia
{
    /// <summary>
    /// Ett brott mot en affärsregel; meddelandet går till klienten.
    /// </summary>
    public class BusinessLogicException : Exception
    {
        public BusinessLogicException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown by the RetrieveItem methods when no record matches the id.
    /// </summary>
    public class ItemNotFoundException : BusinessLogicException
    {
        public ItemNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when the verification date falls in a month whose lock is set.
    /// </summary>
    public class LockConflictException : BusinessLogicException
    {
        public LockConflictException(string message) : base(message)
        {
        }
    }

    public class RelatedDataException : BusinessLogicException
    {
        public RelatedDataException(string message) : base(message)
        {
        }
    }

    public class YearClosedException : BusinessLogicException
    {
        public YearClosedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when a verification is given an Id already used in its year and series.
    /// </summary>
    public class ItemAlreadyExistsException : BusinessLogicException
    {
        public ItemAlreadyExistsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown by DataAnnotationsValidator, and by JournalEntryCRUD for dates outside the year,
    /// unknown series and unbalanced amounts.
    /// </summary>
    public class ValidationException : BusinessLogicException
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
