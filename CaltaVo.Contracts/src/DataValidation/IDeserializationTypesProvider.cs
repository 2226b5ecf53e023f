/*
 * Supplies three name-to-type maps, one each for requests, responses and stream parts, that
 * validation can look up.
 */
using System;
using System.Collections.Generic;

namespace CaltaVo.Contracts.DataValidation;

public interface IDeserializationTypesProvider
{
    IReadOnlyDictionary<string, Type> GetRequestValidationTypes();

    IReadOnlyDictionary<string, Type> GetResponseValidationTypes();

    IReadOnlyDictionary<string, Type> GetStreamValidationTypes();
}
