/*
 * Page at /tareas that renders the generic CRUD component for Tarea, with the title "Tareas" and a
 * list icon.
 */
using BlazorAppCrud.Components.Crud;
using BlazorAppCrud.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorAppCrud.Components.Pages
{
    [Route("/tareas")]
    [Tareas.InteractiveServerRenderModeAttribute]
    public class Tareas : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals so the renderer can match frames between
            // renders.
            builder.OpenComponent<GenericCrud<Tarea>>(0);
            builder.AddComponentParameter(1, "Titulo", "Tareas");
            builder.AddComponentParameter(2, "Icono", "bi-list-task");
            builder.CloseComponent();
        }

        /// <summary>
        /// Applied to the class above, this makes the page render interactively on the server.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
