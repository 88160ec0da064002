/*
 * Requests each of the six pages over HTTP from the real app and checks the server-rendered HTML:
 * its h3 title, a menu link to every page and the Blazor script tag. The root path must answer
 * with a redirect to /tareas, and the script itself must be served.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace BlazorAppCrud.Tests;

public class ArranqueTests : IClassFixture<AppFactory>
{
    private readonly AppFactory app;

    public ArranqueTests(AppFactory app) => this.app = app;

    [Fact]
    public async Task SirveLasSeisPaginasConMenuYRedirigeLaRaiz()
    {
        // Redirects are not followed, so the 302 from the root can be inspected.
        var cliente = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var paginas = new Dictionary<string, string>
        {
            ["/tareas"] = "Tareas",
            ["/profesores"] = "Profesores",
            ["/cursos"] = "Cursos",
            ["/materias"] = "Materias",
            ["/plantilla-crud"] = "Gestión de Tareas",
            ["/crud-builder"] = "Constructor Visual de CRUDs"
        };

        foreach (var (ruta, titulo) in paginas)
        {
            var html = await cliente.GetStringAsync(ruta);
            Assert.Contains(titulo + "</h3>", html);
            foreach (var enlace in paginas.Keys)
                Assert.Contains($"href=\"{enlace.TrimStart('/')}\"", html);
            Assert.Contains("_framework/blazor.web.js", html);
        }

        var raiz = await cliente.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, raiz.StatusCode);
        Assert.Equal("/tareas", raiz.Headers.Location?.OriginalString);
        Assert.Equal(HttpStatusCode.OK, (await cliente.GetAsync("/_framework/blazor.web.js")).StatusCode);
    }
}
