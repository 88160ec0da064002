/*
 * Renders one interactive page that creates, edits, deletes, searches and pages task records
 * stored through Entity Framework Core. The inputs bind into the formulario object. Guardar
 * inserts that object, while Editar copies a row into a new object and switches the buttons so
 * that Actualizar writes it back onto the tracked entity. Each write opens its own short-lived
 * context from the factory and then reloads the whole list through CargarDatos. Search and paging
 * run in memory over that list on every render. Uploaded photos and files are written under the
 * web root, and only their relative URL is kept on the form.
 */
using System.Globalization;
using BlazorAppCrud.Components.Crud;
using BlazorAppCrud.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;

namespace BlazorAppCrud.Components.Pages;

/// <summary>
/// The route serves this page at /plantilla-crud, and the nested attribute below gives it
/// interactive server rendering, so event handlers run on the server and these fields live for the
/// connection.
/// </summary>
[Route("/plantilla-crud")]
[PlantillaCrud.InteractiveServerRenderMode]
public class PlantillaCrud : ComponentBase
{
    /// <summary>
    /// Supplies WebRootPath, the base folder under which GuardarArchivo writes uploads.
    /// </summary>
    [Inject] private IWebHostEnvironment Env { get; set; } = null!;
    /// <summary>
    /// A factory rather than one injected context: each operation creates and disposes its own
    /// context, so no tracked entity carries over from one click to the next.
    /// </summary>
    [Inject] private IDbContextFactory<ApplicationDbContext> DbFactory { get; set; } = null!;

    /// <summary>
    /// In-memory copy of all rows, with higher Ids first. CargarDatos replaces it wholesale, and it
    /// is the only source for search and paging.
    /// </summary>
    private List<Tarea> tareas = new();
    /// <summary>
    /// In create mode this is the very object added to the context. In edit mode it is a detached
    /// copy, never an instance held in tareas.
    /// </summary>
    private Tarea formulario = new();
    /// <summary>
    /// Search text. A blank or whitespace value disables filtering.
    /// </summary>
    private string busqueda = string.Empty;

    /// <summary>
    /// One-based page index. Eliminar clamps it back to TotalPaginas after rows disappear.
    /// </summary>
    private int paginaActual = 1;
    /// <summary>
    /// Page size, and also the divisor in TotalPaginas, so it must stay above zero.
    /// </summary>
    private int registrosPorPagina = 5;
    /// <summary>
    /// Chooses between showing the Guardar button and the Actualizar/Cancelar pair.
    /// </summary>
    private bool editando = false;

    /// <summary>
    /// Case-insensitive substring match on description or person in charge. Nothing is cached, so
    /// the query runs again each time it is enumerated.
    /// </summary>
    private IEnumerable<Tarea> TareasFiltradas =>
        tareas.Where(t =>
            string.IsNullOrWhiteSpace(busqueda) ||
            t.Descripcion.Contains(busqueda, StringComparison.OrdinalIgnoreCase) ||
            t.Encargado.Contains(busqueda, StringComparison.OrdinalIgnoreCase)
        );

    /// <summary>
    /// Divides the match count by the page size and rounds up, with a floor of 1 so an empty result
    /// still reads "Página 1 de 1". For example, 12 matches at 5 per page gives 2.4, which rounds
    /// up to 3.
    /// </summary>
    private int TotalPaginas =>
        Math.Max(1, (int)Math.Ceiling(TareasFiltradas.Count() / (double)registrosPorPagina));

    /// <summary>
    /// For example, on page 3 with 5 per page it skips 10 rows and takes up to 5, giving filtered
    /// rows 11 to 15.
    /// </summary>
    private IEnumerable<Tarea> TareasPaginadas =>
        TareasFiltradas
            .Skip((paginaActual - 1) * registrosPorPagina)
            .Take(registrosPorPagina);

    /// <summary>
    /// Builds the form card, then the list card with search box, table and pager. Each integer
    /// argument is a sequence number that Blazor uses to match nodes between renders, so it must
    /// stay a fixed literal per call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(1, "<h3 class=\"mb-3\">Gestión de Tareas</h3>\n\n");

        // FORMULARIO
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card shadow-sm mb-4");
        builder.AddMarkupContent(4, "<div class=\"card-header bg-primary text-white\">\n        Nueva / Editar tarea\n    </div>\n\n    ");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "card-body");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row g-3");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-md-6");
        builder.AddMarkupContent(11, "<label>Descripción</label>\n                ");
        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "class", "form-control");
        // FormatValue writes the current string into the input. The binder writes the changed text
        // back into formulario, and SetUpdatesAttributeName tells the renderer that this handler
        // updates the value attribute.
        builder.AddAttribute(14, "value", BindConverter.FormatValue(formulario.Descripcion));
        builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, valor => formulario.Descripcion = valor, formulario.Descripcion));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(16, "\n\n            ");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "col-md-3");
        builder.AddMarkupContent(19, "<label>Fecha inicial</label>\n                ");
        builder.OpenElement(20, "input");
        builder.AddAttribute(21, "type", "date");
        builder.AddAttribute(22, "class", "form-control");
        // The date travels as yyyy-MM-dd in the invariant culture, which is the form the browser's
        // date input reads and writes regardless of server culture.
        builder.AddAttribute(23, "value", BindConverter.FormatValue(formulario.FechaInicial, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime valor) => formulario.FechaInicial = valor, formulario.FechaInicial, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(25, "\n\n            ");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "col-md-3");
        builder.AddMarkupContent(28, "<label>Fecha final</label>\n                ");
        builder.OpenElement(29, "input");
        builder.AddAttribute(30, "type", "date");
        builder.AddAttribute(31, "class", "form-control");
        builder.AddAttribute(32, "value", BindConverter.FormatValue(formulario.FechaFinal, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime valor) => formulario.FechaFinal = valor, formulario.FechaFinal, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(34, "\n\n            ");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "col-md-4");
        builder.AddMarkupContent(37, "<label>Presupuesto</label>\n                ");
        builder.OpenElement(38, "input");
        builder.AddAttribute(39, "type", "number");
        builder.AddAttribute(40, "step", "0.01");
        builder.AddAttribute(41, "class", "form-control");
        // The invariant culture keeps a period as the decimal separator, matching the number
        // input, so 1234.5 is not read under a comma-decimal culture.
        builder.AddAttribute(42, "value", BindConverter.FormatValue(formulario.Presupuesto, CultureInfo.InvariantCulture));
        builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, (decimal valor) => formulario.Presupuesto = valor, formulario.Presupuesto, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(44, "\n\n            ");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "col-md-4");
        builder.AddMarkupContent(47, "<label>Encargado</label>\n                ");
        builder.OpenElement(48, "input");
        builder.AddAttribute(49, "class", "form-control");
        builder.AddAttribute(50, "value", BindConverter.FormatValue(formulario.Encargado));
        builder.AddAttribute(51, "onchange", EventCallback.Factory.CreateBinder(this, valor => formulario.Encargado = valor, formulario.Encargado));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(52, "\n\n            ");
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "col-md-4");
        builder.AddMarkupContent(55, "<label>Icono</label>\n                ");
        builder.OpenElement(56, "input");
        builder.AddAttribute(57, "class", "form-control");
        // The field expects CSS class names. The table later renders them on an i element.
        builder.AddAttribute(58, "placeholder", "bi bi-list-task");
        builder.AddAttribute(59, "value", BindConverter.FormatValue(formulario.Icono));
        builder.AddAttribute(60, "onchange", EventCallback.Factory.CreateBinder(this, valor => formulario.Icono = valor, formulario.Icono));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(61, "\n\n            ");
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "col-md-4");
        builder.AddMarkupContent(64, "<label>Foto</label>\n                ");
        // The upload runs as soon as a file is picked, before Guardar or Actualizar. The handler
        // only stores the returned URL on the form.
        builder.OpenComponent<InputFile>(65);
        builder.AddComponentParameter(66, "class", "form-control");
        builder.AddComponentParameter(67, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, SubirFoto));
        builder.CloseComponent();
        // The preview appears once Foto is set, either by an upload or by Editar copying an
        // existing row.
        if (!string.IsNullOrEmpty(formulario.Foto))
        {
            builder.OpenElement(68, "img");
            builder.AddAttribute(69, "src", formulario.Foto);
            builder.AddAttribute(70, "class", "img-thumbnail mt-2");
            builder.AddAttribute(71, "style", "max-height:80px");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(72, "\n\n            ");
        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "col-md-4");
        builder.AddMarkupContent(75, "<label>Archivo</label>\n                ");
        builder.OpenComponent<InputFile>(76);
        builder.AddComponentParameter(77, "class", "form-control");
        builder.AddComponentParameter(78, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, SubirArchivo));
        builder.CloseComponent();
        if (!string.IsNullOrEmpty(formulario.Archivo))
        {
            builder.OpenElement(79, "a");
            builder.AddAttribute(80, "href", formulario.Archivo);
            builder.AddAttribute(81, "target", "_blank");
            builder.AddAttribute(82, "class", "btn btn-outline-secondary btn-sm mt-2");
            builder.AddMarkupContent(83, "\n                        Ver archivo\n                    ");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(84, "\n\n        ");
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "mt-3");
        // editando decides which buttons exist. Only Editar sets it to true, and Actualizar and
        // Cancelar set it back to false.
        if (editando)
        {
            builder.OpenElement(87, "button");
            builder.AddAttribute(88, "class", "btn btn-success me-2");
            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Actualizar));
            builder.AddMarkupContent(90, "<i class=\"bi bi-check-circle\"></i> Actualizar\n                ");
            builder.CloseElement();

            builder.OpenElement(91, "button");
            builder.AddAttribute(92, "class", "btn btn-secondary");
            builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
            builder.AddMarkupContent(94, "<i class=\"bi bi-x-circle\"></i> Cancelar\n                ");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(95, "button");
            builder.AddAttribute(96, "class", "btn btn-primary");
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Guardar));
            builder.AddMarkupContent(98, "<i class=\"bi bi-save\"></i> Guardar\n                ");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // LISTADO
        builder.AddMarkupContent(99, "\n\n");
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "card shadow-sm");

        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "card-header d-flex justify-content-between align-items-center");
        builder.AddMarkupContent(104, "<strong>Listado</strong>\n\n        ");
        builder.OpenElement(105, "input");
        builder.AddAttribute(106, "class", "form-control w-50");
        builder.AddAttribute(107, "placeholder", "Buscar por descripción o encargado...");
        builder.AddAttribute(108, "value", BindConverter.FormatValue(busqueda));
        // Uses oninput rather than onchange, so the table filters again on each keystroke.
        builder.AddAttribute(109, "oninput", EventCallback.Factory.CreateBinder(this, valor => busqueda = valor, busqueda));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(110, "\n\n    ");
        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "class", "card-body table-responsive");

        builder.OpenElement(113, "table");
        builder.AddAttribute(114, "class", "table table-hover table-bordered align-middle");
        builder.AddMarkupContent(115,
            "<thead class=\"table-light\"><tr><th>Id</th>\n" +
            "                    <th>Icono</th>\n" +
            "                    <th>Foto</th>\n" +
            "                    <th>Descripción</th>\n" +
            "                    <th>Fechas</th>\n" +
            "                    <th>Presupuesto</th>\n" +
            "                    <th>Encargado</th>\n" +
            "                    <th>Archivo</th>\n" +
            "                    <th style=\"width:160px\">Acciones</th></tr></thead>\n\n            ");

        builder.OpenElement(116, "tbody");
        // Renders only the current page's slice. Enumerating it runs the filter again over tareas.
        foreach (var item in TareasPaginadas)
        {
            builder.OpenElement(117, "tr");

            builder.OpenElement(118, "td");
            builder.AddContent(119, item.Id);
            builder.CloseElement();

            builder.AddMarkupContent(120, "\n\n                        ");
            builder.OpenElement(121, "td");
            if (!string.IsNullOrWhiteSpace(item.Icono))
            {
                builder.OpenElement(122, "i");
                // Adds a size class to the stored classes, for example "bi bi-list-task" becomes
                // "bi bi-list-task fs-4".
                builder.AddAttribute(123, "class", item.Icono + " fs-4");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(124, "\n\n                        ");
            builder.OpenElement(125, "td");
            if (!string.IsNullOrWhiteSpace(item.Foto))
            {
                builder.OpenElement(126, "img");
                builder.AddAttribute(127, "src", item.Foto);
                builder.AddAttribute(128, "class", "rounded");
                builder.AddAttribute(129, "style", "width:50px;height:50px;object-fit:cover");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(130, "\n\n                        ");
            builder.OpenElement(131, "td");
            builder.AddContent(132, item.Descripcion);
            builder.CloseElement();

            builder.AddMarkupContent(133, "\n\n                        ");
            builder.OpenElement(134, "td");
            // The display uses day/month/year, independent of the ISO format used by the inputs.
            builder.AddContent(135, item.FechaInicial.ToString("dd/MM/yyyy"));
            builder.AddMarkupContent(136, "\n                            -\n                            ");
            builder.AddContent(137, item.FechaFinal.ToString("dd/MM/yyyy"));
            builder.CloseElement();

            builder.AddMarkupContent(138, "\n\n                        ");
            builder.OpenElement(139, "td");
            // The "C" format uses the current culture's currency symbol and separators.
            builder.AddContent(140, item.Presupuesto.ToString("C"));
            builder.CloseElement();

            builder.AddMarkupContent(141, "\n                        ");
            builder.OpenElement(142, "td");
            builder.AddContent(143, item.Encargado);
            builder.CloseElement();

            builder.AddMarkupContent(144, "\n\n                        ");
            builder.OpenElement(145, "td");
            if (!string.IsNullOrWhiteSpace(item.Archivo))
            {
                builder.OpenElement(146, "a");
                builder.AddAttribute(147, "href", item.Archivo);
                builder.AddAttribute(148, "target", "_blank");
                builder.AddAttribute(149, "class", "btn btn-outline-primary btn-sm");
                builder.AddMarkupContent(150, "\n                                    Abrir\n                                ");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(151, "\n\n                        ");
            builder.OpenElement(152, "td");
            builder.OpenElement(153, "button");
            builder.AddAttribute(154, "class", "btn btn-warning btn-sm me-1");
            // The lambda captures this iteration's item, so each button acts on its own row.
            builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Editar(item)));
            builder.AddMarkupContent(156, "<i class=\"bi bi-pencil-square\"></i>");
            builder.CloseElement();

            builder.AddMarkupContent(157, "\n\n                            ");
            builder.OpenElement(158, "button");
            builder.AddAttribute(159, "class", "btn btn-danger btn-sm");
            // Only the Id is passed. Eliminar looks the row up again in a new context.
            builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Eliminar(item.Id)));
            builder.AddMarkupContent(161, "<i class=\"bi bi-trash\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // PAGINACIÓN
        builder.AddMarkupContent(162, "\n\n        ");
        builder.OpenElement(163, "div");
        builder.AddAttribute(164, "class", "d-flex justify-content-between align-items-center");

        builder.OpenElement(165, "span");
        builder.AddMarkupContent(166, "\n                Página ");
        builder.AddContent(167, paginaActual);
        builder.AddContent(168, " de ");
        builder.AddContent(169, TotalPaginas);
        builder.CloseElement();

        builder.AddMarkupContent(170, "\n\n            ");
        builder.OpenElement(171, "div");

        builder.OpenElement(172, "button");
        builder.AddAttribute(173, "class", "btn btn-outline-secondary btn-sm me-1");
        // The attribute takes a bool, and Blazor leaves out the disabled attribute when it is
        // false.
        builder.AddAttribute(174, "disabled", paginaActual == 1);
        builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PaginaAnterior));
        builder.AddMarkupContent(176, "\n                    Anterior\n                ");
        builder.CloseElement();

        builder.AddMarkupContent(177, "\n\n                ");
        builder.OpenElement(178, "button");
        builder.AddAttribute(179, "class", "btn btn-outline-secondary btn-sm");
        // With a single page, both buttons are disabled, since paginaActual 1 equals TotalPaginas
        // 1.
        builder.AddAttribute(180, "disabled", paginaActual == TotalPaginas);
        builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PaginaSiguiente));
        builder.AddMarkupContent(182, "\n                    Siguiente\n                ");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Loads the list once at startup. Later reloads follow each write.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CargarDatos();
    }

    /// <summary>
    /// Reads every row through a fresh context and replaces tareas. Descending Id order puts higher
    /// Ids first.
    /// </summary>
    private async Task CargarDatos()
    {
        using var db = await DbFactory.CreateDbContextAsync();
        tareas = await db.Tareas
            .OrderByDescending(t => t.Id)
            .ToListAsync();
    }

    /// <summary>
    /// Adds formulario as a new row. This is reachable only while editando is false. After saving,
    /// a new empty Tarea replaces the form so further typing cannot touch the saved object, and the
    /// list reloads. If SaveChangesAsync throws, the form keeps its values and no reload happens.
    /// </summary>
    private async Task Guardar()
    {
        using var db = await DbFactory.CreateDbContextAsync();
        db.Tareas.Add(formulario);
        await db.SaveChangesAsync();
        formulario = new Tarea();
        await CargarDatos();
    }

    /// <summary>
    /// Copies the row field by field into a new Tarea, so typing in the form does not change the
    /// row shown in the table until Actualizar saves and reloads. Imagen has no input but is copied
    /// so that Actualizar writes it back unchanged.
    /// </summary>
    private void Editar(Tarea item)
    {
        formulario = new Tarea
        {
            Id = item.Id,
            Descripcion = item.Descripcion,
            FechaInicial = item.FechaInicial,
            FechaFinal = item.FechaFinal,
            Presupuesto = item.Presupuesto,
            Encargado = item.Encargado,
            Imagen = item.Imagen,
            Foto = item.Foto,
            Icono = item.Icono,
            Archivo = item.Archivo,
        };

        editando = true;
    }

    /// <summary>
    /// Finds the row by the form's Id in a new context and copies the fields onto the tracked
    /// entity, so SaveChangesAsync issues an update. If the row no longer exists, nothing is saved,
    /// but the form still resets and the list reloads.
    /// </summary>
    private async Task Actualizar()
    {
        using var db = await DbFactory.CreateDbContextAsync();
        if (await db.Tareas.FindAsync(formulario.Id) is { } t)
        {
            t.Descripcion = formulario.Descripcion;
            t.FechaInicial = formulario.FechaInicial;
            t.FechaFinal = formulario.FechaFinal;
            t.Presupuesto = formulario.Presupuesto;
            t.Encargado = formulario.Encargado;
            t.Imagen = formulario.Imagen;
            t.Foto = formulario.Foto;
            t.Icono = formulario.Icono;
            t.Archivo = formulario.Archivo;

            await db.SaveChangesAsync();
        }

        formulario = new Tarea();
        editando = false;
        await CargarDatos();
    }

    /// <summary>
    /// Discards the edit copy. The table is unaffected because Editar never shared the instance.
    /// </summary>
    private void Cancelar()
    {
        formulario = new Tarea();
        editando = false;
    }

    /// <summary>
    /// Deletes the row if it still exists, reloads, then clamps the page. For example, with 6 rows
    /// at 5 per page and page 2 shown, deleting the sixth row leaves 5, so TotalPaginas becomes 1
    /// and paginaActual drops from 2 to 1.
    /// </summary>
    private async Task Eliminar(int id)
    {
        using var db = await DbFactory.CreateDbContextAsync();
        if (await db.Tareas.FindAsync(id) is { } t)
        {
            db.Tareas.Remove(t);
            await db.SaveChangesAsync();
        }

        await CargarDatos();
        paginaActual = Math.Min(paginaActual, TotalPaginas);
    }

    private void PaginaAnterior()
    {
        // Repeats the check made by the disabled attribute, so the index never drops below 1.
        if (paginaActual > 1) paginaActual--;
    }

    private void PaginaSiguiente()
    {
        // Stops at the last filtered page.
        if (paginaActual < TotalPaginas) paginaActual++;
    }


    //CARGAR ARCHIVOS
    private async Task SubirFoto(InputFileChangeEventArgs e)
    {
        // A null result means the file was refused, so the previous photo URL is kept.
        formulario.Foto = await GuardarArchivo(e.File, "fotos") ?? formulario.Foto;
    }

    private async Task SubirArchivo(InputFileChangeEventArgs e)
    {
        // As with photos, a refused file leaves the current Archivo URL in place.
        formulario.Archivo = await GuardarArchivo(e.File, "archivos") ?? formulario.Archivo;
    }

    /// <summary>
    /// Returns null when ArchivosPermitidos refuses the file. The second argument is true only for
    /// the fotos folder. Otherwise the file is written under uploads/{carpeta} in the web root and
    /// its site-relative URL is returned.
    /// </summary>
    private async Task<string?> GuardarArchivo(IBrowserFile archivo, string carpeta)
    {
        if (!ArchivosPermitidos.Admite(archivo, carpeta == "fotos"))
            return null;

        var extension = Path.GetExtension(archivo.Name);
        // A GUID name avoids collisions and keeps the user's file name out of the path. Only the
        // extension survives, so "plan.pdf" is stored as a GUID followed by ".pdf".
        var nombreArchivo = $"{Guid.NewGuid()}{extension}";

        var rutaDirectorio = Path.Combine(Env.WebRootPath, "uploads", carpeta);
        // CreateDirectory also creates the uploads parent folder when it is missing.
        if (!Directory.Exists(rutaDirectorio))
            Directory.CreateDirectory(rutaDirectorio);

        var ruta = Path.Combine(rutaDirectorio, nombreArchivo);

        await using var stream = new FileStream(ruta, FileMode.Create);
        // The read is limited to ArchivosPermitidos.TamanoMaximo, and a larger file makes the copy
        // throw.
        await using var lectura = archivo.OpenReadStream(ArchivosPermitidos.TamanoMaximo); // 10 MB
        await lectura.CopyToAsync(stream);

        // Returns a URL path rather than the disk path, so it can go straight into img src or a
        // href.
        return $"/uploads/{carpeta}/{nombreArchivo}";
    }

    /// <summary>
    /// Supplies the InteractiveServer render mode through a nested attribute that the class-level
    /// attribute names.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
