/*
 * Checks a deserialized request, response or stream part by name; every method returns nothing, so
 * failures must surface as exceptions.
 */
namespace CaltaVo.Contracts.DataValidation;

/// <summary>
///     Validation deserializable types
/// </summary>
public interface IDeserializationValidator
{
    void ValidateRequest(string methodName, object request);

    void ValidateResponse(string methodName, object response);

    void ValidateStreamPart(string streamType, object part);
}
