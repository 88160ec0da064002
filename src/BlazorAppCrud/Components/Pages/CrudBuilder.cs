/*
 * Renders a form for picking an entity type found on ApplicationDbContext and entering a title,
 * route and Bootstrap icon, then turns those inputs into the text of a Razor page that hosts
 * GenericCrud for that entity. The private fields are shared state: the render tree binds them to
 * inputs, GenerarCodigo reads them, and GenerarCodigo writes codigoGenerado, mensaje and
 * claseMensaje back. CrearArchivo always runs GenerarCodigo first, so the file matches the current
 * inputs. It then writes the text under the content root's Components/Pages folder unless a file
 * of that name already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BlazorAppCrud.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;

namespace BlazorAppCrud.Components.Pages;

[Route("/crud-builder")]
[InteractiveServerPage]
public class CrudBuilder : ComponentBase
{
    [Inject]
    private IWebHostEnvironment Env { get; set; } = default!;

    /// <summary>
    /// Holds a type's short Name, not a full type name. The empty string means nothing is selected,
    /// which the validation in GenerarCodigo rejects.
    /// </summary>
    private string entidadSeleccionada = "";
    private string titulo = "";
    private string ruta = "";
    private string icono = "bi-table";

    /// <summary>
    /// While this is blank, the render tree hides the code area and CrearArchivo stops without
    /// writing a file.
    /// </summary>
    private string codigoGenerado = "";
    private string mensaje = "";
    /// <summary>
    /// Bootstrap alert class appended after "alert" when the message box is rendered, for example
    /// "alert alert-warning mt-3".
    /// </summary>
    private string claseMensaje = "alert-info";

    /// <summary>
    /// Reflects over the public properties of ApplicationDbContext and yields T for each
    /// DbSet&lt;T&gt;, sorted by type name. The query is deferred, so it runs again on every
    /// access: once per render and once in each validation.
    /// </summary>
    private IEnumerable<Type> EntidadesDisponibles =>
        typeof(ApplicationDbContext)
            .GetProperties()
            .Where(p =>
                p.PropertyType.IsGenericType &&
                p.PropertyType.GetGenericTypeDefinition() ==
                typeof(DbSet<>))
            .Select(p => p.PropertyType.GetGenericArguments()[0])
            .OrderBy(t => t.Name);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Constructor Visual de CRUDs</h3>\n\n");

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "card p-4");

        // Entidad
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "mb-3");
        builder.AddMarkupContent(5, "<label class=\"form-label\">Entidad</label>\n        ");
        builder.OpenElement(6, "select");
        builder.AddAttribute(7, "class", "form-control");
        // Two-way binding: the value is formatted from the field, and the onchange binder writes
        // the chosen option back. SetUpdatesAttributeName tells the renderer that "value" is
        // changed by that event.
        builder.AddAttribute(8, "value", BindConverter.FormatValue(entidadSeleccionada));
        builder.AddAttribute(9, "onchange",
            EventCallback.Factory.CreateBinder(this, valor => entidadSeleccionada = valor, entidadSeleccionada));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(10, "option");
        builder.AddAttribute(11, "value", "");
        builder.AddContent(12, "Seleccione...");
        builder.CloseElement();
        // The options inside this loop share sequence numbers 13 to 15 because each one comes from
        // the same source position.
        foreach (var entidad in EntidadesDisponibles)
        {
            builder.OpenElement(13, "option");
            builder.AddAttribute(14, "value", entidad.Name);
            builder.AddContent(15, entidad.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(16, "\n\n    ");

        // Título
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "mb-3");
        builder.AddMarkupContent(19, "<label class=\"form-label\">Título del CRUD</label>\n        ");
        builder.OpenElement(20, "input");
        builder.AddAttribute(21, "class", "form-control");
        builder.AddAttribute(22, "value", BindConverter.FormatValue(titulo));
        builder.AddAttribute(23, "onchange",
            EventCallback.Factory.CreateBinder(this, valor => titulo = valor, titulo));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(24, "\n\n    ");

        // Ruta
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "mb-3");
        builder.AddMarkupContent(27, "<label class=\"form-label\">Ruta</label>\n        ");
        builder.OpenElement(28, "input");
        builder.AddAttribute(29, "class", "form-control");
        builder.AddAttribute(30, "value", BindConverter.FormatValue(ruta));
        builder.AddAttribute(31, "onchange",
            EventCallback.Factory.CreateBinder(this, valor => ruta = valor, ruta));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(32, "\n        <small class=\"text-muted\">Ejemplo: cursos, materias, profesores</small>");
        builder.CloseElement();

        builder.AddMarkupContent(33, "\n\n    ");

        // Icono
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "mb-3");
        builder.AddMarkupContent(36, "<label class=\"form-label\">Icono Bootstrap</label>\n        ");
        builder.OpenElement(37, "input");
        builder.AddAttribute(38, "class", "form-control");
        builder.AddAttribute(39, "value", BindConverter.FormatValue(icono));
        builder.AddAttribute(40, "onchange",
            EventCallback.Factory.CreateBinder(this, valor => icono = valor, icono));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(41, "\n        <small class=\"text-muted\">Ejemplo: bi-book, bi-person-badge, bi-list-task</small>");
        builder.CloseElement();

        builder.AddMarkupContent(42, "\n\n    ");

        builder.OpenElement(43, "button");
        builder.AddAttribute(44, "class", "btn btn-primary");
        builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerarCodigo));
        builder.AddMarkupContent(46, "\n        Generar código\n    ");
        builder.CloseElement();

        builder.AddMarkupContent(47, "\n\n    ");

        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "class", "btn btn-success ms-2");
        builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CrearArchivo));
        builder.AddMarkupContent(51, "\n        Crear archivo Razor\n    ");
        builder.CloseElement();

        // The message box sits inside the card, after the buttons, and appears only when mensaje
        // has visible text.
        if (!string.IsNullOrWhiteSpace(mensaje))
        {
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "alert " + claseMensaje + " mt-3");
            builder.AddContent(54, mensaje);
            builder.CloseElement();
        }

        // Closes the card div opened at sequence 1, so the generated-code block renders below the
        // card.
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(codigoGenerado))
        {
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "mt-4");
            builder.AddMarkupContent(57, "<h5>Código generado</h5>\n\n        ");
            builder.OpenElement(58, "textarea");
            builder.AddAttribute(59, "class", "form-control font-monospace");
            builder.AddAttribute(60, "rows", "12");
            builder.AddAttribute(61, "readonly", true);
            builder.AddContent(62, codigoGenerado);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Resets the message, validates the selection, fills in defaults, and stores the page text.
    /// Example: with entity Curso and all three inputs blank, the title is "Cursos", the route is
    /// "cursos" and the icon is "bi-table".
    /// </summary>
    private void GenerarCodigo()
    {
        mensaje = "";
        claseMensaje = "alert-info";

        // Accepts only a name that is currently offered in the list. This also rejects the empty
        // "Seleccione..." choice, since no type has an empty name.
        if (!EntidadesDisponibles.Any(t => t.Name == entidadSeleccionada))
        {
            codigoGenerado = "";
            mensaje = "Seleccione una entidad.";
            claseMensaje = "alert-warning";
            return;
        }

        var tituloFinal = string.IsNullOrWhiteSpace(titulo)
            ? entidadSeleccionada + "s"
            : titulo.Trim();

        var rutaFinal = string.IsNullOrWhiteSpace(ruta)
            ? entidadSeleccionada.ToLower() + "s"
            : LimpiarRuta(ruta);

        var iconoFinal = string.IsNullOrWhiteSpace(icono)
            ? "bi-table"
            : icono.Trim();

        // The route gets its leading slash here, and TEntity receives the bare type name, which
        // the generated page resolves through its @using lines.
        codigoGenerado =
            $"@page \"/{rutaFinal}\"\n" +
            "@rendermode InteractiveServer\n" +
            "\n" +
            "@using BlazorAppCrud.Components.Crud\n" +
            "@using BlazorAppCrud.Data\n" +
            "\n" +
            $"<GenericCrud TEntity=\"{entidadSeleccionada}\"\n" +
            $"             Titulo=\"{tituloFinal}\"\n" +
            $"             Icono=\"{iconoFinal}\" />";

        mensaje = "Código generado correctamente.";
        claseMensaje = "alert-success";
    }

    /// <summary>
    /// Because GenerarCodigo runs first, a missing entity leaves codigoGenerado empty, and its
    /// warning message stays on screen.
    /// </summary>
    private void CrearArchivo()
    {
        try
        {
            GenerarCodigo();

            if (string.IsNullOrWhiteSpace(codigoGenerado))
                return;

            // The file name comes from the entity name plus "s", not from the route or the title.
            // For example, Curso produces Cursos.razor.
            var nombreArchivo = entidadSeleccionada + "s.razor";

            var carpetaPages = Path.Combine(
                Env.ContentRootPath,
                "Components",
                "Pages");

            // Succeeds without change if the folder already exists.
            Directory.CreateDirectory(carpetaPages);

            var rutaArchivo = Path.Combine(
                carpetaPages,
                nombreArchivo);

            // An existing file is never overwritten. This warning replaces the success message
            // that GenerarCodigo set.
            if (File.Exists(rutaArchivo))
            {
                mensaje =
                    $"El archivo ya existe: Components/Pages/{nombreArchivo}";

                claseMensaje = "alert-warning";
                return;
            }

            File.WriteAllText(rutaArchivo, codigoGenerado);

            mensaje =
                $"Archivo creado correctamente: Components/Pages/{nombreArchivo}";

            claseMensaje = "alert-success";
        }
        catch (Exception ex)
        {
            // Any failure from the path or file calls is shown as a danger alert, and the
            // generated code stays visible.
            mensaje = "Error al crear el archivo: " + ex.Message;
            claseMensaje = "alert-danger";
        }
    }

    /// <summary>
    /// Trims, lower-cases and turns spaces into hyphens, and it removes slashes and backslashes
    /// rather than replacing them. Example: " Mis Materias/Nuevas " becomes "mis-materiasnuevas".
    /// </summary>
    private string LimpiarRuta(string texto)
    {
        return texto
            .Trim()
            .ToLower()
            .Replace(" ", "-")
            .Replace("/", "")
            .Replace("\\", "");
    }
}
