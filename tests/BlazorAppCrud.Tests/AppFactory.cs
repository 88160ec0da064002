/*
 * Starts the real application for tests inside its own temporary folder, which serves as content
 * root and holds the SQLite file, and gives bUnit tests a base class wired to that running app.
 * xUnit shares one AppFactory across the tests of a class, so the database file outlives single
 * tests, and PruebaBase clears the four tables in its constructor, which xUnit runs once per test.
 * Tests seed rows with Sembrar, render a page with Abrir, which waits for the expected row count,
 * and press buttons by their visible text with Pulsar.
 */
using BlazorAppCrud.Data;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace BlazorAppCrud.Tests;

// The real Program, with its content root and SQLite file in a temporary folder of its own.
public class AppFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// Content root of the app, created once per factory; some tests read written files back from
    /// here.
    /// </summary>
    public string Carpeta { get; } = Directory.CreateTempSubdirectory("crud").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // The new folder is empty, so the web root is created before the host uses it.
        Directory.CreateDirectory(Path.Combine(Carpeta, "wwwroot"));
        builder.UseContentRoot(Carpeta);
        // Points the app's connection string at a database file inside this folder.
        builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={Path.Combine(Carpeta, "prueba.db")}");
    }

    /// <summary>
    /// Each call returns a new context that the caller disposes, so reads see what the components
    /// saved rather than tracked objects from an earlier context.
    /// </summary>
    public ApplicationDbContext Db() =>
        Services.GetRequiredService<IDbContextFactory<ApplicationDbContext>>().CreateDbContext();
}

// A bUnit context whose services come from the started app; each test starts on empty tables.
public abstract class PruebaBase : BunitContext, IClassFixture<AppFactory>
{
    protected readonly AppFactory App;

    protected PruebaBase(AppFactory app)
    {
        App = app;
        // Services that bUnit doesn't register itself, such as the DbContext factory, are resolved
        // from a scope of the running app.
        Services.AddFallbackServiceProvider(app.Services.CreateScope().ServiceProvider);
        // Loose mode answers JS calls that have no setup with default values, so localStorage
        // reads return null unless a test sets them up.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Runs before every test, because xUnit builds a new test class instance for each one.
        using var db = app.Db();
        db.Tareas.ExecuteDelete();
        db.Profesores.ExecuteDelete();
        db.Cursos.ExecuteDelete();
        db.Materias.ExecuteDelete();
    }

    /// <summary>
    /// Saves everything in one SaveChanges; generated Ids are written back into the passed objects,
    /// so a later call can refer to them.
    /// </summary>
    protected void Sembrar(params object[] entidades)
    {
        using var db = App.Db();
        db.AddRange(entidades);
        db.SaveChanges();
    }

    /// <summary>
    /// Waits until the table body shows the expected number of rows, so assertions don't run before
    /// the grid has loaded its data.
    /// </summary>
    protected IRenderedComponent<T> Abrir<T>(int filas) where T : IComponent
    {
        var cut = Render<T>();
        cut.WaitForAssertion(() => Assert.Equal(filas, cut.FindAll("tbody tr").Count));
        return cut;
    }

    /// <summary>
    /// Clicks the first button whose trimmed text equals texto, so with several rows Editar or
    /// Eliminar act on the first visible row; First throws if no button matches.
    /// </summary>
    protected static Task Pulsar<T>(IRenderedComponent<T> cut, string texto) where T : IComponent =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == texto).ClickAsync(new());
}
