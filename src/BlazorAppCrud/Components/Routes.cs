/*
 * Scans the Program assembly for routable components and renders a matched one through RouteView,
 * using MainLayout as the default layout.
 */
using BlazorAppCrud.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace BlazorAppCrud.Components;

public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, "AppAssembly", typeof(Program).Assembly);
        // Found is a RenderFragment<RouteData>: the outer lambda takes the matched route and
        // returns the fragment that renders it.
        builder.AddComponentParameter(2, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(3);
            found.AddComponentParameter(4, "RouteData", routeData);
            found.AddComponentParameter(5, "DefaultLayout", typeof(MainLayout));
            found.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
