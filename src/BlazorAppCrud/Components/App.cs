/*
 * Builds the whole HTML page by hand: a head with meta and base tags plus a HeadOutlet, and a body
 * holding Routes and then the Blazor script.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorAppCrud.Components;

public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals the diff uses to match nodes across renders, so each
        // must stay unique within this method.
        builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "es");

        builder.OpenElement(3, "head");
        builder.AddMarkupContent(4,
            "<meta charset=\"utf-8\" />\n" +
            "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />\n" +
            "<base href=\"/\" />\n");
        builder.OpenComponent<HeadOutlet>(5);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(6, "body");
        builder.OpenComponent<Routes>(7);
        builder.CloseComponent();
        builder.AddMarkupContent(8, "<script src=\"_framework/blazor.web.js\"></script>");
        builder.CloseElement();

        builder.CloseElement();
    }
}
