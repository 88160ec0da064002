/*
 * Page at /materias, rendered in interactive server mode, that shows GenericCrud for Materia with
 * the title "Materias" and the book icon.
 */
using BlazorAppCrud.Components.Crud;
using BlazorAppCrud.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorAppCrud.Components.Pages;

[Route("/materias")]
[InteractiveServerPage]
public class Materias : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GenericCrud<Materia>>(0);
        builder.AddComponentParameter(1, "Titulo", "Materias");
        builder.AddComponentParameter(2, "Icono", "bi-book");
        builder.CloseComponent();
    }
}
