/*
 * Documents binary response bodies in the generated OpenAPI output. Each attribute on an action
 * names one status code and its media types. The operation filter runs per operation and calls
 * Apply on every such attribute. Apply rewrites the response for that status so that each listed
 * media type gets a string schema with binary format. Apply itself reads all attributes on the
 * method, so each call repeats the same rewrite, and the result is unchanged.
 */
using System.Reflection;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.OpenApi.Models;

namespace Jalsavo.ElementsHub.Host;

/// <summary>
/// Attribute to mark actions with binary content type responses
/// Explicitly documents binary response types
///
/// Note: this attribute is not sufficient if it is not applied in conjunction with ProducesResponseType attribute
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class ProducesBinaryResponseTypeAttribute : Attribute, IOperationFilter
{
    public ProducesBinaryResponseTypeAttribute(int statusCode, params string[] contentTypes)
    {
        StatusCode = statusCode;
        // With no content types given, the response is documented as application/octet-stream.
        ContentTypes = contentTypes.Length > 0 ? contentTypes : ["application/octet-stream"];
    }

    public int StatusCode { get; }
    public string[] ContentTypes { get; }

    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var attributes = context.MethodInfo.GetCustomAttributes<ProducesBinaryResponseTypeAttribute>();
        foreach (var attribute in attributes)
        {
            var statusCodeKey = attribute.StatusCode.ToString();
            
            // Get or create the response
            if (!operation.Responses.TryGetValue(statusCodeKey, out var response))
            {
                // A status not yet documented, for example by ProducesResponseType, gets a new
                // response with a description taken from its code.
                response = new OpenApiResponse
                {
                    Description = GetDescriptionForStatusCode(attribute.StatusCode)
                };
                operation.Responses[statusCodeKey] = response;
            }

            // Replace content
            response.Content = new Dictionary<string, OpenApiMediaType>();

            // Add binary content types
            foreach (var contentType in attribute.ContentTypes)
            {
                // Content was just replaced with an empty map, so any schema documented earlier
                // for this status is dropped. Only the listed types remain, and a repeated type
                // overwrites its own entry.
                response.Content[contentType] = new OpenApiMediaType
                {
                    Schema = new OpenApiSchema
                    {
                        Type = "string",
                        Format = "binary"
                    }
                };
            }
        }
    }

    /// <summary>
    /// Unlisted codes, such as 201, fall back to the generic text Response.
    /// </summary>
    private static string GetDescriptionForStatusCode(int statusCode) => statusCode switch
    {
        200 => "Success",
        400 => "Bad Request",
        404 => "Not Found",
        500 => "Internal Server Error",
        _ => "Response"
    };
}

/// <summary>
/// Operation filter that processes ProducesBinaryResponseType attributes
/// </summary>
public class ProducesBinaryResponseTypeOperationFilter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Swashbuckle registers this filter, not the attribute, which is why it finds and forwards
        // to each attribute on the action.
        var attributes = context.MethodInfo.GetCustomAttributes<ProducesBinaryResponseTypeAttribute>();
        
        foreach (var attribute in attributes)
        {
            attribute.Apply(operation, context);
        }
    }
}
