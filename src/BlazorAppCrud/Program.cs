/*
 * Registers services, creates the SQLite schema once at startup, then builds the pipeline and
 * serves interactive server components with App as root.
 */
using BlazorAppCrud.Components;
using BlazorAppCrud.Components.Crud;
using BlazorAppCrud.Data;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();

builder.Services.AddDbContextFactory<ApplicationDbContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));

builder.Services.AddScoped<GenericCrudService>();

var app = builder.Build();

// EnsureCreated builds the tables only when the database is missing; it never alters an existing
// schema.
using (var db = app.Services.GetRequiredService<IDbContextFactory<ApplicationDbContext>>().CreateDbContext())
{
    db.Database.EnsureCreated();
}

app.UseStaticFiles();
app.UseAntiforgery();

app.MapStaticAssets();
app.MapGet("/", () => Results.Redirect("/tareas"));
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

app.Run();
