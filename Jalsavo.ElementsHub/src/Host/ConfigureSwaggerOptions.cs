/*
 * Swashbuckle calls Configure when it builds its generator options. For each API version, it adds
 * one Swagger document titled with the product name from the app service. Deprecated versions get
 * a note. It also installs a schema-ID selector that trims a V1Dto suffix and adds the
 * binary-response operation filter.
 */
using System;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Jalsavo.ElementsHub.Business.Core;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Jalsavo.ElementsHub.Host;

public class ConfigureSwaggerOptions : IConfigureOptions<SwaggerGenOptions>
{
    private readonly IApiVersionDescriptionProvider _provider;
    private readonly IAppService _appService;

    public ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider, IAppService appService)
    {
        _provider = provider;
        _appService = appService;
    }

    public void Configure(SwaggerGenOptions options)
    {
        foreach (var description in _provider.ApiVersionDescriptions)
        {
            // The group name keys the document. Versions that are not deprecated get an empty
            // description.
            options.SwaggerDoc(description.GroupName, new OpenApiInfo
            {
                Title = _appService.AppProductName,
                Version = description.ApiVersion.ToString(),
                Description = description.IsDeprecated ? "This API version is deprecated." : string.Empty
            });

            // Use shorter schema IDs
            options.CustomSchemaIds(type =>
            {
                // For example, VersionV1Dto becomes Version. The match ignores case, so a name
                // ending in v1dto is trimmed too. SystemCheckRunDtoV1 does not end with the suffix
                // and keeps its full name.
                const string suffix = "V1Dto";
                var name = type.Name;
                return name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
                    ? name.Substring(0, name.Length - suffix.Length)
                    : name;
            });
            options.OperationFilter<ProducesBinaryResponseTypeOperationFilter>();
        }
    }
}
