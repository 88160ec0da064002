/*
 * Exercises GenericCrudService directly, resolved from a fresh scope of the running app, over the
 * Curso entity: create, read by Id, update, delete and the list of Id and text options for an
 * entity name.
 */
using BlazorAppCrud.Components.Crud;
using BlazorAppCrud.Data;
using Microsoft.Extensions.DependencyInjection;

namespace BlazorAppCrud.Tests;

public class GenericCrudServiceTests : PruebaBase
{
    public GenericCrudServiceTests(AppFactory app) : base(app) { }

    [Fact]
    public async Task ObtieneActualizaYEliminaPorIdYDaOpcionesSoloDeEntidadesConocidas()
    {
        var servicio = App.Services.CreateScope().ServiceProvider.GetRequiredService<GenericCrudService>();
        var curso = new Curso { Nombre = "Álgebra" };
        await servicio.Crear(curso);
        Assert.Equal("Álgebra", (await servicio.ObtenerPorId<Curso>(curso.Id))!.Nombre);
        // A missing Id gives null, not an exception.
        Assert.Null(await servicio.ObtenerPorId<Curso>(curso.Id + 1));

        curso.Nombre = "Física";
        await servicio.Actualizar(curso);
        // Deleting an Id that doesn't exist leaves the table unchanged, as the next assertion
        // shows.
        await servicio.Eliminar<Curso>(curso.Id + 1);
        Assert.Equal("Física", Assert.Single(await servicio.ObtenerTodos<Curso>()).Nombre);

        var opcion = Assert.Single(await servicio.ObtenerOpcionesRelacion("Curso"));
        Assert.Equal((curso.Id, "Física"), (opcion.Id, opcion.Texto));
        // An unknown entity name gives an empty list.
        Assert.Empty(await servicio.ObtenerOpcionesRelacion("Inexistente"));

        await servicio.Eliminar<Curso>(curso.Id);
        Assert.Empty(await servicio.ObtenerTodos<Curso>());
    }
}
