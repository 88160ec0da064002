/*
 * Tests the PlantillaCrud page through bUnit against the app database: saving, search, editing,
 * cancelling, deleting, five-row paging and photo and file uploads stored under the content root's
 * wwwroot. Form inputs are picked by position among the non-file inputs, and the list's
 * description is read from the fourth cell of each row.
 */
using BlazorAppCrud.Components.Pages;
using BlazorAppCrud.Data;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;

namespace BlazorAppCrud.Tests;

public class PlantillaCrudTests : PruebaBase
{
    public PlantillaCrudTests(AppFactory app) : base(app) { }

    private static string[] Descripciones(IRenderedComponent<PlantillaCrud> cut) =>
        cut.FindAll("tbody tr").Select(tr => tr.Children[3].TextContent).ToArray();

    /// <summary>
    /// Positions 0 and 4 of the non-file inputs are the description and the person in charge; 1 is
    /// the start date and 3 the budget.
    /// </summary>
    private static async Task Escribir(IRenderedComponent<PlantillaCrud> cut, string descripcion, string encargado)
    {
        await cut.FindAll(".row input:not([type=file])")[0].ChangeAsync(descripcion);
        await cut.FindAll(".row input:not([type=file])")[4].ChangeAsync(encargado);
    }

    [Fact]
    public async Task GuardaBuscaActualizaCancelaYElimina()
    {
        var cut = Render<PlantillaCrud>();
        await Escribir(cut, "Pintar casa", "Luis");
        await cut.FindAll(".row input:not([type=file])")[1].ChangeAsync("2026-03-05");
        await cut.FindAll(".row input:not([type=file])")[3].ChangeAsync("12.5");
        await Pulsar(cut, "Guardar");
        await Escribir(cut, "Lavar", "Marta");
        await Pulsar(cut, "Guardar");
        using (var db = App.Db())
        {
            var luis = db.Tareas.Single(t => t.Encargado == "Luis");
            Assert.Equal((new DateTime(2026, 3, 5), 12.5m), (luis.FechaInicial, luis.Presupuesto));
        }
        // The list shows the newest first: Lavar, saved second, comes before Pintar casa.
        Assert.Equal(new[] { "Lavar", "Pintar casa" }, Descripciones(cut));

        // Search ignores case and looks at both Encargado ("MARTA") and Descripcion ("pintar").
        await cut.Find("input[placeholder^=Buscar]").InputAsync("MARTA");
        Assert.Equal(new[] { "Lavar" }, Descripciones(cut));
        await cut.Find("input[placeholder^=Buscar]").InputAsync("pintar");
        Assert.Equal(new[] { "Pintar casa" }, Descripciones(cut));
        await cut.Find("input[placeholder^=Buscar]").InputAsync("");

        // Edit on the second row, Pintar casa, loads it into the form, and the save button becomes
        // Actualizar.
        await cut.FindAll("tbody tr")[1].QuerySelector(".btn-warning")!.ClickAsync(new());
        Assert.Equal("Pintar casa", cut.FindAll(".row input")[0].GetAttribute("value"));
        await cut.FindAll(".row input:not([type=file])")[0].ChangeAsync("Pintar muro");
        await Pulsar(cut, "Actualizar");
        Assert.Equal(new[] { "Lavar", "Pintar muro" }, Descripciones(cut));

        await cut.FindAll("tbody tr")[0].QuerySelector(".btn-warning")!.ClickAsync(new());
        await cut.FindAll(".row input:not([type=file])")[0].ChangeAsync("Otra cosa");
        // Cancel empties the form and leaves edit mode, with a single Guardar button again.
        await Pulsar(cut, "Cancelar");
        Assert.Equal("", cut.FindAll(".row input")[0].GetAttribute("value"));
        Assert.Single(cut.FindAll("button"), b => b.TextContent.Trim() == "Guardar");

        // Delete removes the row from the database and the list at once.
        await cut.FindAll("tbody tr")[0].QuerySelector(".btn-danger")!.ClickAsync(new());
        using (var db = App.Db())
            Assert.Equal(new[] { "Pintar muro" }, db.Tareas.Select(t => t.Descripcion).ToArray());
        Assert.Equal(new[] { "Pintar muro" }, Descripciones(cut));
    }

    [Fact]
    public async Task PaginaDeCincoYSubeFotoYArchivo()
    {
        Sembrar(Enumerable.Range(1, 7).Select(i => new Tarea { Descripcion = "T" + i }).ToArray());
        var cut = Render<PlantillaCrud>();
        // Seven tasks, newest first, five per page: T7 to T3 on page 1, T2 and T1 on page 2; the
        // wait covers the list filling after the first render.
        cut.WaitForAssertion(() => Assert.Equal(new[] { "T7", "T6", "T5", "T4", "T3" }, Descripciones(cut)));
        Assert.Equal("Página 1 de 2", cut.Find("span").TextContent.Trim());
        await Pulsar(cut, "Siguiente");
        Assert.Equal(new[] { "T2", "T1" }, Descripciones(cut));
        await Pulsar(cut, "Anterior");
        Assert.Equal("Página 1 de 2", cut.Find("span").TextContent.Trim());

        // The first InputFile takes the photo and the second the document; stored names keep the
        // original extension, under /uploads/fotos and /uploads/archivos.
        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 7 }, "foto.jpg"));
        cut.FindComponents<InputFile>()[1].UploadFiles(InputFileContent.CreateFromText("informe", "informe.pdf"));
        cut.WaitForAssertion(() => Assert.Contains("Ver archivo", cut.Find(".row").TextContent));
        var foto = cut.Find(".row img").GetAttribute("src")!;
        var archivo = cut.Find(".row a").GetAttribute("href")!;
        Assert.Matches("^/uploads/fotos/.+\\.jpg$", foto);
        Assert.Matches("^/uploads/archivos/.+\\.pdf$", archivo);
        Assert.Equal("informe", File.ReadAllText(Path.Combine(App.Carpeta, "wwwroot", archivo.TrimStart('/'))));
        Assert.True(File.Exists(Path.Combine(App.Carpeta, "wwwroot", foto.TrimStart('/'))));

        // An .html document and a JPEG one byte over 10 MB are refused: the form keeps the earlier
        // paths and only two files exist under uploads.
        cut.FindComponents<InputFile>()[1].UploadFiles(InputFileContent.CreateFromText("<script></script>", "pagina.html"));
        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromBinary(new byte[10 * 1024 * 1024 + 1], "grande.jpg"));
        Assert.Equal((foto, archivo), (cut.Find(".row img").GetAttribute("src"), cut.Find(".row a").GetAttribute("href")));
        Assert.Equal(2, Directory.GetFiles(Path.Combine(App.Carpeta, "wwwroot", "uploads"), "*", SearchOption.AllDirectories).Length);

        await cut.FindAll(".row input:not([type=file])")[0].ChangeAsync("Con adjuntos");
        // Saving stores both paths on the new task, now first in the list.
        await Pulsar(cut, "Guardar");
        var fila = cut.FindAll("tbody tr")[0];
        Assert.Equal((foto, archivo), (fila.QuerySelector("img")!.GetAttribute("src"), fila.QuerySelector("a")!.GetAttribute("href")));

        // With eight tasks page 2 holds T3, T2 and T1; deleting all three empties it, so the list
        // moves back to page 1 of 1.
        await Pulsar(cut, "Siguiente");
        for (var i = 0; i < 3; i++)
            await cut.FindAll("tbody tr")[0].QuerySelector(".btn-danger")!.ClickAsync(new());
        Assert.Equal("Página 1 de 1", cut.Find("span").TextContent.Trim());
        Assert.Equal(new[] { "Con adjuntos", "T7", "T6", "T5", "T4" }, Descripciones(cut));
    }
}
