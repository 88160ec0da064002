/*
 * Generic data access for any entity type mapped in ApplicationDbContext. Each method creates its
 * own short-lived context from the factory and disposes it before returning, so calls share no
 * tracked state and returned entities are no longer tracked by a live context.
 * ObtenerOpcionesRelacion finds an entity type by its class name at runtime. It loads all rows of
 * that type through a reflectively invoked Set<T>() and turns each row into an Id and text pair
 * using ObtenerId and ObtenerTextoMostrar.
 */
using System.Reflection;
using BlazorAppCrud.Data;
using Microsoft.EntityFrameworkCore;

namespace BlazorAppCrud.Components.Crud
{
    public class GenericCrudService
    {
        private readonly IDbContextFactory<ApplicationDbContext> _factory;

        public GenericCrudService(IDbContextFactory<ApplicationDbContext> factory)
        {
            _factory = factory;
        }

        public async Task<List<TEntity>> ObtenerTodos<TEntity>() where TEntity : class
        {
            await using var context = await _factory.CreateDbContextAsync();

            return await context.Set<TEntity>().ToListAsync();
        }

        public async Task<TEntity?> ObtenerPorId<TEntity>(int id) where TEntity : class
        {
            await using var context = await _factory.CreateDbContextAsync();

            // FindAsync looks the row up by primary key, so the entity's key must be a single int,
            // and it yields null when no row matches.
            return await context.Set<TEntity>().FindAsync(id);
        }

        public async Task Crear<TEntity>(TEntity entidad) where TEntity : class
        {
            await using var context = await _factory.CreateDbContextAsync();

            context.Set<TEntity>().Add(entidad);
            await context.SaveChangesAsync();
        }

        public async Task Actualizar<TEntity>(TEntity entidad) where TEntity : class
        {
            await using var context = await _factory.CreateDbContextAsync();

            // Update marks the entity and the entities reachable from it as Modified, so every
            // mapped column is written, not only the changed ones.
            context.Set<TEntity>().Update(entidad);
            await context.SaveChangesAsync();
        }

        public async Task Eliminar<TEntity>(int id) where TEntity : class
        {
            await using var context = await _factory.CreateDbContextAsync();

            // The entity is loaded before removal, so deleting an id that does not exist ends
            // silently at the early return instead of failing.
            var entidad = await context.Set<TEntity>().FindAsync(id);

            if (entidad is null)
            {
                return;
            }

            context.Set<TEntity>().Remove(entidad);
            await context.SaveChangesAsync();
        }

        public async Task<List<CrudSelectOption>> ObtenerOpcionesRelacion(string nombreEntidad)
        {
            await using var context = await _factory.CreateDbContextAsync();

            // The match uses the short class name, not the namespace-qualified one, so the first
            // of two same-named types wins; an unknown name gives an empty list.
            var entityType = context.Model.GetEntityTypes()
                .FirstOrDefault(e => e.ClrType.Name == nombreEntidad);

            if (entityType is null)
            {
                return new List<CrudSelectOption>();
            }

            var clrType = entityType.ClrType;

            // This picks the parameterless generic Set<TEntity>() overload and skips
            // Set<TEntity>(string), which takes a name argument.
            var setMethodBase = typeof(DbContext)
                .GetMethods()
                .First(m => m.Name == "Set" && m.IsGenericMethod && m.GetParameters().Length == 0);

            var setMethod = setMethodBase.MakeGenericMethod(clrType);
            var dbSetObj = setMethod.Invoke(context, null);

            // A DbSet of a reference type converts to IEnumerable<object> by covariance;
            // enumerating it below queries and loads every row of the table.
            if (dbSetObj is not IEnumerable<object> lista)
            {
                return new List<CrudSelectOption>();
            }

            return lista
                .Select(item => new CrudSelectOption
                {
                    Id = ObtenerId(item),
                    Texto = ObtenerTextoMostrar(item)
                })
                .ToList();
        }

        /// <summary>
        /// A type without an Id property maps to 0, and a null value also converts to 0.
        /// </summary>
        private int ObtenerId(object item)
        {
            var propId = item.GetType().GetProperty("Id");

            if (propId is null)
            {
                return 0;
            }

            return Convert.ToInt32(propId.GetValue(item));
        }

        /// <summary>
        /// When both Nombres and Apellidos exist, they are joined and trimmed, so a null Apellidos
        /// leaves only the Nombres value with no trailing space. Otherwise the first non-blank
        /// property from the list wins, and ToString() is the last resort.
        /// </summary>
        private string ObtenerTextoMostrar(object item)
        {
            var tipo = item.GetType();

            var propNombres = tipo.GetProperty("Nombres");
            var propApellidos = tipo.GetProperty("Apellidos");

            if (propNombres is not null && propApellidos is not null)
            {
                var nombres = propNombres.GetValue(item)?.ToString();
                var apellidos = propApellidos.GetValue(item)?.ToString();

                return $"{nombres} {apellidos}".Trim();
            }

            // List order sets priority, so a blank Descripcion falls through to Nombre. Accented
            // and unaccented spellings are both tried because property lookup matches exact names.
            var propiedadesTexto = new[]
            {
                "Descripcion",
                "Descripción",
                "Nombre",
                "Titulo",
                "Título",
                "Codigo",
                "Código",
                "Usuario"
            };

            foreach (var nombre in propiedadesTexto)
            {
                var prop = tipo.GetProperty(nombre);

                if (prop is null)
                {
                    continue;
                }

                var valor = prop.GetValue(item)?.ToString();

                if (!string.IsNullOrWhiteSpace(valor))
                {
                    return valor;
                }
            }

            return item.ToString() ?? "";
        }
    }
}
