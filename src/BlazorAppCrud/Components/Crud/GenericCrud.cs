/*
 * Renders a reflection-driven table and edit form for any entity type, building all markup by hand
 * in BuildRenderTree. Records come from GenericCrudService through Cargar and then pass through
 * RegistrosFiltrados, RegistrosOrdenados and RegistrosPaginados. Those views are recomputed on
 * every read from shared fields holding the search text, column filters, sort column and page. Int
 * properties ending in "Id" are treated as relations, and their options are fetched once at
 * initialization. Grid settings are written to browser localStorage after each change and read
 * back only after the first render. Form edits go to a copy in modelo, while double-click cell
 * edits write to the row and save at once.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Reflection;
using System.Text.Json;

namespace BlazorAppCrud.Components.Crud;

/// <summary>
/// TEntity needs a public parameterless constructor because Nuevo, Editar, Guardar and Cancelar
/// create fresh instances with new TEntity(). Its public properties, found by reflection, define
/// every column, filter and form field.
/// </summary>
public class GenericCrud<TEntity> : ComponentBase where TEntity : class, new()
{
    /// <summary>
    /// Used only for the localStorage.getItem and localStorage.setItem calls that persist the grid
    /// configuration.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; }

    /// <summary>
    /// Supplies the list, create, update, delete and relation-option calls. Each save or delete
    /// path reloads from it afterwards through Cargar.
    /// </summary>
    [Inject]
    private GenericCrudService Servicio { get; set; }
    /// <summary>
    /// Maps a property name to a CSS width taken from the keys of opcionesAncho. A missing entry
    /// counts as "auto", which adds no style. CargarConfiguracionGrilla replaces the whole
    /// dictionary.
    /// </summary>
    private Dictionary<string, string> anchosColumnas = new();

    /// <summary>
    /// The keys are written verbatim into width and min-width styles. The values are the labels
    /// shown in each column's width dropdown. EstiloAnchoColumna treats the "auto" key as a special
    /// case.
    /// </summary>
    private readonly Dictionary<string, string> opcionesAncho =
        new()
        {
            { "auto", "Auto" },
            { "80px", "Muy pequeño" },
            { "120px", "Pequeño" },
            { "180px", "Mediano" },
            { "260px", "Grande" },
            { "400px", "Muy grande" }
        };

    private Dictionary<string, string> filtrosColumnas = new();

    [Parameter]
    public string Titulo { get; set; } = "CRUD";

    [Parameter]
    public string Icono { get; set; } = "bi-table";
    /// <summary>
    /// Holds the options for each foreign-key property, keyed by property name and filled by
    /// CargarRelaciones. Until it is filled, relation selects show only their placeholder and table
    /// cells show the raw id.
    /// </summary>
    private Dictionary<string, List<CrudSelectOption>> opcionesRelacion = new();
    /// <summary>
    /// Stores selected rows by id rather than by object, so a selection survives page changes and
    /// reloads; Cargar does not clear it. If TEntity has no Id property, ObtenerIdEntidad returns 0
    /// for every row, so all rows share one selection state.
    /// </summary>
    private HashSet<int> idsSeleccionados = new();
    /// <summary>
    /// Direction for columnaOrden. OrdenarPor resets it to true whenever a different column is
    /// chosen.
    /// </summary>
    private bool ordenAscendente = true;
    /// <summary>
    /// Gets one entry per simple-type property once InicializarColumnasVisibles has run. The column
    /// selector reads it with the indexer, so each entry must exist before the selector renders.
    /// PropiedadesMostrar treats a missing key as visible.
    /// </summary>
    private Dictionary<string, bool> columnasVisibles = new();
    /// <summary>
    /// The full unfiltered list from the last Cargar. Every filtered, sorted and paged view is
    /// derived from it on demand.
    /// </summary>
    private List<TEntity> registros = new();
    /// <summary>
    /// The form buffer: a fresh instance for Nuevo, or a property-by-property copy for Editar.
    /// Typing in the form therefore leaves the listed row unchanged until Guardar.
    /// </summary>
    private TEntity modelo = new();
    /// <summary>
    /// Global search text, matched case-insensitively against every simple-type property. An empty
    /// or whitespace value applies no search.
    /// </summary>
    private string busqueda = "";

    /// <summary>
    /// One-based. Filter, sort and page-size changes reset it to 1, and Eliminar clamps it to the
    /// new page count.
    /// </summary>
    private int paginaActual = 1;
    private int registrosPorPagina = 5;
    /// <summary>
    /// Together with propiedadEditandoCelda, identifies the single cell in inline edit mode. Null
    /// means no cell is being edited.
    /// </summary>
    private int? idEditandoCelda = null;
    private string? propiedadEditandoCelda;

    /// <summary>
    /// Guards OnAfterRenderAsync so the saved localStorage configuration is applied only once.
    /// </summary>
    private bool configuracionCargada = false;
    private bool mostrarSelectorColumnas = false;
    /// <summary>
    /// Name of the property to sort by. Null or blank leaves records in the order they were loaded.
    /// </summary>
    private string? columnaOrden;
    private bool mostrarFormulario;
    /// <summary>
    /// Makes Guardar call Actualizar instead of Crear, and switches the form heading between
    /// editing and new.
    /// </summary>
    private bool editando;
    /// <summary>
    /// Gives one localStorage entry per entity type's simple name; for example,
    /// GenericCrud&lt;Producto&gt; uses crud_config_Producto. Two entity types with the same simple
    /// name in different namespaces share one entry.
    /// </summary>
    private string ClaveStorage =>
        $"crud_config_{typeof(TEntity).Name}";
    /// <summary>
    /// Counts every selected id, including rows on other pages or hidden by filters.
    /// </summary>
    private int CantidadSeleccionados =>
        idsSeleccionados.Count;

    /// <summary>
    /// Sequence numbers are fixed per call site and reused inside loops, which lets the renderer
    /// diff elements by position. Every handler is created with EventCallback.Factory.Create(this,
    /// …), so the component re-renders after each handler finishes and no handler calls
    /// StateHasChanged itself.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "crud-card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "crud-header");

        builder.OpenElement(4, "h3");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "bi " + Icono);
        builder.CloseElement();
        builder.AddMarkupContent(7, " ");
        builder.AddContent(8, Titulo);
        builder.CloseElement();

        // Refresh reloads only the records. Filters, sort, page, selection and relation options
        // stay as they are.
        builder.OpenComponent<CrudToolbar>(10);
        builder.AddComponentParameter(11, "OnNuevo", EventCallback.Factory.Create(this, Nuevo));
        builder.AddComponentParameter(12, "OnRefrescar", EventCallback.Factory.Create(this, Cargar));
        builder.AddComponentParameter(13, "OnLimpiarFiltros", EventCallback.Factory.Create(this, LimpiarFiltros));
        builder.CloseComponent();

        if (CantidadSeleccionados > 0)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "alert alert-info py-2 mb-2");
            builder.OpenElement(16, "strong");
            builder.AddContent(17, CantidadSeleccionados);
            builder.CloseElement();
            builder.AddMarkupContent(18, " registro(s) seleccionado(s)");
            builder.CloseElement();
        }

        builder.CloseElement();

        // Action row: the new-record button, static export buttons, the page-size select and the
        // column selector.
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex align-items-center gap-2 mb-3 flex-wrap");

        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "class", "btn btn-primary");
        builder.AddAttribute(24, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, Nuevo));
        builder.AddMarkupContent(25, "<span class=\"bi bi-plus-circle\"></span> Nuevo");
        builder.CloseElement();

        builder.AddMarkupContent(27,
            "<button class=\"btn btn-outline-success\" disabled><span class=\"bi bi-file-earmark-excel\"></span> Excel</button>");
        builder.AddMarkupContent(28,
            "<button class=\"btn btn-outline-dark\" disabled><span class=\"bi bi-file-earmark-pdf\"></span> PDF</button>");

        builder.OpenElement(29, "select");
        builder.AddAttribute(30, "class", "form-select");
        builder.AddAttribute(31, "style", "width:150px;");
        // The select shows registrosPorPagina. A stored value that matches none of the four
        // options is still used for paging.
        builder.AddAttribute(32, "value", registrosPorPagina);
        builder.AddAttribute(33, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, CambiarRegistrosPorPagina));

        builder.OpenElement(34, "option");
        builder.AddAttribute(35, "value", "5");
        builder.AddContent(36, "5 filas");
        builder.CloseElement();

        builder.OpenElement(38, "option");
        builder.AddAttribute(39, "value", "10");
        builder.AddContent(40, "10 filas");
        builder.CloseElement();

        builder.OpenElement(42, "option");
        builder.AddAttribute(43, "value", "20");
        builder.AddContent(44, "20 filas");
        builder.CloseElement();

        builder.OpenElement(46, "option");
        builder.AddAttribute(47, "value", "50");
        builder.AddContent(48, "50 filas");
        builder.CloseElement();

        builder.CloseElement();

        // Relative positioning anchors the absolutely positioned column popup under the Columnas
        // button.
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "position-relative");

        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "class", "btn btn-outline-secondary");
        builder.AddAttribute(54, "type", "button");
        builder.AddAttribute(55, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, MostrarOcultarColumnas));
        builder.AddMarkupContent(56, "<span class=\"bi bi-layout-three-columns\"></span> Columnas");
        builder.CloseElement();

        // Lists every simple-type property, hidden ones included, so a hidden column can be turned
        // back on. Each row pairs a visibility checkbox with a width dropdown, and both are
        // persisted as soon as they change.
        if (mostrarSelectorColumnas)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "border rounded bg-white shadow p-3 mt-1");
            builder.AddAttribute(59, "style",
                "position:absolute; z-index:1000; max-height:300px; overflow-y:auto; min-width:260px;");

            foreach (var prop in PropiedadesVisibles)
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "d-flex align-items-center gap-2 mb-2");

                builder.OpenElement(62, "input");
                builder.AddAttribute(63, "type", "checkbox");
                builder.AddAttribute(64, "class", "form-check-input");
                builder.AddAttribute(65, "id", "col_" + prop.Name);
                // Uses the indexer rather than TryGetValue, which relies on
                // InicializarColumnasVisibles having added every property in PropiedadesVisibles.
                builder.AddAttribute(66, "checked", columnasVisibles[prop.Name]);
                // Since C# 5 the foreach variable is fresh on each iteration, so each lambda
                // captures its own prop rather than the last one.
                builder.AddAttribute(67, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => CambiarColumnaVisible(prop.Name, e.Value)));
                builder.CloseElement();

                builder.OpenElement(69, "label");
                builder.AddAttribute(70, "class", "form-check-label flex-grow-1");
                builder.AddAttribute(71, "for", "col_" + prop.Name);
                builder.AddContent(72, NombreMostrar(prop));
                builder.CloseElement();

                builder.OpenElement(74, "select");
                builder.AddAttribute(75, "class", "form-select form-select-sm");
                builder.AddAttribute(76, "style", "width:130px;");
                builder.AddAttribute(77, "value", ObtenerAnchoColumna(prop.Name));
                builder.AddAttribute(78, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => CambiarAnchoColumna(prop.Name, e.Value)));

                foreach (var opcion in opcionesAncho)
                {
                    builder.OpenElement(79, "option");
                    builder.AddAttribute(80, "value", opcion.Key);
                    builder.AddContent(81, opcion.Value);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(82, "<div class=\"row mb-3\"></div>");

        // The form covers PropiedadesEditables, which excludes the Id property. The order of the
        // branches picks each editor: relation select first, then checkbox for bool, then file
        // upload, then a typed input.
        if (mostrarFormulario)
        {
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "crud-form");

            builder.OpenElement(85, "h5");
            builder.AddContent(86, editando ? "Editar registro" : "Nuevo registro");
            builder.CloseElement();

            // Every form field writes straight into modelo through CambiarValor or SubirArchivo.
            // Nothing is sent to the service until Guardar.
            foreach (var prop in PropiedadesEditables)
            {
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "mb-3");

                builder.OpenElement(89, "label");
                builder.AddAttribute(90, "class", "form-label");
                builder.AddContent(91, NombreMostrar(prop));
                builder.CloseElement();

                // The placeholder option's value "0" parses to 0 in CambiarValor, so choosing it
                // sets the relation id to 0.
                if (EsLlaveForanea(prop))
                {
                    builder.OpenElement(92, "select");
                    builder.AddAttribute(93, "class", "form-control");
                    builder.AddAttribute(94, "value", ObtenerValor(prop));
                    builder.AddAttribute(95, "onchange",
                        EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => CambiarValor(prop, e.Value)));

                    builder.OpenElement(96, "option");
                    builder.AddAttribute(97, "value", "0");
                    builder.AddContent(98, "Seleccione...");
                    builder.CloseElement();

                    if (opcionesRelacion.ContainsKey(prop.Name))
                    {
                        foreach (var opcion in opcionesRelacion[prop.Name])
                        {
                            builder.OpenElement(99, "option");
                            builder.AddAttribute(100, "value", opcion.Id);
                            builder.AddContent(101, opcion.Texto);
                            builder.CloseElement();
                        }
                    }

                    builder.CloseElement();
                }
                else if (prop.PropertyType == typeof(bool))
                {
                    // A null bool? shows as unchecked. The change event delivers a bool whose
                    // text, "True" or "False", is lowercased before CambiarValor compares it with
                    // "true".
                    builder.OpenElement(102, "input");
                    builder.AddAttribute(103, "type", "checkbox");
                    builder.AddAttribute(104, "checked",
                        (bool)(prop.GetValue(modelo) ?? false));
                    builder.AddAttribute(105, "onchange",
                        EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => CambiarValor(prop, e.Value)));
                    builder.CloseElement();
                }
                else if (EsCampoArchivo(prop))
                {
                    // The upload writes the file immediately and stores its web path in modelo.
                    // The record itself is saved only when Guardar runs.
                    builder.OpenComponent<InputFile>(106);
                    builder.AddComponentParameter(107, "class", "form-control");
                    builder.AddComponentParameter(108, "OnChange",
                        EventCallback.Factory.Create<InputFileChangeEventArgs>(this,
                            e => SubirArchivo(e, prop)));
                    builder.CloseComponent();

                    // The preview appears once the property holds a path, either from the record
                    // being edited or from a fresh upload.
                    if (!string.IsNullOrWhiteSpace(ObtenerValor(prop)))
                    {
                        builder.OpenElement(109, "div");
                        builder.AddAttribute(110, "class", "mt-2");
                        builder.AddContent(111, MostrarVistaPreviaFormulario(prop));
                        builder.CloseElement();
                    }
                }
                else
                {
                    // TipoInput sets the input type. The onchange event fires when the value is
                    // committed (on blur or Enter), not on every keystroke.
                    builder.OpenElement(112, "input");
                    builder.AddAttribute(113, "class", "form-control");
                    builder.AddAttribute(114, "type", TipoInput(prop));
                    builder.AddAttribute(115, "value", ObtenerValor(prop));
                    builder.AddAttribute(116, "onchange",
                        EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => CambiarValor(prop, e.Value)));
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.OpenElement(117, "button");
            builder.AddAttribute(118, "class", "btn btn-success");
            builder.AddAttribute(119, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, Guardar));
            builder.AddMarkupContent(120, "Guardar");
            builder.CloseElement();

            builder.OpenElement(122, "button");
            builder.AddAttribute(123, "class", "btn btn-secondary ms-2");
            builder.AddAttribute(124, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
            builder.AddMarkupContent(125, "Cancelar");
            builder.CloseElement();

            builder.CloseElement();
        }

        // The table has two header rows, one for sort headers and one for filters, followed by the
        // current page of rows.
        builder.OpenElement(126, "div");
        builder.AddAttribute(127, "class", "table-responsive");

        builder.OpenElement(128, "table");
        builder.AddAttribute(129, "class", "table table-striped table-hover mt-3");

        builder.OpenElement(130, "thead");

        builder.OpenElement(131, "tr");

        builder.OpenElement(132, "th");
        builder.AddAttribute(133, "class", "text-center align-middle");
        builder.AddAttribute(134, "style", "width:45px;");
        builder.OpenElement(135, "input");
        builder.AddAttribute(136, "type", "checkbox");
        // Checked only when the current page has rows and every id on it is selected. Toggling it
        // changes the current page only.
        builder.AddAttribute(137, "checked", TodosPaginaSeleccionados());
        builder.AddAttribute(138, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => SeleccionarTodosPagina(e.Value)));
        builder.CloseElement();
        builder.CloseElement();

        // Clicking a header sorts by that column; clicking the same header again reverses the
        // direction (see OrdenarPor).
        foreach (var prop in PropiedadesMostrar)
        {
            builder.OpenElement(139, "th");
            builder.AddAttribute(140, "style",
                "cursor:pointer; " + EstiloAnchoColumna(prop.Name));
            builder.AddAttribute(141, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => OrdenarPor(prop.Name)));
            builder.AddContent(142, NombreMostrar(prop));

            if (columnaOrden == prop.Name)
            {
                builder.OpenElement(143, "span");
                builder.AddContent(144, ordenAscendente ? " ▲" : " ▼");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.AddMarkupContent(145, "<th style=\"width:160px;\">Acciones</th>");
        builder.CloseElement();

        builder.OpenElement(147, "tr");
        builder.AddMarkupContent(148, "<th></th>");

        // Filter row. Nullable types are unwrapped first, so int? and DateTime? get the same
        // editors as int and DateTime. Text and date inputs use oninput, so every keystroke
        // updates the filter, resets the page and rewrites localStorage.
        foreach (var prop in PropiedadesMostrar)
        {
            var tipoFiltro =
                Nullable.GetUnderlyingType(prop.PropertyType)
                ?? prop.PropertyType;

            builder.OpenElement(149, "th");

            if (EsLlaveForanea(prop))
            {
                builder.OpenElement(150, "select");
                builder.AddAttribute(151, "class", "form-control form-control-sm");
                builder.AddAttribute(152, "value", ObtenerFiltro(prop.Name));
                builder.AddAttribute(153, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => CambiarFiltro(prop.Name, e.Value)));

                // The empty value means no filter, because RegistrosFiltrados ignores blank filter
                // text.
                builder.OpenElement(154, "option");
                builder.AddAttribute(155, "value", "");
                builder.AddContent(156, "Todos");
                builder.CloseElement();

                if (opcionesRelacion.ContainsKey(prop.Name))
                {
                    foreach (var opcion in opcionesRelacion[prop.Name])
                    {
                        builder.OpenElement(157, "option");
                        builder.AddAttribute(158, "value", opcion.Id);
                        builder.AddContent(159, opcion.Texto);
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
            }
            else if (tipoFiltro == typeof(bool))
            {
                builder.OpenElement(160, "select");
                builder.AddAttribute(161, "class", "form-control form-control-sm");
                builder.AddAttribute(162, "value", ObtenerFiltro(prop.Name));
                builder.AddAttribute(163, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => CambiarFiltro(prop.Name, e.Value)));

                builder.OpenElement(164, "option");
                builder.AddAttribute(165, "value", "");
                builder.AddContent(166, "Todos");
                builder.CloseElement();

                builder.OpenElement(168, "option");
                builder.AddAttribute(169, "value", "true");
                builder.AddContent(170, "Sí");
                builder.CloseElement();

                builder.OpenElement(172, "option");
                builder.AddAttribute(173, "value", "false");
                builder.AddContent(174, "No");
                builder.CloseElement();

                builder.CloseElement();
            }
            else if (tipoFiltro == typeof(DateTime))
            {
                builder.OpenElement(175, "input");
                builder.AddAttribute(176, "class", "form-control form-control-sm");
                builder.AddAttribute(177, "type", "date");
                builder.AddAttribute(178, "value", ObtenerFiltro(prop.Name));
                builder.AddAttribute(179, "oninput",
                    EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => CambiarFiltro(prop.Name, e.Value)));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(180, "input");
                builder.AddAttribute(181, "class", "form-control form-control-sm");
                builder.AddAttribute(182, "placeholder", "Filtrar...");
                builder.AddAttribute(183, "value", ObtenerFiltro(prop.Name));
                builder.AddAttribute(184, "oninput",
                    EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => CambiarFiltro(prop.Name, e.Value)));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.AddMarkupContent(185, "<th></th>");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(187, "tbody");

        // Only the rows of the current page are rendered, after search, filters and sort have been
        // applied.
        foreach (var item in RegistrosPaginados)
        {
            builder.OpenElement(188, "tr");

            builder.OpenElement(189, "td");
            builder.AddAttribute(190, "class", "text-center align-middle");
            builder.AddAttribute(191, "style", "width:45px;");
            builder.OpenElement(192, "input");
            builder.AddAttribute(193, "type", "checkbox");
            builder.AddAttribute(194, "checked", EstaSeleccionado(item));
            builder.AddAttribute(195, "onchange",
                EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => CambiarSeleccion(item, e.Value)));
            builder.CloseElement();
            builder.CloseElement();

            // Each cell shows either an inline editor, when it is the cell being edited, or a
            // formatted value.
            foreach (var prop in PropiedadesMostrar)
            {
                var tipoCelda =
                    Nullable.GetUnderlyingType(prop.PropertyType)
                    ?? prop.PropertyType;

                builder.OpenElement(196, "td");
                builder.AddAttribute(197, "style", EstiloAnchoColumna(prop.Name));
                // A double-click enters inline edit mode unless IniciarEdicionCelda refuses it,
                // which it does for Id and file fields.
                builder.AddAttribute(198, "ondblclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => IniciarEdicionCelda(item, prop)));

                // Each inline editor saves on change through GuardarEdicionCelda, which writes to
                // the row object itself and calls Actualizar at once. Pressing Escape in the
                // editor leaves edit mode without saving.
                if (EsCeldaEditando(item, prop))
                {
                    if (EsLlaveForanea(prop))
                    {
                        builder.OpenElement(199, "select");
                        builder.AddAttribute(200, "class", "form-control form-control-sm");
                        builder.AddAttribute(201, "value", ObtenerValorEntidad(item, prop));
                        builder.AddAttribute(202, "onchange",
                            EventCallback.Factory.Create<ChangeEventArgs>(this,
                                e => GuardarEdicionCelda(item, prop, e.Value)));
                        builder.AddAttribute(261, "onkeydown",
                            EventCallback.Factory.Create<KeyboardEventArgs>(this, VerificarEscape));

                        builder.OpenElement(203, "option");
                        builder.AddAttribute(204, "value", "0");
                        builder.AddContent(205, "Seleccione...");
                        builder.CloseElement();

                        if (opcionesRelacion.ContainsKey(prop.Name))
                        {
                            foreach (var opcion in opcionesRelacion[prop.Name])
                            {
                                builder.OpenElement(206, "option");
                                builder.AddAttribute(207, "value", opcion.Id);
                                builder.AddContent(208, opcion.Texto);
                                builder.CloseElement();
                            }
                        }

                        builder.CloseElement();
                    }
                    else if (tipoCelda == typeof(bool))
                    {
                        // ObtenerValorEntidad lowercases bool values so they match the "true" and
                        // "false" option values.
                        builder.OpenElement(209, "select");
                        builder.AddAttribute(210, "class", "form-control form-control-sm");
                        builder.AddAttribute(211, "value", ObtenerValorEntidad(item, prop));
                        builder.AddAttribute(212, "onchange",
                            EventCallback.Factory.Create<ChangeEventArgs>(this,
                                e => GuardarEdicionCelda(item, prop, e.Value)));
                        builder.AddAttribute(262, "onkeydown",
                            EventCallback.Factory.Create<KeyboardEventArgs>(this, VerificarEscape));

                        builder.OpenElement(213, "option");
                        builder.AddAttribute(214, "value", "true");
                        builder.AddContent(215, "Sí");
                        builder.CloseElement();

                        builder.OpenElement(217, "option");
                        builder.AddAttribute(218, "value", "false");
                        builder.AddContent(219, "No");
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                    else if (tipoCelda == typeof(DateTime))
                    {
                        builder.OpenElement(220, "input");
                        builder.AddAttribute(221, "class", "form-control form-control-sm");
                        builder.AddAttribute(222, "type", "date");
                        builder.AddAttribute(223, "value", ObtenerValorEntidad(item, prop));
                        builder.AddAttribute(224, "onchange",
                            EventCallback.Factory.Create<ChangeEventArgs>(this,
                                e => GuardarEdicionCelda(item, prop, e.Value)));
                        builder.AddAttribute(263, "onkeydown",
                            EventCallback.Factory.Create<KeyboardEventArgs>(this, VerificarEscape));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(225, "input");
                        builder.AddAttribute(226, "class", "form-control form-control-sm");
                        builder.AddAttribute(227, "value", ObtenerValorEntidad(item, prop));
                        builder.AddAttribute(228, "onchange",
                            EventCallback.Factory.Create<ChangeEventArgs>(this,
                                e => GuardarEdicionCelda(item, prop, e.Value)));
                        builder.AddAttribute(264, "onkeydown",
                            EventCallback.Factory.Create<KeyboardEventArgs>(this, VerificarEscape));
                        builder.CloseElement();
                    }
                }
                else if (EsLlaveForanea(prop))
                {
                    builder.AddContent(229,
                        ObtenerTextoRelacion(prop, prop.GetValue(item)));
                }
                else
                {
                    // MostrarValorEspecial returns encoded markup, and turns values into images,
                    // icons or links when the property name suggests a file.
                    builder.AddContent(230, MostrarValorEspecial(prop, item));
                }

                builder.CloseElement();
            }

            builder.OpenElement(231, "td");

            builder.OpenElement(232, "button");
            builder.AddAttribute(233, "class", "btn btn-sm btn-warning");
            builder.AddAttribute(234, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Editar(item)));
            builder.AddMarkupContent(235, "Editar");
            builder.CloseElement();

            builder.OpenElement(237, "button");
            builder.AddAttribute(238, "class", "btn btn-sm btn-danger ms-1");
            builder.AddAttribute(239, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Eliminar(item)));
            builder.AddMarkupContent(240, "Eliminar");
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The pager buttons are disabled at either end. When the disabled value is false, Blazor
        // leaves the attribute off entirely.
        builder.OpenElement(242, "div");
        builder.AddAttribute(243, "class", "d-flex justify-content-between align-items-center");

        builder.OpenElement(244, "button");
        builder.AddAttribute(245, "class", "btn btn-outline-primary");
        builder.AddAttribute(246, "disabled", paginaActual == 1);
        builder.AddAttribute(247, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, PaginaAnterior));
        builder.AddMarkupContent(248, "Anterior");
        builder.CloseElement();

        builder.OpenElement(250, "span");
        builder.AddMarkupContent(251, "Página ");
        builder.AddContent(252, paginaActual);
        builder.AddContent(253, " de ");
        // TotalPaginas is never below 1, so an empty result shows "Página 1 de 1".
        builder.AddContent(254, TotalPaginas);
        builder.CloseElement();

        builder.OpenElement(256, "button");
        builder.AddAttribute(257, "class", "btn btn-outline-primary");
        builder.AddAttribute(258, "disabled", paginaActual == TotalPaginas);
        builder.AddAttribute(259, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, PaginaSiguiente));
        builder.AddMarkupContent(260, "Siguiente");
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Copies page size, visibility, filters, sort and widths into CrudGridConfig and stores them
    /// as JSON under ClaveStorage. The current page, the selection and busqueda are not saved. Each
    /// settings handler awaits this call, so an error from the JS call surfaces in that handler.
    /// </summary>
    private async Task GuardarConfiguracionGrilla()
    {
        var config = new CrudGridConfig
        {
            RegistrosPorPagina = registrosPorPagina,
            ColumnasVisibles = columnasVisibles,
            FiltrosColumnas = filtrosColumnas,
            ColumnaOrden = columnaOrden,
            AnchosColumnas = anchosColumnas,
            OrdenAscendente = ordenAscendente
        };

        await JS.InvokeVoidAsync(
            "localStorage.setItem",
            ClaveStorage,
            JsonSerializer.Serialize(config));
    }

    private string ObtenerAnchoColumna(string nombrePropiedad)
    {
        if (!anchosColumnas.ContainsKey(nombrePropiedad))
            return "auto";

        return anchosColumnas[nombrePropiedad];
    }

    /// <summary>
    /// For example, "180px" yields "width:180px; min-width:180px;", and the min-width keeps the
    /// table from shrinking the column below the chosen size. "auto" yields an empty style.
    /// </summary>
    private string EstiloAnchoColumna(string nombrePropiedad)
    {
        var ancho = ObtenerAnchoColumna(nombrePropiedad);

        if (ancho == "auto")
            return "";

        return $"width:{ancho}; min-width:{ancho};";
    }

    /// <summary>
    /// A null value falls back to "auto". The change is saved immediately.
    /// </summary>
    private async Task CambiarAnchoColumna(
        string nombrePropiedad,
        object valor)
    {
        anchosColumnas[nombrePropiedad] =
            valor?.ToString() ?? "auto";

        await GuardarConfiguracionGrilla();
    }
    /// <summary>
    /// Formats a row's value for an inline editor. Dates become yyyy-MM-dd, the format a date input
    /// expects. Bools are lowercased to match the select's option values, and null becomes an empty
    /// string.
    /// </summary>
    private string ObtenerValorEntidad(
    TEntity item,
    PropertyInfo prop)
    {
        var valor = prop.GetValue(item);

        if (valor is DateTime fecha)
            return fecha.ToString("yyyy-MM-dd");

        if (valor is bool b)
            return b.ToString().ToLower();

        return valor?.ToString() ?? "";
    }
    private void VerificarEscape(
        KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            CancelarEdicionCelda();
        }
    }
    /// <summary>
    /// Converts a raw input value to the property's type, unwrapping Nullable first, and assigns it
    /// to the given row. Values that fail to parse fall back: "abc" into an int stores 0, "12.5"
    /// into an int also stores 0 because int.TryParse rejects a decimal point, and an empty string
    /// into int? stores 0, not null. Unparseable dates become today. Parsing uses the current
    /// culture. Types not listed receive the raw value unchanged.
    /// </summary>
    private void CambiarValorEntidad(
    TEntity entidad,
    PropertyInfo prop,
    object? valor)
    {
        var tipo =
            Nullable.GetUnderlyingType(prop.PropertyType)
            ?? prop.PropertyType;

        object? nuevoValor =
            tipo switch
            {
                Type t when t == typeof(string) =>
                    valor?.ToString(),

                Type t when t == typeof(int) =>
                    int.TryParse(
                        valor?.ToString(),
                        out int n)
                        ? n
                        : 0,

                Type t when t == typeof(decimal) =>
                    decimal.TryParse(
                        valor?.ToString(),
                        out decimal n)
                        ? n
                        : 0m,

                Type t when t == typeof(double) =>
                    double.TryParse(
                        valor?.ToString(),
                        out double n)
                        ? n
                        : 0d,

                Type t when t == typeof(DateTime) =>
                    DateTime.TryParse(
                        valor?.ToString(),
                        out DateTime n)
                        ? n
                        : DateTime.Today,

                Type t when t == typeof(bool) =>
                    valor?.ToString()?.ToLower() == "true"
                    ||
                    valor?.ToString()?.ToLower() == "on",

                _ => valor
            };

        prop.SetValue(entidad, nuevoValor);
    }
    /// <summary>
    /// A null idEditandoCelda never equals an int, so no cell matches while nothing is being
    /// edited.
    /// </summary>
    private bool EsCeldaEditando(
    TEntity item,
    PropertyInfo prop)
    {
        return
            idEditandoCelda == ObtenerIdEntidad(item)
            &&
            propiedadEditandoCelda == prop.Name;
    }
    /// <summary>
    /// Only one cell can be edited at a time. Double-clicking another cell moves edit mode there
    /// without saving the first one.
    /// </summary>
    private void IniciarEdicionCelda(
        TEntity item,
        PropertyInfo prop)
    {
        if (prop.Name == "Id")
            return;

        if (EsCampoArchivo(prop))
            return;

        idEditandoCelda =
            ObtenerIdEntidad(item);

        propiedadEditandoCelda =
            prop.Name;
    }

    /// <summary>
    /// The row is changed in place before Actualizar; then the edit state is cleared and Cargar
    /// replaces registros with fresh data. If Actualizar throws, the row keeps the changed value
    /// and the cell stays in edit mode.
    /// </summary>
    private async Task GuardarEdicionCelda(
        TEntity item,
        PropertyInfo prop,
        object valor)
    {
        CambiarValorEntidad(item, prop, valor);

        await Servicio.Actualizar(item);

        idEditandoCelda = null;
        propiedadEditandoCelda = null;

        await Cargar();
    }

    private void CancelarEdicionCelda()
    {
        idEditandoCelda = null;
        propiedadEditandoCelda = null;
    }

    /// <summary>
    /// Reads the saved JSON and overwrites the current settings; a missing or blank entry keeps the
    /// defaults. Visibility is merged only for keys that already exist, so names no longer on
    /// TEntity are ignored and newly added properties stay visible. Filters and widths are replaced
    /// wholesale, and a null value falls back to an empty dictionary. paginaActual is not restored,
    /// so it stays at 1.
    /// </summary>
    private async Task CargarConfiguracionGrilla()
    {
        var json =
            await JS.InvokeAsync<string?>(
                "localStorage.getItem",
                ClaveStorage);

        if (string.IsNullOrWhiteSpace(json))
            return;

        var config =
            JsonSerializer
            .Deserialize<CrudGridConfig>(json);

        if (config == null)
            return;

        registrosPorPagina =
            config.RegistrosPorPagina;

        foreach (var item in config.ColumnasVisibles)
        {
            if (columnasVisibles.ContainsKey(item.Key))
                columnasVisibles[item.Key] = item.Value;
        }

        filtrosColumnas =
            config.FiltrosColumnas
            ?? new();
        columnaOrden =
            config.ColumnaOrden;

        ordenAscendente =
            config.OrdenAscendente;

        anchosColumnas =
    config.AnchosColumnas
    ?? new();
    }

    /// <summary>
    /// Looks up the Id property by name through reflection on every call. It returns 0 when TEntity
    /// has no Id property, and Convert.ToInt32 also turns a null Id into 0. Selection and
    /// inline-edit identity both depend on it.
    /// </summary>
    private int ObtenerIdEntidad(TEntity item)
    {
        var propiedadId =
            typeof(TEntity).GetProperty("Id");

        if (propiedadId == null)
            return 0;

        return Convert.ToInt32(
            propiedadId.GetValue(item));
    }

    /// <summary>
    /// Checkbox values arrive as a bool, so "True" lowercased matches "true". The "on" comparison
    /// covers a plain string value.
    /// </summary>
    private void CambiarSeleccion(
        TEntity item,
        object valor)
    {
        var id = ObtenerIdEntidad(item);

        bool seleccionado =
            valor?.ToString()?.ToLower() == "true"
            ||
            valor?.ToString()?.ToLower() == "on";

        if (seleccionado)
        {
            idsSeleccionados.Add(id);
        }
        else
        {
            idsSeleccionados.Remove(id);
        }
    }

    private bool EstaSeleccionado(TEntity item)
    {
        var id = ObtenerIdEntidad(item);

        return idsSeleccionados.Contains(id);
    }

    /// <summary>
    /// Affects only the rows on the current page. Ids selected on other pages are kept.
    /// </summary>
    private void SeleccionarTodosPagina(
        object valor)
    {
        bool seleccionar =
            valor?.ToString()?.ToLower() == "true"
            ||
            valor?.ToString()?.ToLower() == "on";

        foreach (var item in RegistrosPaginados)
        {
            var id = ObtenerIdEntidad(item);

            if (seleccionar)
            {
                idsSeleccionados.Add(id);
            }
            else
            {
                idsSeleccionados.Remove(id);
            }
        }
    }

    /// <summary>
    /// ToList evaluates the paged query once, so Any and All do not each re-run the filter and
    /// sort.
    /// </summary>
    private bool TodosPaginaSeleccionados()
    {
        var registrosActuales =
            RegistrosPaginados.ToList();

        return
            registrosActuales.Any()
            &&
            registrosActuales.All(
                item =>
                    idsSeleccionados.Contains(
                        ObtenerIdEntidad(item)));
    }

    private void MostrarOcultarColumnas()
    {
        mostrarSelectorColumnas =
            !mostrarSelectorColumnas;
    }

    private string ObtenerFiltro(string nombrePropiedad)
    {
        if (!filtrosColumnas.ContainsKey(nombrePropiedad))
            return "";

        return filtrosColumnas[nombrePropiedad];
    }

    /// <summary>
    /// Clears only the column filters. Sort, widths, visibility and busqueda stay as they are.
    /// </summary>
    private async Task LimpiarFiltros()
    {
        filtrosColumnas.Clear();
        paginaActual = 1;
        await GuardarConfiguracionGrilla();
    }

    /// <summary>
    /// Storing an empty value keeps the key but disables the filter. The page goes back to 1
    /// because the old page may no longer exist.
    /// </summary>
    private async Task CambiarFiltro(
        string nombrePropiedad,
        object valor)
    {
        filtrosColumnas[nombrePropiedad] =
            valor?.ToString() ?? "";

        paginaActual = 1;
        await GuardarConfiguracionGrilla();
    }

    /// <summary>
    /// Tests one row against one column's filter text. A null value never matches. Relations and
    /// numbers need exact text equality: filter "5" matches 5 but not 15, and a decimal stored as
    /// 5.50 does not match "5.5". Bools compare case-insensitively, so "true" matches True. Dates
    /// parse both sides and compare only the calendar day, ignoring time. Any other type uses a
    /// case-insensitive substring match.
    /// </summary>
    private bool CumpleFiltro(
        PropertyInfo prop,
        TEntity item,
        string filtro)
    {
        var valor = prop.GetValue(item);

        if (valor == null)
            return false;

        var tipo =
            Nullable.GetUnderlyingType(prop.PropertyType)
            ?? prop.PropertyType;

        // Checked before the numeric branch, so foreign keys always use exact id comparison.
        if (EsLlaveForanea(prop))
        {
            return valor.ToString() == filtro;
        }

        if (tipo == typeof(bool))
        {
            return valor.ToString()?.ToLower()
                == filtro.ToLower();
        }

        // If either the filter or the value does not parse as a date, the row is excluded.
        if (tipo == typeof(DateTime))
        {
            if (DateTime.TryParse(filtro, out DateTime fecha))
            {
                if (DateTime.TryParse(
                        valor.ToString(),
                        out DateTime valorFecha))
                {
                    return valorFecha.Date == fecha.Date;
                }
            }

            return false;
        }

        if (tipo == typeof(int) ||
            tipo == typeof(decimal) ||
            tipo == typeof(double))
        {
            return valor.ToString() == filtro;
        }

        return valor.ToString()!
            .Contains(
                filtro,
                StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Clicking the current sort column flips the direction; clicking another column sorts it
    /// ascending. Either way the page goes back to 1 and the setting is saved.
    /// </summary>
    private async Task OrdenarPor(
        string nombrePropiedad)
    {
        if (columnaOrden == nombrePropiedad)
        {
            ordenAscendente = !ordenAscendente;
        }
        else
        {
            columnaOrden = nombrePropiedad;
            ordenAscendente = true;
        }

        paginaActual = 1;

        await GuardarConfiguracionGrilla();
    }

    /// <summary>
    /// Input that is not a number is ignored, and nothing is saved.
    /// </summary>
    private async Task CambiarRegistrosPorPagina(
        ChangeEventArgs e)
    {
        if (int.TryParse(
                e.Value?.ToString(),
                out int cantidad))
        {
            registrosPorPagina = cantidad;
            paginaActual = 1;

            await GuardarConfiguracionGrilla();
        }
    }

    private async Task CambiarColumnaVisible(
        string nombrePropiedad,
        object valor)
    {
        bool visible =
            valor?.ToString()?.ToLower() == "true"
            ||
            valor?.ToString()?.ToLower() == "on";

        columnasVisibles[nombrePropiedad] = visible;
        await GuardarConfiguracionGrilla();
    }

    /// <summary>
    /// Must run before the first render, which is why OnInitializedAsync calls it first. The column
    /// selector indexes columnasVisibles directly, and CargarConfiguracionGrilla only updates keys
    /// that already exist.
    /// </summary>
    private void InicializarColumnasVisibles()
    {
        foreach (var prop in PropiedadesVisibles)
        {
            if (!columnasVisibles.ContainsKey(prop.Name))
            {
                columnasVisibles[prop.Name] = true;
            }
        }
    }

    /// <summary>
    /// Public instance properties, read through reflection on every access. The derived lists below
    /// are lazy and run again each time they are enumerated.
    /// </summary>
    private PropertyInfo[] Propiedades =>
        typeof(TEntity).GetProperties();
    /// <summary>
    /// Keeps only string, int, decimal, double, DateTime, bool and their nullable forms. Navigation
    /// and collection properties never get a column.
    /// </summary>
    private IEnumerable<PropertyInfo> PropiedadesVisibles =>
        Propiedades.Where(p =>
            EsTipoSimple(p.PropertyType));
    private IEnumerable<PropertyInfo> PropiedadesMostrar =>
        PropiedadesVisibles.Where(p =>
            !columnasVisibles.ContainsKey(p.Name)
            || columnasVisibles[p.Name]);

    /// <summary>
    /// Excludes a property named id in any casing, while EsLlaveForanea excludes only the exact
    /// name Id.
    /// </summary>
    private IEnumerable<PropertyInfo> PropiedadesEditables =>
        PropiedadesVisibles.Where(p =>
            p.Name.ToLower() != "id");

    /// <summary>
    /// Applies the global search, then each non-blank column filter; filters combine with AND. The
    /// query is lazy, so TotalPaginas, RegistrosOrdenados and every render run it again against the
    /// current fields.
    /// </summary>
    private IEnumerable<TEntity>
    RegistrosFiltrados
    {
        get
        {
            IEnumerable<TEntity>
            consulta =
            registros.AsEnumerable();

            if (
            !string.IsNullOrWhiteSpace(busqueda))
            {
                consulta =
                consulta.Where(
                x =>
                PropiedadesVisibles.Any(
                p =>
                (p.GetValue(x)?.ToString()
                ?? "")
                .Contains(busqueda,
                StringComparison
                .OrdinalIgnoreCase)));
            }

            // Each iteration's filtro and prop are captured by that iteration's own Where lambda.
            // Filter keys that no longer name a property are skipped.
            foreach (var filtro in filtrosColumnas)
            {
                if (
                !string.IsNullOrWhiteSpace(filtro.Value))
                {
                    var prop =
                    typeof(TEntity)
                    .GetProperty(filtro.Key);
                    if (prop == null)
                        continue;

                    consulta =
                    consulta.Where(
                    x =>
                    CumpleFiltro(
                    prop,
                    x,
                    filtro.Value));
                }
            }

            return consulta;
        }
    }
    /// <summary>
    /// For example, 23 filtered rows at 5 per page give ceil(4.6) = 5 pages. Zero rows give 0,
    /// which Math.Max raises to 1 so the pager never shows page 0.
    /// </summary>
    private int TotalPaginas =>
    Math.Max(
    1,
    (int)Math.Ceiling(
    (double)RegistrosFiltrados.Count() / registrosPorPagina));

    /// <summary>
    /// Sorts by the boxed property value, so the default object comparer compares values of the
    /// column's own type, and nulls come first in ascending order. An unknown column name falls
    /// back to the unsorted filtered list.
    /// </summary>
    private IEnumerable<TEntity> RegistrosOrdenados
    {
        get
        {
            if (string.IsNullOrWhiteSpace(columnaOrden))
                return RegistrosFiltrados;

            var prop =
                typeof(TEntity).GetProperty(columnaOrden);

            if (prop == null)
                return RegistrosFiltrados;

            return ordenAscendente
                ? RegistrosFiltrados.OrderBy(
                    x => prop.GetValue(x))
                : RegistrosFiltrados.OrderByDescending(
                    x => prop.GetValue(x));
        }
    }
    /// <summary>
    /// Page 3 at 5 per page skips 10 rows and takes 5, which gives rows 11 to 15 of the sorted
    /// list. A page past the end yields no rows.
    /// </summary>
    private IEnumerable<TEntity>
    RegistrosPaginados
    {
        get
        {
            return
            RegistrosOrdenados
            .Skip((paginaActual - 1)
            * registrosPorPagina)
            .Take(
              registrosPorPagina);
        }
    }

    /// <summary>
    /// Columns are set up before any render. Records load before relation options, and a render can
    /// run while these awaits are pending, so the table may briefly show raw ids.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        InicializarColumnasVisibles();
        await Cargar();
        await CargarRelaciones();
    }

    /// <summary>
    /// For each foreign-key property, asks the service for options using the property name without
    /// "Id"; for example, CategoriaId requests options for Categoria. The calls run one after
    /// another.
    /// </summary>
    private async Task CargarRelaciones()
    {
        foreach (var prop in PropiedadesEditables)
        {
            if (EsLlaveForanea(prop))
            {
                var nombreEntidad =
                    ObtenerNombreEntidadRelacionada(prop);

                opcionesRelacion[prop.Name] =
                    await Servicio.ObtenerOpcionesRelacion(
                        nombreEntidad);
            }
        }
    }

    /// <summary>
    /// True for an int or int? whose name ends in Id but is not exactly Id. ClienteId qualifies; Id
    /// and a string named CodigoId do not. This result also picks the filter, form and cell
    /// editors.
    /// </summary>
    private bool EsLlaveForanea(PropertyInfo prop)
    {
        if (prop.Name == "Id")
            return false;

        var tipo =
            Nullable.GetUnderlyingType(prop.PropertyType)
            ?? prop.PropertyType;

        return tipo == typeof(int)
            && prop.Name.EndsWith("Id");
    }

    /// <summary>
    /// Only called for names that passed EsLlaveForanea, which guarantees the two-character suffix
    /// being removed.
    /// </summary>
    private string ObtenerNombreEntidadRelacionada(
        PropertyInfo prop)
    {
        var nombre = prop.Name;

        return nombre.Substring(
            0,
            nombre.Length - 2);
    }

    /// <summary>
    /// Shows the text of the matching option. It falls back to the id when options have not loaded
    /// or no option has that id; for example, 0 shows "0" unless an option with id 0 exists.
    /// </summary>
    private string ObtenerTextoRelacion(
        PropertyInfo prop,
        object? valor)
    {
        if (valor == null)
            return "";

        int id = Convert.ToInt32(valor);

        if (!opcionesRelacion.ContainsKey(prop.Name))
            return id.ToString();

        var opcion =
            opcionesRelacion[prop.Name]
            .FirstOrDefault(x => x.Id == id);

        return opcion?.Texto ?? id.ToString();
    }

    /// <summary>
    /// A non-blank DisplayAttribute Name takes priority over the split property name.
    /// </summary>
    private string NombreMostrar(PropertyInfo prop)
    {
        var atributo =
            prop.GetCustomAttribute<DisplayAttribute>();

        if (atributo != null &&
            !string.IsNullOrWhiteSpace(atributo.Name))
        {
            return atributo.Name;
        }

        return SepararNombre(prop.Name);
    }

    /// <summary>
    /// Puts a space before every uppercase letter after the first. "FechaNacimiento" becomes "Fecha
    /// Nacimiento", "CategoriaId" becomes "Categoria Id", and "URL" becomes "U R L".
    /// </summary>
    private string SepararNombre(string nombre)
    {
        if (string.IsNullOrWhiteSpace(nombre))
            return nombre;

        string resultado = "";

        for (int i = 0; i < nombre.Length; i++)
        {
            if (i > 0 && char.IsUpper(nombre[i]))
                resultado += " ";

            resultado += nombre[i];
        }

        return resultado;
    }

    /// <summary>
    /// Replaces registros and leaves paginaActual as is. Eliminar clamps the page after calling
    /// this method.
    /// </summary>
    private async Task Cargar()
    {
        registros =
            await Servicio.ObtenerTodos<TEntity>();
    }

    private void Nuevo()
    {
        modelo = new TEntity();
        editando = false;
        mostrarFormulario = true;
    }

    /// <summary>
    /// Shallow copy of every writable property, including Id, so Actualizar receives the key.
    /// Reference-type values are shared with the listed row.
    /// </summary>
    private void Editar(TEntity item)
    {
        modelo = new TEntity();
        foreach (var prop in Propiedades.Where(p => p.CanWrite))
            prop.SetValue(modelo, prop.GetValue(item));
        editando = true;
        mostrarFormulario = true;
    }

    /// <summary>
    /// After the service call, the form closes and the list reloads. If the call throws, the form
    /// stays open with modelo intact.
    /// </summary>
    private async Task Guardar()
    {
        if (editando)
            await Servicio.Actualizar(modelo);
        else
            await Servicio.Crear(modelo);

        mostrarFormulario = false;
        modelo = new TEntity();

        await Cargar();
    }

    /// <summary>
    /// Throws modelo away. The listed rows were never touched by form edits, so nothing needs
    /// restoring.
    /// </summary>
    private void Cancelar()
    {
        mostrarFormulario = false;
        modelo = new TEntity();
    }

    /// <summary>
    /// After the reload, the page is clamped. For example, with 11 rows at 5 per page on page 3,
    /// deleting one leaves 10 rows and 2 pages, so paginaActual becomes 2.
    /// </summary>
    private async Task Eliminar(TEntity item)
    {
        var propiedadId =
            typeof(TEntity).GetProperty("Id");

        if (propiedadId == null)
            return;

        int id = Convert.ToInt32(
            propiedadId.GetValue(item));

        await Servicio.Eliminar<TEntity>(id);

        await Cargar();

        paginaActual = Math.Min(paginaActual, TotalPaginas);
    }

    /// <summary>
    /// Same conversion rules as CambiarValorEntidad, including 0 for unparseable numbers and today
    /// for unparseable dates, but the result goes into modelo rather than a listed row.
    /// </summary>
    private void CambiarValor(
        PropertyInfo prop,
        object valor
    )
    {
        var tipo =
            Nullable.GetUnderlyingType(prop.PropertyType)
            ?? prop.PropertyType;

        object? nuevoValor =
            tipo switch
            {
                Type t when t == typeof(string) =>
                    valor?.ToString(),

                Type t when t == typeof(int) =>
                    int.TryParse(
                        valor?.ToString(),
                        out int n)
                        ? n
                        : 0,

                Type t when t == typeof(decimal) =>
                    decimal.TryParse(
                        valor?.ToString(),
                        out decimal n)
                        ? n
                        : 0m,

                Type t when t == typeof(double) =>
                    double.TryParse(
                        valor?.ToString(),
                        out double n)
                        ? n
                        : 0d,

                Type t when t == typeof(DateTime) =>
                    DateTime.TryParse(
                        valor?.ToString(),
                        out DateTime n)
                        ? n
                        : DateTime.Today,

                Type t when t == typeof(bool) =>
                    valor?.ToString()?.ToLower() == "true"
                    ||
                    valor?.ToString()?.ToLower() == "on",

                _ => valor
            };

        prop.SetValue(modelo, nuevoValor);
    }

    /// <summary>
    /// Dates are formatted for a date input. Bools are not lowercased here because the form shows
    /// them through a checkbox's checked attribute.
    /// </summary>
    private string ObtenerValor(
        PropertyInfo prop
    )
    {
        var valor = prop.GetValue(modelo);

        if (valor is DateTime fecha)
            return fecha.ToString("yyyy-MM-dd");

        return valor?.ToString() ?? "";
    }

    /// <summary>
    /// Nullable types are unwrapped first; strings and any other type fall back to text. Bools,
    /// relations and file fields never reach this method, because the form handles them in earlier
    /// branches.
    /// </summary>
    private string TipoInput(PropertyInfo prop)
    {
        var tipo =
            Nullable.GetUnderlyingType(prop.PropertyType)
            ?? prop.PropertyType;

        if (tipo == typeof(int) ||
            tipo == typeof(decimal) ||
            tipo == typeof(double))
            return "number";

        if (tipo == typeof(DateTime))
            return "date";

        return "text";
    }
    /// <summary>
    /// Decides which properties become columns, filters and form fields. Nullable wrappers are
    /// unwrapped, so int? counts as int.
    /// </summary>
    private bool EsTipoSimple(Type tipo)
    {
        tipo =
            Nullable.GetUnderlyingType(tipo) ?? tipo;

        return tipo == typeof(string)
            || tipo == typeof(int)
            || tipo == typeof(decimal)
            || tipo == typeof(double)
            || tipo == typeof(DateTime)
            || tipo == typeof(bool);
    }
    /// <summary>
    /// Decided by name alone, using a case-insensitive substring match: FotoPerfil, UrlLogo and
    /// DocumentoPdf all count.
    /// </summary>
    private bool EsCampoArchivo(PropertyInfo prop)
    {
        var nombre = prop.Name.ToLower();

        return
            nombre.Contains("foto") ||
            nombre.Contains("imagen") ||
            nombre.Contains("avatar") ||
            nombre.Contains("logo") ||
            nombre.Contains("icono") ||
            nombre.Contains("archivo") ||
            nombre.Contains("documento") ||
            nombre.Contains("adjunto");
    }
    /// <summary>
    /// The image subset. Names containing archivo, documento or adjunto are files that are not
    /// images: they get a link preview and are saved to the uploads/archivos folder.
    /// </summary>
    private bool EsCampoImagen(PropertyInfo prop)
    {
        var nombre = prop.Name.ToLower();

        return
            nombre.Contains("foto") ||
            nombre.Contains("imagen") ||
            nombre.Contains("avatar") ||
            nombre.Contains("logo") ||
            nombre.Contains("icono");
    }
    /// <summary>
    /// HTML-encodes the value first, so text shows literally, then picks a wrapper by name: foto,
    /// imagen, avatar or logo becomes a 45px image; icono becomes a Bootstrap Icons span if the
    /// value starts with "bi ", otherwise a 32px image; archivo, documento or adjunto becomes a
    /// link; anything else stays plain encoded text. Tests run in that order, so a name containing
    /// both logo and archivo renders as an image.
    /// </summary>
    private MarkupString MostrarValorEspecial(
        PropertyInfo prop,
        TEntity item)
    {
        var valor =
            WebUtility.HtmlEncode(prop.GetValue(item)?.ToString() ?? "");

        // A null or whitespace-only value renders nothing.
        if (string.IsNullOrWhiteSpace(valor))
            return new MarkupString("");

        var nombre = prop.Name.ToLower();

        if (
            nombre.Contains("foto") ||
            nombre.Contains("imagen") ||
            nombre.Contains("avatar") ||
            nombre.Contains("logo"))
        {
            return new MarkupString(
                $"<img src=\"{valor}\" style=\"width:45px;height:45px;object-fit:cover;border-radius:8px;\" />"
            );
        }

        if (nombre.Contains("icono"))
        {
            // Si es una clase CSS tipo bi bi-person
            if (valor.StartsWith("bi "))
            {
                return new MarkupString(
                    $"<span class=\"{valor}\" style=\"font-size:1.4rem;\"></span>"
                );
            }

            // Si es ruta de imagen
            return new MarkupString(
                $"<img src=\"{valor}\" style=\"width:32px;height:32px;object-fit:cover;border-radius:6px;\" />"
            );
        }

        if (
            nombre.Contains("archivo") ||
            nombre.Contains("documento") ||
            nombre.Contains("adjunto"))
        {
            return new MarkupString(
                $"<a href=\"{valor}\" target=\"_blank\">Ver archivo</a>"
            );
        }

        return new MarkupString(valor);
    }
    /// <summary>
    /// Uses EsCampoImagen, so unlike the table, an icono value always previews as an image, even
    /// when it holds a "bi " class.
    /// </summary>
    private MarkupString MostrarVistaPreviaFormulario(
        PropertyInfo prop)
    {
        var valor =
            WebUtility.HtmlEncode(prop.GetValue(modelo)?.ToString() ?? "");

        if (string.IsNullOrWhiteSpace(valor))
            return new MarkupString("");

        if (EsCampoImagen(prop))
        {
            return new MarkupString(
                $"<img src=\"{valor}\" style=\"width:90px;height:90px;object-fit:cover;border-radius:10px;border:1px solid #ddd;\" />"
            );
        }

        return new MarkupString(
            $"<a href=\"{valor}\" target=\"_blank\">Ver archivo actual</a>"
        );
    }
    /// <summary>
    /// Saves the chosen file under wwwroot in the process's current directory. The file is named
    /// with a new GUID plus the original extension, so uploads do not collide and only the
    /// extension of the client's name is kept. The web path, for example
    /// /uploads/imagenes/&lt;guid&gt;.png, is then stored in modelo.
    /// </summary>
    private async Task SubirArchivo(
    InputFileChangeEventArgs e,
    PropertyInfo prop)
    {
        var archivo = e.File;

        // ArchivosPermitidos.Admite is told whether the field is an image. A missing or refused
        // file returns without changing modelo.
        if (archivo == null || !ArchivosPermitidos.Admite(archivo, EsCampoImagen(prop)))
            return;

        var extension =
            Path.GetExtension(archivo.Name);

        var nombreArchivo =
            $"{Guid.NewGuid()}{extension}";

        var carpetaRelativa =
            EsCampoImagen(prop)
                ? "uploads/imagenes"
                : "uploads/archivos";

        var carpetaFisica =
            Path.Combine(
                Directory.GetCurrentDirectory(),
                "wwwroot",
                carpetaRelativa);

        // Creates the folder on first use; it does nothing when the folder already exists.
        Directory.CreateDirectory(
            carpetaFisica);

        var rutaFisica =
            Path.Combine(
                carpetaFisica,
                nombreArchivo);

        await using var stream =
            File.Create(rutaFisica);

        // The read stream enforces ArchivosPermitidos.TamanoMaximo. If reading fails, the
        // exception skips the SetValue below, so modelo keeps its previous path.
        await using var lectura =
            archivo.OpenReadStream(
                maxAllowedSize: ArchivosPermitidos.TamanoMaximo);

        await lectura.CopyToAsync(stream);

        prop.SetValue(
            modelo,
            $"/{carpetaRelativa}/{nombreArchivo}");
    }

    private void PaginaAnterior()
    {
        if (paginaActual > 1)
            paginaActual--;
    }

    private void PaginaSiguiente()
    {
        // Uses the live page count, so the page cannot move past the last page of the current
        // filter.
        if (paginaActual < TotalPaginas)
            paginaActual++;
    }

    /// <summary>
    /// Loads the saved configuration after the first render, the first point where JS interop calls
    /// are allowed. StateHasChanged then re-renders the grid with the restored settings.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !configuracionCargada)
        {
            await CargarConfiguracionGrilla();
            configuracionCargada = true;
            StateHasChanged();
        }
    }
    /// <summary>
    /// The stored shape, serialized with default System.Text.Json options, so names in storage
    /// match these property names exactly. The defaults apply to any property missing from saved
    /// JSON.
    /// </summary>
    private class CrudGridConfig
    {
        public int RegistrosPorPagina { get; set; } = 5;
        public Dictionary<string, bool>
        ColumnasVisibles
        { get; set; } = new();
        public Dictionary<string, string>
        FiltrosColumnas
        { get; set; } = new();
        public string? ColumnaOrden { get; set; }
        public Dictionary<string, string>
        AnchosColumnas
        { get; set; } = new();
        public bool OrdenAscendente { get; set; } = true;
    }
}
