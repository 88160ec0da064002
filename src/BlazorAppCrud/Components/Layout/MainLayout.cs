/*
 * Wraps every routed page in a nav bar built from the static Menu table, followed by a main
 * container that renders the page Body.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace BlazorAppCrud.Components.Layout;

public class MainLayout : LayoutComponentBase
{
    /// <summary>
    /// Each pair is a relative route and its link text; the base href of / makes "tareas" resolve
    /// to /tareas.
    /// </summary>
    private static readonly (string Ruta, string Texto)[] Menu =
    {
        ("tareas", "Tareas"),
        ("profesores", "Profesores"),
        ("cursos", "Cursos"),
        ("materias", "Materias"),
        ("plantilla-crud", "Plantilla CRUD"),
        ("crud-builder", "Constructor de CRUDs")
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "nav nav-pills mb-3");
        // Each pass reuses sequence numbers 2 to 7, which is valid because the renderer matches
        // repeated siblings by their order.
        foreach (var opcion in Menu)
        {
            builder.OpenComponent<NavLink>(2);
            builder.AddComponentParameter(3, "class", "nav-link");
            builder.AddComponentParameter(4, "href", opcion.Ruta);
            // The lambda captures opcion, and foreach gives each iteration its own variable, so
            // every link shows its own text.
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(b => b.AddContent(6, opcion.Texto)));
            builder.CloseComponent();
            builder.AddMarkupContent(7, " ");
        }
        builder.CloseElement();

        builder.OpenElement(8, "main");
        builder.AddAttribute(9, "class", "container-fluid");
        builder.AddContent(10, Body);
        builder.CloseElement();
    }
}
