/*
 * Drives the CrudBuilder page through bUnit: choosing an entity, generating page code and writing
 * a .razor file into the app's content root. One test walks the whole sequence because each step
 * depends on the state the previous one left, including the file the first write creates.
 */
using BlazorAppCrud.Components.Pages;
using Bunit;

namespace BlazorAppCrud.Tests;

public class CrudBuilderTests : PruebaBase
{
    public CrudBuilderTests(AppFactory app) : base(app) { }

    [Fact]
    public async Task GeneraElCodigoConSusValoresPorDefectoYEscribeElArchivoUnaVez()
    {
        var cut = Render<CrudBuilder>();
        Assert.Equal(new[] { "Seleccione...", "Curso", "Materia", "Profesor", "Tarea" }, cut.Find("select").Children.Select(o => o.TextContent));

        await Pulsar(cut, "Generar código");
        // Without an entity no code is generated, only a warning.
        Assert.Equal("Seleccione una entidad.", cut.Find(".alert-warning").TextContent);
        Assert.Empty(cut.FindAll("textarea"));

        await cut.Find("select").ChangeAsync("Curso");
        await Pulsar(cut, "Generar código");
        var codigo = cut.Find("textarea").TextContent;
        // The default route is the entity's plural in lower case.
        Assert.StartsWith("@page \"/cursos\"\n@rendermode InteractiveServer\n", codigo);
        Assert.EndsWith("<GenericCrud TEntity=\"Curso\"\n             Titulo=\"Cursos\"\n             Icono=\"bi-table\" />", codigo);

        // The second input holds the route; " Mis Cursos/ " ends up as /mis-cursos in the written
        // file.
        await cut.FindAll("input")[1].ChangeAsync(" Mis Cursos/ ");
        await Pulsar(cut, "Crear archivo Razor");
        // The file name follows the entity plural, not the custom route.
        Assert.Equal("Archivo creado correctamente: Components/Pages/Cursos.razor", cut.Find(".alert-success").TextContent);
        var escrito = File.ReadAllText(Path.Combine(App.Carpeta, "Components", "Pages", "Cursos.razor"));
        Assert.StartsWith("@page \"/mis-cursos\"\n", escrito);
        Assert.Equal(cut.Find("textarea").TextContent, escrito);

        // A second write refuses to overwrite the existing file.
        await Pulsar(cut, "Crear archivo Razor");
        Assert.Equal("El archivo ya existe: Components/Pages/Cursos.razor", cut.Find(".alert-warning").TextContent);

        // A value that is not one of the listed entities is handled like an empty choice, and no
        // file is written.
        await cut.Find("select").ChangeAsync("../../Fuera");
        await Pulsar(cut, "Crear archivo Razor");
        Assert.Equal("Seleccione una entidad.", cut.Find(".alert-warning").TextContent);
        Assert.False(File.Exists(Path.Combine(App.Carpeta, "Fueras.razor")));
    }
}
