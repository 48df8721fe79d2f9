/*
 * Runs every DataAnnotations attribute on an object and turns all failures into one exception
 * whose message joins their texts.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace EvveVia
{
    public static class DataAnnotationsValidator
    {
        /// <summary>
        /// Prövar objektets alla valideringsattribut; kastar ValidationException med felens meddelanden.
        /// </summary>
        public static void Validate(object item)
        {
            var results = new List<ValidationResult>();
            // Passing true checks every property attribute, not only Required. The unqualified
            // ValidationException below is EvveVia's own, because a type in the enclosing
            // namespace wins over one imported by a using directive.
            if (!Validator.TryValidateObject(item, new ValidationContext(item), results, true))
            {
                throw new ValidationException(string.Join(" ", results.Select(r => r.ErrorMessage)));
            }
        }
    }
}
