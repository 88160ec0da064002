/*
 * Page at /profesores that renders nothing of its own: it hosts GenericCrud<Profesor>, passing a
 * title and a Bootstrap icon class.
 */
using BlazorAppCrud.Components.Crud;
using BlazorAppCrud.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorAppCrud.Components.Pages;

[Route("/profesores")]
[Profesores.InteractiveServerRenderMode]
public class Profesores : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Parameters are passed by name as strings, so they must match GenericCrud's parameter
        // properties exactly.
        builder.OpenComponent<GenericCrud<Profesor>>(0);
        builder.AddComponentParameter(1, "Titulo", "Profesores");
        builder.AddComponentParameter(2, "Icono", "bi-person-badge");
        builder.CloseComponent();
    }

    /// <summary>
    /// Gives this page interactive server rendering.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
