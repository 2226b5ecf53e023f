/*
 * An exception with no members of its own beyond the usual empty, message and message-with-inner
 * constructors.
 */
using System;

namespace CaltaVo.Contracts.DataValidation;

public class DeserializationException : Exception
{
    public DeserializationException()
    {
    }

    public DeserializationException(string message) : base(message)
    {
    }

    public DeserializationException(string message, Exception inner) : base(message, inner)
    {
    }
}
