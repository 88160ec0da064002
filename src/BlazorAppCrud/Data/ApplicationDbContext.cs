/*
 * Exposes the four entity sets to EF Core; provider options such as SQLite reach it through the
 * constructor.
 */
using Microsoft.EntityFrameworkCore;

namespace BlazorAppCrud.Data;

public class ApplicationDbContext : DbContext
{
    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options)
        : base(options)
    {
    }

    public DbSet<Tarea> Tareas { get; set; } = null!;

    public DbSet<Profesor> Profesores { get; set; } = null!;

    public DbSet<Curso> Cursos { get; set; } = null!;

    public DbSet<Materia> Materias { get; set; } = null!;
}
