/*
 * Entity combining text, two dates and a decimal Presupuesto with four nullable strings; the
 * non-null strings default to empty, so new instances never hold null there.
 */
namespace BlazorAppCrud.Data;

public class Tarea
{
    public int Id { get; set; }

    public string Descripcion { get; set; } = string.Empty;

    public DateTime FechaInicial { get; set; }

    public DateTime FechaFinal { get; set; }

    public decimal Presupuesto { get; set; }

    public string Encargado { get; set; } = string.Empty;

    public string? Imagen { get; set; }

    public string? Foto { get; set; }

    public string? Icono { get; set; }

    public string? Archivo { get; set; }
}
