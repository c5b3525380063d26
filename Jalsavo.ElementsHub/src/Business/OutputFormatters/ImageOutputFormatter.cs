/*
 * Lets MVC content negotiation send byte-array results as PNG, JPEG or BMP bodies, writing the
 * bytes unchanged.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Net.Http.Headers;

namespace Jalsavo.ElementsHub.Business.OutputFormatters;

public class ImageOutputFormatter : OutputFormatter
{
    public ImageOutputFormatter()
    {
        SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse("image/png"));
        SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse("image/jpeg"));
        SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse("image/bmp"));
    }

    protected override bool CanWriteType(Type type)
    {
        // Only byte arrays qualify, so any other return type is left to the other formatters.
        return typeof(byte[]).IsAssignableFrom(type);
    }

    public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context)
    {
        var response = context.HttpContext.Response;
        
        // A null object is not a byte array, so nothing is written and the body stays empty.
        if (context.Object is byte[] buffer)
        {
            await response.Body.WriteAsync(buffer, 0, buffer.Length);
        }
    }
}
