/*
 * Renders a row of three buttons, each wired to one callback supplied by the parent, so the parent
 * decides what each click does; the toolbar keeps no state of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorAppCrud.Components.Crud;

public class CrudToolbar : ComponentBase
{
    /// <summary>
    /// A callback the parent leaves unset is the default EventCallback, so clicking its button does
    /// nothing instead of throwing.
    /// </summary>
    [Parameter]
    public EventCallback OnNuevo { get; set; }

    [Parameter]
    public EventCallback OnRefrescar { get; set; }

    [Parameter]
    public EventCallback OnLimpiarFiltros { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "btn-group mb-2");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "btn btn-outline-primary");
        // Passing an EventCallback as onclick makes the renderer invoke it and then re-render the
        // component that owns the callback.
        builder.AddAttribute(4, "onclick", OnNuevo);
        builder.AddMarkupContent(5, "<span class=\"bi bi-plus-circle\"></span> Nuevo");
        builder.CloseElement();

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "btn btn-outline-secondary");
        builder.AddAttribute(8, "onclick", OnRefrescar);
        builder.AddMarkupContent(9, "<span class=\"bi bi-arrow-clockwise\"></span> Refrescar");
        builder.CloseElement();

        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "btn btn-outline-secondary");
        builder.AddAttribute(12, "onclick", OnLimpiarFiltros);
        builder.AddMarkupContent(13, "<span class=\"bi bi-funnel\"></span> Limpiar filtros");
        builder.CloseElement();

        builder.CloseElement();
    }
}
