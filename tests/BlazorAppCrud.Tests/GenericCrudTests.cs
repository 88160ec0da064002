/*
 * Tests the grid on the Cursos, Materias and Tareas pages through bUnit against the app's SQLite
 * database: form editing, relation columns, per-column filters, sorting, paging, column visibility
 * and width, settings kept in localStorage, inline cell editing, row selection, uploads and the
 * toolbar. Columns are located by their header text, so the helpers find cells and filters by name
 * even when other columns are hidden.
 */
using AngleSharp.Dom;
using BlazorAppCrud.Components.Pages;
using BlazorAppCrud.Data;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorAppCrud.Tests;

public class GenericCrudTests : PruebaBase
{
    public GenericCrudTests(AppFactory app) : base(app) { }

    /// <summary>
    /// For index i the task gets Encargado "Encargado " plus the letter i places before z, so names
    /// run backwards (z, y, x…) against the input order, a start of 1 March 2026 plus i days at
    /// 10:30 and a budget of 100.5 + i; the second task gets Encargado y, 2 March and 101.5.
    /// </summary>
    private static Tarea[] TareasDe(params string[] descripciones) =>
        descripciones.Select((d, i) => new Tarea
        {
            Descripcion = d,
            Encargado = "Encargado " + (char)('z' - i),
            FechaInicial = new DateTime(2026, 3, 1 + i, 10, 30, 0),
            Presupuesto = 100.5m + i
        }).ToArray();

    /// <summary>
    /// Strips the sort arrows before matching the title; returns -1 when the column is hidden.
    /// </summary>
    private static int Indice<T>(IRenderedComponent<T> cut, string columna) where T : IComponent =>
        cut.FindAll("thead tr:first-child th")
            .Select(th => th.TextContent.Replace("▲", "").Replace("▼", "").Trim())
            .ToList().IndexOf(columna);

    private static IElement Encabezado<T>(IRenderedComponent<T> cut, string columna) where T : IComponent =>
        cut.FindAll("thead tr:first-child th")[Indice(cut, columna)];

    /// <summary>
    /// The second header row holds one filter control per column, in the same order as the titles.
    /// </summary>
    private static IElement Filtro<T>(IRenderedComponent<T> cut, string columna) where T : IComponent =>
        cut.FindAll("thead tr:nth-child(2) th")[Indice(cut, columna)].FirstElementChild!;

    private static IElement Celda<T>(IRenderedComponent<T> cut, int fila, string columna) where T : IComponent =>
        cut.FindAll("tbody tr")[fila].Children[Indice(cut, columna)];

    private static string[] Columna<T>(IRenderedComponent<T> cut, string columna) where T : IComponent =>
        cut.FindAll("tbody tr").Select(tr => tr.Children[Indice(cut, columna)].TextContent.Trim()).ToArray();

    /// <summary>
    /// Reads the "Página x de y" label of the pager.
    /// </summary>
    private static string Pagina<T>(IRenderedComponent<T> cut) where T : IComponent =>
        cut.Find("div.justify-content-between span").TextContent;

    [Fact]
    public async Task CreaEditaCancelaYEliminaDesdeElFormulario()
    {
        // Starts on an empty table.
        var cut = Abrir<Cursos>(0);

        // The primary button opens an empty form.
        await cut.Find("button.btn-primary").ClickAsync(new());
        cut.Find(".crud-form input").Change("Álgebra");
        await Pulsar(cut, "Guardar");
        Assert.Empty(cut.FindAll(".crud-form"));
        // A new context reads the value from the database, not from the grid.
        using (var db = App.Db()) Assert.Equal("Álgebra", db.Cursos.Single().Nombre);

        await Pulsar(cut, "Editar");
        Assert.Equal("Álgebra", cut.Find(".crud-form input").GetAttribute("value"));
        cut.Find(".crud-form input").Change("Geometría");
        await Pulsar(cut, "Guardar");
        using (var db = App.Db()) Assert.Equal("Geometría", db.Cursos.Single().Nombre);

        await Pulsar(cut, "Editar");
        cut.Find(".crud-form input").Change("Trigonometría");
        // Cancel discards the edit: grid and database keep Geometría.
        await Pulsar(cut, "Cancelar");
        Assert.Equal(new[] { "Geometría" }, Columna(cut, "Nombre"));

        await cut.Find("button.btn-primary").ClickAsync(new());
        await Pulsar(cut, "Cancelar");
        Assert.Empty(cut.FindAll(".crud-form"));

        await Pulsar(cut, "Eliminar");
        Assert.Empty(cut.FindAll("tbody tr"));
        using (var db = App.Db()) Assert.Empty(db.Cursos);
    }

    [Fact]
    public async Task MateriasMuestraYEligeCursoYProfesorPorSuTextoYFiltraPorEllos()
    {
        var algebra = new Curso { Nombre = "Álgebra" };
        var fisica = new Curso { Nombre = "Física" };
        var ana = new Profesor { Nombres = "Ana", Apellidos = "Pérez" };
        // Seeded first so their generated Ids exist before the Materias refer to them.
        Sembrar(algebra, fisica, ana);
        // CursoId 999 points to no course.
        Sembrar(
            new Materia { Nombre = "Lineal", CursoId = algebra.Id, ProfesorId = ana.Id },
            new Materia { Nombre = "Mecánica", CursoId = fisica.Id, ProfesorId = ana.Id },
            new Materia { Nombre = "Huérfana", CursoId = 999, ProfesorId = ana.Id });
        var cut = Abrir<Materias>(3);

        // Relation columns show the related text; with no match the raw Id 999 is shown.
        Assert.Equal(new[] { "Álgebra", "Física", "999" }, Columna(cut, "Curso Id"));
        // A teacher's text joins Nombres and Apellidos.
        Assert.Equal(new[] { "Ana Pérez", "Ana Pérez", "Ana Pérez" }, Columna(cut, "Profesor Id"));
        Assert.Equal(new[] { "Todos", "Álgebra", "Física" }, Filtro(cut, "Curso Id").Children.Select(o => o.TextContent));
        // The filter's value is the Id, while the option shows the name.
        await Filtro(cut, "Curso Id").ChangeAsync(fisica.Id.ToString());
        Assert.Equal(new[] { "Mecánica" }, Columna(cut, "Nombre"));

        await cut.Find("button.btn-primary").ClickAsync(new());
        // The second form select is for the teacher; its first option is the empty placeholder.
        Assert.Equal(new[] { "Seleccione...", "Ana Pérez" }, cut.FindAll(".crud-form select")[1].Children.Select(o => o.TextContent));
        cut.Find(".crud-form input").Change("Vectores");
        cut.FindAll(".crud-form select")[0].Change(algebra.Id.ToString());
        cut.FindAll(".crud-form select")[1].Change(ana.Id.ToString());
        await Pulsar(cut, "Guardar");
        using var db = App.Db();
        var vectores = db.Materias.Single(m => m.Nombre == "Vectores");
        Assert.Equal((algebra.Id, ana.Id), (vectores.CursoId, vectores.ProfesorId));
    }

    [Fact]
    public async Task FiltraTextoSinMayusculasNumeroIgualYFechaDelMismoDiaYVuelveALaPrimeraPagina()
    {
        Sembrar(TareasDe("Comprar PAN", "Lavar", "Barrer", "Cocinar", "Planchar", "Regar"));
        var cut = Abrir<Tareas>(5);
        // Moving to page 2 first shows that a new filter sends the grid back to page 1.
        await Pulsar(cut, "Siguiente");

        // The text filter ignores case and matches a part of the text: "comprar" finds "Comprar
        // PAN".
        await Filtro(cut, "Descripcion").InputAsync("comprar");
        Assert.Equal("Página 1 de 1", Pagina(cut));
        Assert.Equal(new[] { "Comprar PAN" }, Columna(cut, "Descripcion"));
        await Filtro(cut, "Descripcion").InputAsync("");

        // The number filter compares for equality: 101.5 is the budget of index 1, Lavar.
        await Filtro(cut, "Presupuesto").InputAsync("101.5");
        Assert.Equal(new[] { "Lavar" }, Columna(cut, "Descripcion"));
        // 101 matches no budget, not even as a prefix of 101.5.
        await Filtro(cut, "Presupuesto").InputAsync("101");
        Assert.Empty(cut.FindAll("tbody tr"));
        await Filtro(cut, "Presupuesto").InputAsync("");

        // The date filter matches the day regardless of time: Barrer starts on 3 March at 10:30.
        await Filtro(cut, "Fecha Inicial").InputAsync("2026-03-03");
        Assert.Equal(new[] { "Barrer" }, Columna(cut, "Descripcion"));
        // TareasDe sets no image, so any text in the Imagen filter leaves no rows.
        await Filtro(cut, "Imagen").InputAsync("x");
        Assert.Empty(cut.FindAll("tbody tr"));
    }

    [Fact]
    public async Task OrdenaAscendenteYDescendenteAlVolverAPulsar()
    {
        Sembrar(TareasDe("b", "a", "c"));
        var cut = Abrir<Tareas>(3);

        // The first click sorts ascending and marks the header with ▲; a second click on the same
        // header sorts descending with ▼.
        await Encabezado(cut, "Descripcion").ClickAsync(new());
        Assert.Equal(new[] { "a", "b", "c" }, Columna(cut, "Descripcion"));
        Assert.Contains("▲", Encabezado(cut, "Descripcion").TextContent);

        await Encabezado(cut, "Descripcion").ClickAsync(new());
        Assert.Equal(new[] { "c", "b", "a" }, Columna(cut, "Descripcion"));
        Assert.Contains("▼", Encabezado(cut, "Descripcion").TextContent);

        // A new column starts ascending: the Encargado letters of b, a, c are z, y, x, so the
        // order becomes c, a, b.
        await Encabezado(cut, "Encargado").ClickAsync(new());
        Assert.Equal(new[] { "c", "a", "b" }, Columna(cut, "Descripcion"));
    }

    [Fact]
    public async Task PaginaDeCincoEnCincoYCambiaElTamanoDePagina()
    {
        // Seven rows at five per page give two pages, the second with 6 and 7.
        Sembrar(TareasDe("1", "2", "3", "4", "5", "6", "7"));
        var cut = Abrir<Tareas>(5);
        Assert.Equal("Página 1 de 2", Pagina(cut));

        await Pulsar(cut, "Siguiente");
        Assert.Equal("Página 2 de 2", Pagina(cut));
        Assert.Equal(new[] { "6", "7" }, Columna(cut, "Descripcion"));

        await Pulsar(cut, "Anterior");
        Assert.Equal("Página 1 de 2", Pagina(cut));
        await Pulsar(cut, "Siguiente");
        // Changing the page size while on page 2 lands on page 1 of 1 with all seven rows.
        await cut.Find("select.form-select").ChangeAsync("10");
        Assert.Equal("Página 1 de 1", Pagina(cut));
        Assert.Equal(7, cut.FindAll("tbody tr").Count);

        await cut.Find("select.form-select").ChangeAsync("5");
        // Deleting both rows of page 2 leaves it empty, so the grid falls back to page 1, now the
        // only one, with five rows.
        await Pulsar(cut, "Siguiente");
        await Pulsar(cut, "Eliminar");
        await Pulsar(cut, "Eliminar");
        Assert.Equal("Página 1 de 1", Pagina(cut));
        Assert.Equal(5, cut.FindAll("tbody tr").Count);
    }

    [Fact]
    public async Task ElSelectorDeColumnasOcultaUnaYFijaElAnchoDeOtra()
    {
        Sembrar(TareasDe("a"));
        var cut = Abrir<Tareas>(1);

        // The column picker shows one checkbox per column, with id col_ plus the name, and a width
        // select beside it.
        await Pulsar(cut, "Columnas");
        await cut.Find("#col_Encargado").ChangeAsync(false);
        await cut.Find("#col_Descripcion").ParentElement!.QuerySelector("select")!.ChangeAsync("260px");

        // -1 from Indice means the header is gone.
        Assert.Equal(-1, Indice(cut, "Encargado"));
        // The chosen width is applied to the header and to the cells alike.
        Assert.Contains("width:260px", Encabezado(cut, "Descripcion").GetAttribute("style"));
        Assert.Contains("width:260px", Celda(cut, 0, "Descripcion").GetAttribute("style"));

        await cut.Find("#col_Encargado").ChangeAsync(true);
        Assert.NotEqual(-1, Indice(cut, "Encargado"));
    }

    [Fact]
    public async Task GuardaLaConfiguracionEnLocalStorageYLaRecupera()
    {
        Sembrar(TareasDe("b", "a", "c"));
        var cut = Abrir<Tareas>(3);
        // A settings change is written to localStorage under crud_config_ plus the entity name, as
        // JSON with the property names below.
        await cut.Find("select.form-select").ChangeAsync("10");
        var guardado = JSInterop.Invocations["localStorage.setItem"].Last();
        Assert.Equal("crud_config_Tarea", guardado.Arguments[0]);
        Assert.Contains("\"RegistrosPorPagina\":10", (string)guardado.Arguments[1]!);

        // The next grid reads this configuration back on render: 20 per page, Encargado hidden,
        // filter "A" on Descripcion, descending by Descripcion and Id 80px wide.
        JSInterop.Setup<string?>("localStorage.getItem", "crud_config_Tarea").SetResult(
            "{\"RegistrosPorPagina\":20,\"ColumnasVisibles\":{\"Encargado\":false},\"FiltrosColumnas\":{\"Descripcion\":\"A\"}," +
            "\"ColumnaOrden\":\"Descripcion\",\"OrdenAscendente\":false,\"AnchosColumnas\":{\"Id\":\"80px\"}}");
        // Only "a" of b, a, c passes the "A" filter, hence a single row, which also shows the
        // filter ignores case.
        var otra = Abrir<Tareas>(1);

        Assert.Equal("20", otra.Find("select.form-select").GetAttribute("value"));
        Assert.Equal(-1, Indice(otra, "Encargado"));
        Assert.Equal("A", Filtro(otra, "Descripcion").GetAttribute("value"));
        Assert.Contains("▼", Encabezado(otra, "Descripcion").TextContent);
        Assert.Contains("width:80px", Celda(otra, 0, "Id").GetAttribute("style"));
    }

    [Fact]
    public async Task EditaUnaCeldaConDobleClicYEscapeCancela()
    {
        Sembrar(TareasDe("a"));
        var cut = Abrir<Tareas>(1);

        // Double-click opens an input in the cell; Escape closes it without saving.
        await Celda(cut, 0, "Descripcion").DoubleClickAsync(new());
        await Celda(cut, 0, "Descripcion").QuerySelector("input")!.KeyDownAsync(new KeyboardEventArgs { Key = "Escape" });
        Assert.Null(Celda(cut, 0, "Descripcion").QuerySelector("input"));

        await Celda(cut, 0, "Fecha Inicial").DoubleClickAsync(new());
        var editor = Celda(cut, 0, "Fecha Inicial").QuerySelector("input")!;
        // Dates are edited in a date input in yyyy-MM-dd form, without the 10:30 time.
        Assert.Equal(("date", "2026-03-01"), (editor.GetAttribute("type"), editor.GetAttribute("value")));
        await editor.ChangeAsync("2026-04-02");
        Assert.Null(Celda(cut, 0, "Fecha Inicial").QuerySelector("input"));
        // The change is saved at once; the stored value is midnight of 2 April, the earlier 10:30
        // is not kept.
        using (var db = App.Db()) Assert.Equal(new DateTime(2026, 4, 2), db.Tareas.Single().FechaInicial);

        // Id and Foto cells open no editor, so only the row checkboxes remain as inputs.
        await Celda(cut, 0, "Id").DoubleClickAsync(new());
        await Celda(cut, 0, "Foto").DoubleClickAsync(new());
        Assert.Empty(cut.FindAll("tbody input:not([type=checkbox])"));
    }

    [Fact]
    public async Task SeleccionaFilasYTodaLaPagina()
    {
        Sembrar(TareasDe("1", "2", "3", "4", "5", "6", "7"));
        var cut = Abrir<Tareas>(5);

        // Index 1 is the checkbox of the second row.
        await cut.FindAll("tbody input[type=checkbox]")[1].ChangeAsync(true);
        Assert.Equal("1 registro(s) seleccionado(s)", cut.Find(".alert-info").TextContent);

        // The header checkbox selects the current page only: 5 of the 7 rows.
        await cut.Find("thead input[type=checkbox]").ChangeAsync(true);
        Assert.Equal("5 registro(s) seleccionado(s)", cut.Find(".alert-info").TextContent);
        Assert.All(cut.FindAll("tbody input[type=checkbox]"), c => Assert.True(c.HasAttribute("checked")));

        // Unchecking it clears the selection and the message disappears.
        await cut.Find("thead input[type=checkbox]").ChangeAsync(false);
        Assert.Empty(cut.FindAll(".alert-info"));
    }

    [Fact]
    public async Task SubeImagenYArchivoDesdeElFormularioYLosMuestraEnLaGrilla()
    {
        var cut = Abrir<Tareas>(0);
        await cut.Find("button.btn-primary").ClickAsync(new());
        // The form's second and fourth InputFile receive the image and the document.
        cut.FindComponents<InputFile>()[1].UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "foto.png"));
        cut.FindComponents<InputFile>()[3].UploadFiles(InputFileContent.CreateFromText("hola", "nota.txt"));
        // Uploads finish asynchronously, so the test waits until the form shows the current file.
        cut.WaitForAssertion(() => Assert.Contains("Ver archivo actual", cut.Find(".crud-form").TextContent));

        var imagen = cut.Find(".crud-form img").GetAttribute("src")!;
        // Stored paths are site-relative under /uploads and are read back under wwwroot relative
        // to the working directory.
        Assert.StartsWith("/uploads/imagenes/", imagen);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine("wwwroot", imagen.TrimStart('/'))));

        // Counts the files before two uploads that must be refused: an .html file, whose extension
        // isn't allowed, and a PNG one byte over 10 MB.
        var subidos = Directory.GetFiles(Path.Combine("wwwroot", "uploads"), "*", SearchOption.AllDirectories).Length;
        cut.FindComponents<InputFile>()[3].UploadFiles(InputFileContent.CreateFromText("<script></script>", "pagina.html"));
        cut.FindComponents<InputFile>()[1].UploadFiles(InputFileContent.CreateFromBinary(new byte[10 * 1024 * 1024 + 1], "grande.png"));
        // Refused uploads keep the earlier image and add no file.
        Assert.Equal(imagen, cut.Find(".crud-form img").GetAttribute("src"));
        Assert.Equal(subidos, Directory.GetFiles(Path.Combine("wwwroot", "uploads"), "*", SearchOption.AllDirectories).Length);

        // After saving, the grid shows the image inline and the document as a "Ver archivo" link.
        await Pulsar(cut, "Guardar");
        Assert.Equal(imagen, cut.Find("tbody img").GetAttribute("src"));
        var enlace = cut.Find("tbody a");
        Assert.Equal("Ver archivo", enlace.TextContent);
        Assert.StartsWith("/uploads/archivos/", enlace.GetAttribute("href"));
        Assert.Equal("hola", File.ReadAllText(Path.Combine("wwwroot", enlace.GetAttribute("href")!.TrimStart('/'))));
    }

    [Fact]
    public async Task LaBarraAbreElFormularioRefrescaYLimpiaLosFiltros()
    {
        Sembrar(TareasDe("a"));
        var cut = Abrir<Tareas>(1);

        // The header button opens a blank form titled "Nuevo registro".
        await cut.Find(".crud-header button").ClickAsync(new());
        Assert.Equal("Nuevo registro", cut.Find(".crud-form h5").TextContent);

        // Added straight to the database; Refrescar reloads it into the grid.
        Sembrar(TareasDe("b"));
        await Pulsar(cut, "Refrescar");
        Assert.Equal(2, cut.FindAll("tbody tr").Count);

        await Filtro(cut, "Descripcion").InputAsync("b");
        Assert.Single(cut.FindAll("tbody tr"));
        // Limpiar filtros empties the filter inputs and saves an empty FiltrosColumnas to
        // localStorage.
        await Pulsar(cut, "Limpiar filtros");
        Assert.Equal(2, cut.FindAll("tbody tr").Count);
        Assert.Equal("", Filtro(cut, "Descripcion").GetAttribute("value"));
        Assert.Contains("\"FiltrosColumnas\":{}", (string)JSInterop.Invocations["localStorage.setItem"].Last().Arguments[1]!);
    }
}
