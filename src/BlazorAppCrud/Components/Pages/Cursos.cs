/*
 * Page at /cursos, rendered in interactive server mode, that shows GenericCrud for Curso with the
 * title "Cursos" and the mortarboard icon.
 */
using BlazorAppCrud.Components.Crud;
using BlazorAppCrud.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorAppCrud.Components.Pages;

[Route("/cursos")]
[InteractiveServerPage]
public class Cursos : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GenericCrud<Curso>>(0);
        builder.AddComponentParameter(1, "Titulo", "Cursos");
        builder.AddComponentParameter(2, "Icono", "bi-mortarboard");
        builder.CloseComponent();
    }
}
