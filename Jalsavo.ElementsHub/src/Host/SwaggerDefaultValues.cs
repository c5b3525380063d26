using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalsavo.ElementsHub.Host;

/// <inheritdoc cref="IOperationFilter"/>
/// <summary>
/// Represents the Swagger/Swashbuckle operation filter used to document the implicit API version parameter.
/// </summary>
/// <remarks>This <see cref="IOperationFilter"/> is only required due to bugs in the <see cref="SwaggerGenerator"/>.
/// Once they are fixed and published, this class can be removed.</remarks>
public class SwaggerDefaultValues : IOperationFilter
{
    /// <summary>
    /// Applies the filter to the specified operation using the given context.
    /// </summary>
    /// <param name="operation">The operation to apply the filter to.</param>
    /// <param name="context">The current operation filter context.</param>
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var apiDescription = context.ApiDescription;

        // Deprecation comes from the API versioning metadata for this operation.
        if (apiDescription.IsDeprecated())
        {
            operation.Deprecated = true;
        }

        // Operations without parameters have a null list.
        if (operation.Parameters == null)
        {
            return;
        }

        // Sets the description for each parameter in the API.
        foreach (var parameter in operation.Parameters)
        {
            // Matched by name; only the first match is used.
            var description = apiDescription.ParameterDescriptions.FirstOrDefault(p => p.Name == parameter.Name);
            if (description is not null)
            {
                // Update description
                parameter.Description ??= description.ModelMetadata.Description;

                // Can only make a parameter required, never optional.
                parameter.Required |= description.IsRequired;
            }
        }
    }
}
